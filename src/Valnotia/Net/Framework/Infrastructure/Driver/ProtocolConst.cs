/*
 * Holds the single-byte ASCII control characters used to frame protocol messages, a few timeout
 * levels, and a table mapping command strings to the timeout each command gets. The constructor
 * builds the table, so every instance carries its own mutable copy.
 */
namespace Valnotia.Net.Framework.Infrastructure.Driver;

public class ProtocolConst {
	
	// ASCII chars
	public const byte CHR_SOH = 0x01;
	public const byte CHR_STX = 0x02;
	public const byte CHR_ETX = 0x03;
	public const byte CHR_EOT = 0x04;
	public const byte CHR_ENQ = 0x05;
	public const byte CHR_ACK = 0x06;
	public const byte CHR_NACK = 0x15;
	public const byte CHR_LF = 0x0A;
	public const byte CHR_CR = 0x0D;

	public const string CHR_NUOVOPROTOCOLLO = "N";
	/// <summary>
	/// The levels rise from 3000 and 15000 to 60 * 1000 = 60000 and 3 * 60 * 1000 = 180000. When
	/// one is passed as the timeout of TcpDriver.WriteAsync or ReadAsync it reaches Task.Delay, so
	/// it counts milliseconds and 3000 is three seconds.
	/// </summary>
	public const int NormalTimeout = 3000;
	public const int LongTimeout = 15000;
	public const int VeryLongTimeout = 60 * 1000;
	public const int RidicoulouslyLongTimeout = 3 * 60 * 1000;

	/// <summary>
	/// The default comparer is ordinal and case-sensitive, so "=c" and "=C450" are separate
	/// entries, and "=k" maps to 180000 while "=K" maps to 3000. "=C453" and "=C453/$0" are also
	/// distinct keys with different values.
	/// </summary>
	public Dictionary<string, int> TimeoutsTable;
	public ProtocolConst() {
		// The collection initializer calls Add for each pair, so a key listed twice throws
		// ArgumentException when the object is constructed.
		TimeoutsTable = new Dictionary<string, int> {
			// NULLA
			{ "=c", NormalTimeout },
			// CHIUSURA VALUTAZIONE 
			{ "=C450", VeryLongTimeout },
			{ "=C451", VeryLongTimeout },
			{ "=C452", VeryLongTimeout },
			{ "=C453", VeryLongTimeout },
			{ "=C454", VeryLongTimeout },
			{ "=C455", VeryLongTimeout },
			{ "=C462", VeryLongTimeout },
			// GESTIONE DEI RICEVUTI - GESTIONE DEI RICEVUTI - 
			// Apertura di un documento / Chiusura di un documento / Chiusura e stampa di un documento / Stornare l'ultimo documento aperto
			{ "=C400", VeryLongTimeout },
			{ "=C401", VeryLongTimeout },
			{ "=C403", VeryLongTimeout },
			{ "=C411", VeryLongTimeout },
			{ "=C419", VeryLongTimeout },
			{ "=C421", VeryLongTimeout },
			{ "=C422", VeryLongTimeout },
			{ "=C481", VeryLongTimeout },
			// Assegna cliente / Assegna cliente per codice / Toglie cliente / Visualizza cliente
			{ "=C482", VeryLongTimeout },
			{ "=C483", VeryLongTimeout },
			{ "=C488", VeryLongTimeout },
			{ "=C489", VeryLongTimeout },
			// GESTIONE DEI VENDUTI - GESTIONE DEI VENDUTI - 
			// Corpo documento / Vendita semplice
			{ "=C500", VeryLongTimeout },
			{ "=C501", LongTimeout },
			// Vendita con selezione di reparto/articolo/sconto/anagrafica/appuntamento
			{ "=C502", VeryLongTimeout },
			{ "=C503", LongTimeout },
			{ "=C508", LongTimeout },
			// Visualizza scontrino / Ristampa l'ultimo scontrino
			{ "=C510", VeryLongTimeout },
			{ "=C513", LongTimeout },
			// Annullamento di un importo o dell'intero scontrino / Visualizza importo / Annullamento di un importo
			{ "=C514", LongTimeout },
			{ "=C516", LongTimeout },
			{ "=C518", LongTimeout },
			// Operazioni di servizio
			{ "=C521", LongTimeout },
			{ "=C522", VeryLongTimeout },
			{ "=C524", LongTimeout },
			{ "=C528", LongTimeout },
			// Lettura stato periferica
			{ "=C10", VeryLongTimeout },
			//Nuove funzioni aggiunte
			{ ">>", VeryLongTimeout },
			{ "<</?C", VeryLongTimeout },
			{ "=C453/$0", LongTimeout },
			{ "=\"", VeryLongTimeout },
			{ "=x", VeryLongTimeout },
			{ "=r", RidicoulouslyLongTimeout },
			{ "=k", RidicoulouslyLongTimeout },
			{ "=C807", VeryLongTimeout },
			{ "=C802", VeryLongTimeout },
			{ "=C900", VeryLongTimeout },
			// Funzioni aggiunte per compatibilita con Enterprise
			{ "=K", NormalTimeout },
			{ "=C0", NormalTimeout },
			{ "=C1", NormalTimeout },
			{ "=C2", NormalTimeout },
			{ "=C3", NormalTimeout },
			{ "=C4", NormalTimeout },
			{ "=C5", NormalTimeout },
			{ "=T", VeryLongTimeout},
		};
	}
}
