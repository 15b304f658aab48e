/*
 * After a payment's acknowledgement, SendAckWithExtraLinesAsync reopens the connection to exchange
 * extra receipt lines.
 */
namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

using ErrorOr;

using Domain.Responses;

using System.Text;
using Base;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    private async Task<IPaymentResponse> SendAckWithExtraLinesAsync(IPaymentResponse response)
    {
        // The acknowledgement is always sent; the extra-line exchange happens only when the
        // response carries AdditionalInfo.
        await SendAck();
        if (response.AdditionalInfo != null)
        {
            // The connection is closed and reopened before the extra messages are sent.
            await Close();
            await Open();
            // The extra lines are read only if sending succeeded and an acknowledgement arrived
            // within 3 tries.
            if (await SendQuatarenExtraMessagesAsync(response.AdditionalInfo)
                && (await ReceiveMessageAsync<bool>(ReadAck, _ => false, 3)) is { IsError: false, Value: true })
            {
                // A parsing or receive exception is only logged, so the response is still
                // returned, without ExtraLines being set.
                try
                {
                    await ReceiveMessageAsync(data =>
                        {
                            var extraInfo = Encoding.UTF8.GetString(data);
                            LogInfo(extraInfo);
                            var extraLines = extraInfo.Split('\n')
                                .Select(e =>
                                {
                                    var typeFlags = new[] { "1", "2", "9" };
                                    // The first character is the line's flag; an empty line has
                                    // none and stays an empty Normal line.
                                    var flag = e[..Math.Min(1, e.Length)];
                                    // Only flags 1, 2 and 9 are stripped. For example, "2ABC"
                                    // gives "ABC" as Condensed, while "0XYZ" keeps "0XYZ" as
                                    // Normal.
                                    var value = typeFlags.Contains(flag) ? e[1..] : e;
                                    var lineType = flag switch
                                    {
                                        "0" => ExtraLineType.Normal,
                                        "1" => ExtraLineType.DoubleHeight,
                                        "2" => ExtraLineType.Condensed,
                                        "9" => ExtraLineType.BarCode,
                                        _ => ExtraLineType.Normal
                                    };
                                    return new ExtraLine(value, lineType);
                                }).ToList();
                            response.ExtraLines = extraLines;


                            return true.ToErrorOr();
                        }, r => false);
                }
                catch (Exception e) 
                {
                    LogInfo(e.Message);
                }
            }
        }

        return response;
    }
}
