/*
 * Stand-in for a payment terminal device speaking the Argentea protocol. One terminal answers on
 * every port it is started on (card payment, pre-auth, alternative channel, meal ticket, loyalty
 * card): card payment and pre-auth (request, ACK, amount request "I", the amount, ACK, reply),
 * loyalty card payment ("CP", reply, then "CM" for its extra lines), alternative channel and meal
 * ticket payments and refunds (request, ACK, HANDSHAKE, reply), card refund / cancel ("S", which
 * reverses the last card payment), Z report ("C"), totals ("T") and receipt reprint ("R"). Replies
 * are built from the request: the amount asked for, a receipt made from it, and per-terminal
 * running totals kept in memory that the Z report hands back and resets. A total is sent in its
 * 16-character field even when it is negative (after refunds larger than the payments): the sign
 * takes the field's first place, e.g. -000000000002300.
 */
using System.Globalization;

namespace Valnotia.Stubs.PosTerminal;

public sealed class ArgenteaTerminal : StandInTerminal
{
    private const string Pan = "5413********0011   ";
    private const char Line = '\x7F';
    private readonly Dictionary<string, int> _totals = [];
    private readonly Dictionary<string, int> _loyalty = [];
    private readonly Stack<(string Tid, int Amount)> _cardPayments = new();
    private int? _lastAlternative;
    private int _sequence;
    private string _lastReceipt = "";

    protected override async Task Serve(Link link)
    {
        string? pending = null;     // "P" card payment or "p" pre-auth, waiting for its amount
        string? afterHandshake = null;
        Queue<string>? reporting = null;
        while (await link.Read() is { } message)
        {
            if (message.Text == "HANDSHAKE")
            {
                if (afterHandshake != null) await link.Frame(afterHandshake);
                afterHandshake = null;
                continue;
            }
            if (message.Text is not { Length: >= 10 } text) continue;   // ACK / NACK of the driver
            var tid = text[..8];
            var command = text.Length > 10 && "DBC".Contains(text[9]) && "PSM".Contains(text[10]) ? text.Substring(9, 2) : text[9..10];
            switch (command)
            {
                case "P" or "p":
                    pending = command;
                    await link.Ack();
                    await link.Frame(tid + "0I");
                    break;
                case "I":
                    await link.Ack();
                    var amount = Amount(text, 10);
                    await link.Frame(pending == "p" ? PreAuth(tid, amount) : CardPayment(tid, amount));
                    pending = null;
                    break;
                case "CP":
                    await link.Frame(Loyalty(tid, Amount(text, 11), Amount(text, 19)));
                    break;
                case "CM":
                    await link.Ack();
                    int points;
                    lock (Sync) points = _loyalty.GetValueOrDefault(text[11..]) / 100;
                    await link.Write($"GRAZIE PER LA SPESA\n\n1PUNTI CARTA: {points}");
                    break;
                case "DP" or "BP" or "DS" or "BS":
                    await link.Ack();
                    afterHandshake = Voucher(tid, command, text);
                    break;
                case "S":
                    await link.Ack();
                    await link.Frame(Reverse(tid));
                    break;
                case "C" or "T":
                    if (reporting == null)
                        lock (Sync)
                            reporting = new(tid == "99999999" && _totals.Count > 0 ? _totals.Keys.Order().ToList() : new List<string> { tid });
                    var terminal = reporting.Dequeue();
                    await link.Frame(Report(terminal, text[8..10], reporting.Count > 0));
                    if (reporting.Count == 0) reporting = null;
                    break;
                case "R":
                    string last;
                    lock (Sync) last = _lastReceipt;
                    await link.Frame($"{tid}0R{last.Length:D4}{last}");
                    break;
                default:
                    await link.Nack();
                    break;
            }
        }
    }

    private static int Amount(string text, int at) =>
        text.Length >= at + 8 && int.TryParse(text.AsSpan(at, 8), out var value) ? value : 0;

    private static string Euro(int cents) => (cents / 100m).ToString("0.00", CultureInfo.GetCultureInfo("it-IT"));

