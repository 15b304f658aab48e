/*
 * Checks the quantity|denomination text form of Ticket, its conversions and its parsing.
 */
using Valnotia.Net.Framework.Domain.Entities.Payments;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class TicketTests
{
    [Fact]
    public void Ticket_text_is_quantity_then_denomination()
    {
        Ticket ticket = "3|500";

        // The constructor takes the denomination first, then the quantity.
        Assert.Equal(new Ticket(500, 3), ticket);
        Assert.Equal("3|500", (string)ticket);
        // Items that fail to parse, such as x, are skipped.
        Assert.Equal([new Ticket(500, 2), new Ticket(1000, 1)], Ticket.TryParseMany("2|500,x,1|1000"));
        Assert.False(Ticket.TryParse("7", out var bad));
        Assert.Equal(default(Ticket), bad);
        Assert.Throws<FormatException>(() => (Ticket)"a|b");
    }
}
