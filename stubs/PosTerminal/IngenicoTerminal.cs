/*
 * Stand-in for a payment terminal device speaking the Ingenico 17 protocol: one request frame,
 * one reply frame. It answers payment ("P", reply "E"), refund ("A") and cancel ("S", by the STAN
 * of a payment it made; a zero STAN, as the program sends, cancels the terminal's last payment not
 * yet cancelled) with replies built from the request: the amount and payment type asked for, an
 * authorisation code, the date, and a STAN; per-terminal running totals are kept in memory, and a
 * cancel books the reversal of the cancelled payment's amount on them. With nothing to cancel it
 * answers "TRANSAZIONE NON TROVATA".
 */
namespace Valnotia.Stubs.PosTerminal;

public sealed class IngenicoTerminal : StandInTerminal
{
    private const string Pan = "4999********1234   ";
    private const string Acquirer = "ACQ00000001";
    private readonly Dictionary<string, int> _totals = [];
    private readonly Dictionary<string, (string Tid, int Amount, char Type)> _payments = [];
    private int _sequence;

    protected override async Task Serve(Link link)
    {
        while (await link.Read() is { } message)
        {
            if (message.Text is not { Length: >= 10 } text) continue;
            var tid = text[..8];
            var reply = text[9] switch
            {
                'P' when text.Length >= 31 => Payment(tid, text[22], int.Parse(text.Substring(23, 8))),
                'A' when text.Length >= 31 => Refund(tid, int.Parse(text.Substring(23, 8))),
                'S' when text.Length >= 24 => Cancel(tid, text.Substring(18, 6)),
                _ => null
            };
            if (reply == null) await link.Nack();
            else await link.Frame(reply);
        }
    }

    /// <summary>Day of the year (from 0), minutes and hours, as the driver reads them.</summary>
    private static string Date() => $"{DateTime.Now.DayOfYear - 1:D3}{DateTime.Now:mmHH}";

    private (string Auth, string Stan, int Sequence) Book(string tid, int amount)
    {
        lock (Sync)
        {
            var sequence = ++_sequence;
            _totals[tid] = _totals.GetValueOrDefault(tid) + amount;
            return ($"{(Math.Abs(amount) * 7 + sequence) % 1000000:D6}", $"{sequence:D6}", sequence);
        }
    }

    private string Payment(string tid, char type, int amount)
    {
        var (auth, stan, sequence) = Book(tid, amount);
        lock (Sync) _payments[stan] = (tid, amount, type);
        return $"{tid}0E00{Pan}CHP{auth}{Date()}{type}{Acquirer}{stan}{sequence:D6}000{amount:D8}0";
    }

    private string Refund(string tid, int amount)
    {
        var (auth, _, _) = Book(tid, -amount);
        return $"{tid}0A00{Pan}CHP{auth}{Acquirer}{Date()}";
    }

    private string Cancel(string tid, string stan)
    {
        (string Tid, int Amount, char Type) payment;
        lock (Sync)
        {
            if (stan == "000000") stan = _payments.Where(p => p.Value.Tid == tid).Max(p => p.Key) ?? stan;
            if (!_payments.Remove(stan, out payment))
                return $"{tid}0S05{"TRANSAZIONE NON TROVATA",-24}{"",11}0{Acquirer}{stan}{0:D6}055";
        }
        var (_, _, sequence) = Book(payment.Tid, -payment.Amount);
        return $"{payment.Tid}0S00{Pan}{"",9}{Date()}{payment.Type}{Acquirer}{stan}{sequence:D6}000";
    }
}
