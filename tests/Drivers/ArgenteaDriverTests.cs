/*
 * Rules of the Argentea driver that its jobs rest on. The jobs themselves run against the stand-in
 * terminal, through the HTTP API in tests/Pay and from the driver in tests/Terminals.
 */
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Drivers;

public class ArgenteaDriverTests
{
    [Theory]
    [InlineData("CARTA VISA\nCODICE AUTORIZZAZIONE   123456\nSTAN 000001")]
    [InlineData("CARTA VISA\nAUT. N.: 123456\nSTAN 000001")]
    public void The_auth_code_is_found_in_either_receipt_wording(string receipt) =>
        Assert.Equal("123456", ArgenteaPosTcpDriver.AuthCodeRegex.Match(receipt).Groups["authcode"].Value);
}
