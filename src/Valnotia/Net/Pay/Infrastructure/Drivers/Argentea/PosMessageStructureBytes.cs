/*
 * Bytes an Argentea frame is recognised by: STX and ETX around the body, and the I command with
 * which the terminal asks for the amount.
 */
using Valnotia.Net.Framework.Infrastructure.Driver;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public static class PosMessageStructureBytes
{
    public const byte STX = ProtocolConst.CHR_STX;
    public const byte ETX = ProtocolConst.CHR_ETX;
    public const byte I_COMMAND = (byte)'I';
}
