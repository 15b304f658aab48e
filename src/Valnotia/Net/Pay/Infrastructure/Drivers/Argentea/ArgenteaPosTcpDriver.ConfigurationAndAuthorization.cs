/*
 * Sends configuration and alternative-payment authorization requests to an Argentea terminal over
 * a TCP session. The methods build byte or text messages, write them, and turn write errors or
 * exceptions into false.
 */
using System.Net.Sockets;
using System.Reactive.Subjects;
using ErrorOr;
using Valnotia.Net.Framework.Domain.Entities.Driver;
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Framework.Infrastructure.Driver;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Domain;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Extensions;
using System.Xml.Serialization;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;
#pragma warning disable CS8618
public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    private new async Task<bool> SendConfigurationAsync()
    {
        var response = false;

        try
        {
            // Writes the three bytes ACK, ETX and 'z'; a write error maps to false, and an
            // exception is logged and also yields false.
            response = await WriteAsync([ProtocolConst.CHR_ACK, ProtocolConst.CHR_ETX, (byte)'z'], 0, 3).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);
        }

        return response;
    }

    public async Task<bool> SendAlternativeAuthorizationRequest(AltPaymentChannelType channeltype, int value, string? fidelityCode, string? additionalData)
    {
        try
        {
            var channelCode = channeltype.ToArgenteaProtocol();

            // Fixed-width header: value 1250 with channel code 7 gives "999999990DP00001250007".
            var message = $"999999990DP{value.ToString().PadLeft(8, '0')}{channelCode.PadLeft(3, '0')}";

            // Optional fields carry a four-digit length prefix, so "ABC" becomes "0003ABC" and a
            // missing value becomes "0000".
            if (!string.IsNullOrEmpty(fidelityCode))
                message += fidelityCode.Length.ToString().PadLeft(4, '0') + fidelityCode;
            else
                message += "".PadLeft(4, '0');

            if (!string.IsNullOrEmpty(additionalData))
                message += additionalData.Length.ToString().PadLeft(4, '0') + additionalData;
            else
                message += "".PadLeft(4, '0');

            // The text is framed by PackMessage into the byte array that is written.
            var request = PackMessage(message);

            return await WriteAsync(request, 0, request.Length).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);

            // On any exception a NACK is sent to the terminal before returning false.
            await SendNackAsync();

            return false;
        }
    }
}
#pragma warning restore CS8618