    /// <summary>Records the amount on the terminal's running total (unless it is only held) and builds a receipt for it.</summary>
    private (string Receipt, string Auth, string Stan) Book(string tid, string title, int amount, bool held = false)
    {
        lock (Sync)
        {
            var sequence = ++_sequence;
            _totals[tid] = _totals.GetValueOrDefault(tid) + (held ? 0 : amount);
            var auth = $"{(Math.Abs(amount) * 7 + sequence) % 1000000:D6}";
            var receipt = string.Join(Line, "STAND-IN POS", $"TERMINALE {tid}", $"DATA {DateTime.Now:dd/MM/yyyy} ORA {DateTime.Now:HH:mm}",
                title, $"IMPORTO EUR {Euro(Math.Abs(amount))}", $"AUT. N.: {auth}", $"STAN {sequence:D6}");
            _lastReceipt = receipt;
            return (receipt, auth, $"{sequence:D6}");
        }
    }

    private string CardPayment(string tid, int amount)
    {
        var (receipt, _, stan) = Book(tid, "PAGAMENTO", amount);
        lock (Sync) _cardPayments.Push((tid, amount));
        return $"{tid}0IOK{Pan}10{stan}ACQ00001{receipt.Length:D4}{receipt}";
    }

    private string PreAuth(string tid, int amount)
    {
        var (receipt, auth, stan) = Book(tid, "PREAUTORIZZAZIONE", amount, held: true);
        return $"{tid}0pOK{"PREAUTORIZZAZIONE ESEGUITA",-36}000{Pan}1{auth}{stan.PadLeft(9, '0')}{amount:D8}{"MASTERCARD",-10}{stan}000001{receipt.Length:D4}{receipt}";
    }

    private string Loyalty(string tid, int amount, int discountable)
    {
        var paid = amount - discountable * 5 / 100;
        var (receipt, auth, stan) = Book(tid, "CARTA FEDELTA", paid);
        lock (Sync) _loyalty[stan] = paid;
        var data = string.Join(';', "FEDELTA", tid, "", "", "", stan, amount, paid, "", Pan.Trim(), auth, receipt, "1");
        return $"{tid}0COK{"PAGAMENTO ESEGUITO",-36}{new string('0', 23)}{data.Length:D4}{data}";
    }

    /// <summary>Card refund and cancel: reverses the last card payment not yet reversed.</summary>
    private string Reverse(string tid)
    {
        (string Tid, int Amount) last;
        lock (Sync)
            if (!_cardPayments.TryPop(out last))
                return $"{tid}0S01{new string(' ', 19)}0000";
        var (receipt, _, _) = Book(last.Tid, "STORNO", -last.Amount);
        return $"{last.Tid}0SOK{Pan}{receipt.Length:D4}{receipt}";
    }

    /// <summary>Alternative channel (D) and meal ticket (B) payments (P) and refunds (S).</summary>
    private string Voucher(string tid, string command, string text)
    {
        var alternative = command[0] == 'D';
        var refund = command[1] == 'S';
        var provider = alternative ? (refund ? "000" : text.Substring(19, 3)) : "BPE";
        int amount;
        lock (Sync) amount = refund && alternative ? _lastAlternative ?? 0 : Amount(text, 11);
        if (amount == 0)
            return $"{tid}0{command[0]}01{"OPERAZIONE NON POSSIBILE",-36}0000{provider}{"",-15}{0:D8}00000000";
        if (alternative) lock (Sync) _lastAlternative = refund ? null : amount;
        var (receipt, _, stan) = Book(tid, (alternative ? "CANALE ALTERNATIVO " : "BUONI PASTO ") + (refund ? "STORNO" : "PAGAMENTO"), refund ? -amount : amount);
        var voucher = $"V{stan}";
        var name = alternative ? $"CANALE {provider.TrimStart('0')}" : "BUONO PASTO";
        return $"{tid}0{command[0]}OK{(refund ? "STORNO ESEGUITO" : "PAGAMENTO ESEGUITO"),-36}{voucher.Length:D4}{voucher}{provider}{name,-15}"
               + (alternative ? $"{amount:D8}" : "") + $"{receipt.Length:D4}{receipt}0000";
    }

    /// <summary>Z report ("0C", which resets the terminal's total) and totals ("1T").</summary>
    private string Report(string tid, string command, bool hasNext)
    {
        int total;
        lock (Sync)
        {
            total = _totals.GetValueOrDefault(tid);
            if (command == "0C") _totals.Remove(tid);
        }
        var receipt = string.Join(Line, command == "0C" ? "CHIUSURA CONTABILE" : "TOTALI", $"TERMINALE {tid}", $"TOTALE EUR {Euro(total)}");
        if (command == "0C") lock (Sync) _lastReceipt = receipt;
        return $"{tid}{command}OK{total.ToString(total < 0 ? "D15" : "D16")}{(hasNext ? 1 : 0)}{receipt.Length:D4}{receipt}";
    }
}
