using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Framework.Domain.Entities.Driver;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Base;

/// <summary>
/// Configurazione per gli adapter POS su TCP.
/// </summary>
/// <seealso cref="Valnotia.Net.Framework.Domain.Entities.Driver.IDriverConfig" />
public class PosTcpDriverConfig : IDriverConfig
{
    /// <summary>
    /// Indirizzo IP del dispositivo POS.
    /// </summary>
    /// <value>
    /// L'indirizzo IP come stringa.
    /// </value>
    public string Host { get; set; }

    /// <summary>
    /// Porta TCP per la comunicazione con il POS.
    /// </summary>
    /// <value>
    /// Il numero della porta TCP.
    /// </value>
    public int Port { get; set; }


    /// <summary>
    /// Porta TCP per la comunicazione di preautorizzazione.
    /// </summary>
    /// <value>
    /// Il numero della porta TCP.
    /// </value>
    public int PreAuthPort { get; set; } = 40001;

    /// <summary>
    /// Porta TCP per la comunicazione BPE (BPE).
    /// </summary>
    /// <value>
    /// Il numero della porta TCP.
    /// </value>
    public int BpePort { get; set; } = 2571;

    /// <summary>
    /// Porta TCP per la comunicazione BPE (ALT).
    /// </summary>
    /// <value>
    /// Il numero della porta TCP.
    /// </value>
    public int AltPort { get; set; } = 2571;

    /// <summary>
    /// Porta TCP per la comunicazione dedicata.
    /// </summary>
    /// <value>
    /// Il numero della porta TCP.
    /// </value>
    public int QuatarenPort { get; set; } = 40001;

    /// <summary>
    /// Porta TCP per la comunicazione di pagamento.
    /// </summary>
    /// <value>
    /// Il numero della porta TCP.
    /// </value>
    public int PaymentPort { get; set; } = 40001;

    /// <summary>
    /// Timeout per la connessione in millisecondi.
    /// </summary>
    /// <value>
    /// Tempo in millisecondi.
    /// </value>
    public int ConnectTimeout { get; set; } = 5000;

    /// <summary>
    /// Ottiene o imposta il timeout di lettura.
    /// </summary>
    /// <value>
    /// Il timeout di lettura in millisecondi.
    /// </value>
    public int ReadTimeout { get; set; } = 5000;
        
    /// <summary>
    /// Ottiene o imposta il timeout di scrittura.
    /// </summary>
    /// <value>
    /// Il timeout di scrittura in millisecondi.
    /// </value>
    public int WriteTimeout { get; set; } = 5000;

    /// <summary>
    /// Numero massimo di tentativi in caso di errore di comunicazione.
    /// </summary>
    /// <value>
    /// Numero di tentativi.
    /// </value>
    public int MaxRetries { get; set; } = 3;

    /// <summary>
    /// Fornitore del POS (Ingenico, Verifone, etc.).
    /// </summary>
    /// <value>
    /// Costante che indica il produttore del dispositivo.
    /// </value>
    public Manufacturer? Manufacturer { get; set; }

    /// <summary>
    /// Tipo di connessione (TCP/IP, RS232, USB, etc.).
    /// </summary>
    /// <value>
    /// Costante che indica la modalità di comunicazione.
    /// </value>
    public ConnectionType ConnectionType { get; set; }

    /// <summary>
    /// Porta COM da utilizzare per connessioni seriali.
    /// </summary>
    /// <value>
    /// La porta COM come stringa.
    /// </value>
    public string ComPort { get; set; }

    /// <summary>
    /// Velocità di trasmissione in caso di connessione seriale.
    /// </summary>
    /// <value>
    /// Baud rate in bps.
    /// </value>
    public int BaudRate { get; set; }

    /// <summary>
    /// Dispositivo da utilizzare per connessioni USB.
    /// </summary>
    /// <value>
    /// Percorso o identificativo del dispositivo.
    /// </value>
    public string Device { get; set; }

    /// <summary>
    /// Configurazioni della carta per la stampa dello scontrino.
    /// </summary>
    /// <value>
    /// Oggetto <see cref="PaperSize"/> con le configurazioni della carta termica.
    /// </value>
    public PaperSize PaperSize { get; set; }
}
