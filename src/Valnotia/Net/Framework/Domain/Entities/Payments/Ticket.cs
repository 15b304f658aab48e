/*
 * Represents a voucher entry as a count of vouchers of one face value, written as text in the form
 * Quantity|Denomination, with several entries joined by commas. All parsing runs through
 * FromString. TryParse and TryParseMany wrap it so that failures become skipped entries, and the
 * implicit conversions let a Ticket and its text be used interchangeably.
 */
namespace Valnotia.Net.Framework.Domain.Entities.Payments;

public struct Ticket
{
    public int Denomination { get; set; }
    public int Quantity { get; set; }
    public Ticket(int denomination, int quantity)
    {
        Denomination = denomination;
        Quantity = quantity;
    }

    public override string ToString()
    {
        return $"{Quantity}|{Denomination}";
    }
    /// <summary>
    /// The text puts the quantity first, so "3|500" gives Quantity 3 and Denomination 500; the
    /// parts are swapped to fit the constructor's (denomination, quantity) order. Fewer than two parts or
    /// non-numeric text throws, and any part past the second is ignored.
    /// </summary>
    public static Ticket FromString(string ticket)
    {
        string[] parts = ticket.Split('|');
        return new Ticket(int.Parse(parts[1]), int.Parse(parts[0]));
    }
    /// <summary>
    /// Malformed entries are dropped without notice: "2|500,x,1|1000" yields two tickets, and an
    /// empty string yields none.
    /// </summary>
    public static IEnumerable<Ticket> TryParseMany(string tickets)
    {
        string[] parts = tickets.Split(',');
        foreach (var part in parts)
        {
            if (TryParse(part, out var ticket))
            {
                yield return ticket;
            }
        }
    }
    /// <summary>
    /// Catches any exception from FromString, including the one a null input raises, and reports it
    /// as false with a default Ticket whose quantity and denomination are zero.
    /// </summary>
    public static bool TryParse(string ticket, out Ticket result)
    {
        try
        {
            result = FromString(ticket);
            return true;
        }
        catch
        {
            result = default;
            return false;
        }
    }
    public static bool operator ==(Ticket a, Ticket b)
    {
        return a.Denomination == b.Denomination && a.Quantity == b.Quantity;
    }
    public static bool operator !=(Ticket a, Ticket b)
    {
        return a.Denomination != b.Denomination || a.Quantity != b.Quantity;
    }
    public override bool Equals(object? obj)
    {
        return obj is Ticket ticket &&
               Denomination == ticket.Denomination &&
               Quantity == ticket.Quantity;
    }
    public override int GetHashCode()
    {
        return HashCode.Combine(Denomination, Quantity);
    }
    public static implicit operator string(Ticket ticket)
    {
        return ticket.ToString();
    }
    /// <summary>
    /// Throws on malformed text, unlike TryParse.
    /// </summary>
    public static implicit operator Ticket(string ticket)
    {
        return FromString(ticket);
    }
}
