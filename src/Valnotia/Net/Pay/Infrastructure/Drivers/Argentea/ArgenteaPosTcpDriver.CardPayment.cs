/*
 * Runs two payment exchanges with the terminal over the driver's TCP link and decodes the replies.
 * The card path sends a payment request and waits for an ACK and for the terminal's amount
 * request. It ACKs that request, sends the amount, waits for another ACK and then reads the
 * payment response. The loyalty-card path sends the amount and the discountable amount in one
 * message, reads the response and ACKs it, and reconnects to fetch extra lines when the response
 * carries an extra-message id. A card read error outcome restarts the loyalty-card exchange until
 * attempts run out, and every outgoing message goes through PackMessage and WriteAsync.
 */
using System.Text;
using ErrorOr;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    #region Amount Exchange

    /// <summary>
    /// Each step runs only if the one before succeeded; a failed first send or a failed ACK or
    /// amount write falls through to the generic failure at the end, while failed reads return
    /// their own errors.
    /// </summary>
    private async Task<ErrorOr<IPaymentResponse>> AmountExchangePaymentHandler(ArgenteaPaymentRequest request)
    {
        if (await SendPaymentRequestAsync(request.TerminalId))
        {
            // The terminal must acknowledge the request before its amount request is read.
            var result = await ReceiveMessageAsync(ReadAck, _ => false, 3);
            if (result.IsError || !result.Value)
            {
                return result.IsError ? result.Errors : Error.Failure("General.Failure", "Error while payment request");
            }

            // Waits for the terminal to ask for the amount; a frame shorter than seven bytes
            // decodes as false, and the predicate reports that as not yet received rather than as
            // an error.
            result = await ReceiveMessageAsync(ReadAmountRequest, isAmountRequestReceived => !isAmountRequestReceived);
            if (result.IsError || !result.Value)
            {
                return result.Errors;
            }

            // The amount request is acknowledged first, and the amount is sent only after that ACK
            // write succeeds.
            var ackSent = await SendAck();
            if (ackSent)
            {
                // A null Extended or UseTip in the request is passed as false.
                ackSent = await SendPaymentAsync(request.TerminalId, request.Value, request.ContractCode,
                    request.Extended ?? false, request.UseTip ?? false);
            }

            if (ackSent)
            {
                // A second ACK confirms the terminal took the amount before the final payment
                // response is read.
                result = await ReceiveMessageAsync(ReadAck, _ => false, 3);
                if (result.IsError || !result.Value)
                {
                    return result.IsError ? result.Errors : Error.Failure("General.Failure", "Error while payment request");
                }

                // The decoded response's Completed flag drives the predicate, so a response not
                // marked Completed is reported as unfinished.
                return await ReceiveMessageAsync(ReadPaymentResponse, r => !r.Completed);
            }
        }

        return Error.Failure("General.Failure", "Error while payment request");
    }

    private async Task<ErrorOr<IPaymentResponse>> AmountExchangeQuatarenCardHandler(ArgenteaPaymentRequest request, int? retries = null)
    {
        // retries counts attempts left: with MaxRetries 3, the first call turns null into 3 and
        // then 2, the retry call turns 2 into 1, and the last call turns 1 into 0, so the exchange
        // runs at most MaxRetries times.
        retries ??= Config.MaxRetries;
        retries--;

        // Only retry calls reconnect: on the first call retries equals MaxRetries - 1, so this
        // block is skipped; later calls wait two seconds and reopen the connection before sending
        // again.
        if (retries < Config.MaxRetries - 1 && retries >= 0)
        {
            await Task.Delay(2000);
            await Close();
            await Open();
        }

        // A null discountable amount is sent as zero.
        if (await SendQuatarenPaymentAsync(request.Value, request.DiscountableValue ?? 0))
        {
            // ThenAsync runs only when the response decoded without errors; it ACKs the response
            // and, when an extra-message id is present, adds the extra lines to the same response
            // object.
            var result = await ReceiveMessageAsync(ReadQuatarenPaymentResponse, r => !r.Completed)
                .ThenAsync(async paymentResponse =>
                {
                    // The ACK result is not checked; the response is returned either way.
                    await SendAck();
                    if (paymentResponse.AdditionalInfo != null)
                    {
                        // The extra-message request goes over a freshly reopened connection.
                        await Close();
                        await Open();
                        var sentExtraMessages = await SendQuatarenExtraMessagesAsync(paymentResponse.AdditionalInfo);
                        if (sentExtraMessages)
                        {
                            // Extra lines are read only after the terminal ACKs the request; if no
                            // ACK arrives, ExtraLines stays unset.
                            var ackResult = await ReceiveMessageAsync<bool>(ReadAck, e => false, 3);
                            if (!ackResult.IsError && ackResult.Value)
                            {
                                // Any exception while reading or parsing the extra lines is only
                                // logged, so the payment response is still returned, possibly
                                // without ExtraLines.
                                try
                                {
                                    await ReceiveMessageAsync<bool>(data =>
                                    {
                                        var received = Encoding.UTF8.GetString(data);
                                        LogInfo(received);
                                        var lines = received
                                            .Split('\n')
                                            .Select(e =>
                                            {
                                                // The first character sets the line type: '1'
                                                // DoubleHeight, '2' Condensed, '9' BarCode, '0' or
                                                // anything else Normal. Only 1, 2 and 9 are stripped,
                                                // so "1Card refused" becomes a DoubleHeight line "Card
                                                // refused", while "0Hello" stays "0Hello" as Normal.
                                                // An empty line has no flag and stays an empty Normal
                                                // line.
                                                var firstChar = e.Substring(0, Math.Min(1, e.Length));
                                                var line = new List<string>(3) { "1", "2", "9" }.Contains(firstChar)
                                                    ? e.Substring(1)
                                                    : e;
                                                return new ExtraLine(line,
                                                    firstChar switch
                                                    {
                                                        "0" => ExtraLineType.Normal,
                                                        "1" => ExtraLineType.DoubleHeight,
                                                        "2" => ExtraLineType.Condensed,
                                                        "9" => ExtraLineType.BarCode,
                                                        _ => ExtraLineType.Normal
                                                    });
                                            })
                                            .ToList();
                                        paymentResponse.ExtraLines = lines;
                                        return true;
                                    }, r => false);
                                }
                                catch (Exception e)
                                {
                                    LogInfo(e.Message);
                                }
                            }
                        }
                    }

                    return paymentResponse;
                });

            // A successful decode whose upper-cased outcome text matches the card read error text
            // triggers a retry while attempts remain; the last attempt returns that response as it
            // is.
            if (!result.IsError 
                && result.Value.OutcomeDescription?.ToUpper() == "ERRORE LETTURA CARTA")
            {
                LogInfo("Error while reading Quataren Card");
                // With MaxRetries 3, this logs attempt 1, then 2, then 3 of 3.
                LogInfo($"Atempt {Config.MaxRetries - retries} of {Config.MaxRetries} FAILED");
                if (retries > 0)
                {
                    LogInfo("Retry...");
                    return await AmountExchangeQuatarenCardHandler(request, retries);
                }

                LogInfo("No more retries, returning response KO");
            }

            return result;
        }

        // Reached only when the payment message could not be written.
        return Error.Failure("General.Failure", "Error while payment request");
    }


    /// <summary>
    /// Sends the fixed payment request frame; a null or empty terminal id falls back to 99999999.
    /// </summary>
    private async Task<bool> SendPaymentRequestAsync(string terminalId)
    {
        try
        {
            var message = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0P000002000";
            var packedMessage = PackMessage(message);
            // MatchFirst turns a successful write into true and the first write error into false;
            // only thrown exceptions reach the catch, which also sends a NACK.
            return await WriteAsync(packedMessage, 0, packedMessage.Length)
                .MatchFirst(
                    _ => true,
                    _ => false);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            await SendNackAsync();
            return false;
        }
    }

    private async Task<bool> SendQuatarenPaymentAsync(int value, int discountableValue)
    {
        try
        {
            // Layout: default terminal id, 0CP, the amount and the discountable amount each
            // zero-padded to eight digits, then five zeros; for example 1500 and 500 give
            // 999999990CP000015000000050000000. PadLeft never shortens, so a value above eight
            // digits makes its field longer.
            var message = $"{"99999999"}0CP{value.ToString().PadLeft(8, '0')}{discountableValue.ToString().PadLeft(8, '0')}{"".PadLeft(5, '0')}";
            var packedMessage = PackMessage(message);
            return await WriteAsync(packedMessage, 0, packedMessage.Length)
                .MatchFirst(
                    _ => true,
                    _ => false);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            await SendNackAsync();
            return false;
        }
    }

    /// <summary>
    /// Asks for the extra messages tied to the id taken from the payment response; unlike the other
    /// senders, it sends no NACK when the write throws.
    /// </summary>
    private async Task<bool> SendQuatarenExtraMessagesAsync(string idArgentea)
    {
        try
        {
            var message = $"{"99999999"}0CM{idArgentea}";
            var packedMessage = PackMessage(message);
            return await WriteAsync(packedMessage, 0, packedMessage.Length)
                .MatchFirst(
                    _ => true,
                    _ => false);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            return false;
        }
    }

    private ErrorOr<bool> ReadAmountRequest(byte[] data)
    {
        return CheckAmountRequest(data);
    }

    private ErrorOr<bool> CheckAmountRequest(byte[] data)
    {
        LogInfo($"CheckAmountRequest - {Encoding.UTF8.GetString(data)}");
        // A frame under seven bytes is plain false rather than an error, so the caller sees the
        // request as not yet received.
        if (data.Length < 7)
        {
            return false;
        }

        // A full amount request must start with STX and contain ETX and the I command somewhere;
        // a longer frame that lacks any of these is a decode error.
        var completed = data[0] == PosMessageStructureBytes.STX
                          && data.Contains(PosMessageStructureBytes.ETX)
                          && data.Contains(PosMessageStructureBytes.I_COMMAND);

        if (!completed)
        {
            LogInfo("CheckAmountRequest - Message not decoded");
            return Error.Failure("General.Failure", "Message not decoded");
        }

        return completed;
    }

    private ErrorOr<IPaymentResponse> ReadPaymentResponse(byte[] data)
    {
        // A new response object on each call keeps fields from an earlier frame out of this one.
        var response = new ArgenteaPaymentResponse();
        return CheckPaymentResponse(data, response);
    }

    private ErrorOr<IPaymentResponse> ReadQuatarenPaymentResponse(byte[] data)
    {
        var response = new ArgenteaPaymentResponse();
        return CheckQuatarenPaymentResponse(data, response);
    }

    private ErrorOr<IPaymentResponse> CheckQuatarenPaymentResponse(byte[] data, ArgenteaPaymentResponse response)
    {
        // A short frame returns Success false, with Completed left at its default.
        if (data.Length < 7)
        {
            response.Success = false;
            return response;
        }

        // Bytes 2 and 3 may sit anywhere in the frame; without both, the response is returned
        // undecoded and not Completed.
        var hasStx = data.Contains(PosMessageStructureBytes.STX);
        var hasEtx = data.Contains(PosMessageStructureBytes.ETX);

        if (hasStx && hasEtx)
        {
            response.Completed = true;
            try
            {
                var body = ReadBody(data);
                var bodyText = Encoding.UTF8.GetString(body);
                LogInfo($"CheckQuatarenPaymentResponse - {bodyText}");
                // Body layout by offset: 0-7 terminal id, 9 command code, 10-11 result code (OK or
                // 00 means success, anything else is copied to Error), 12-47 outcome text, 48-70
                // skipped, 71-74 the length of the extra data that starts at 75. A body too short
                // for these reads throws, and the outer catch turns that into a decode failure.
                response.TerminalId = Encoding.UTF8.GetString(body, 0, (int)PosMessageSizes.TerminalId);
                response.CommandCode = Encoding.UTF8.GetString(body, 9, (int)PosMessageSizes.CommandCode);
                response.Success = Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse) == "OK"
                                        || Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse) == "00";
                if (!response.Success)
                {
                    response.Error = Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse);
                }

                response.OutcomeDescription = Encoding.UTF8.GetString(body, 12, (int)PosMessageSizes.DescriptionResponse).Trim();
                _ = Encoding.UTF8.GetString(body, 48, 23);
                try
                {
                    var extraLen = Encoding.UTF8.GetString(body, 71, 4);
                    int.TryParse(extraLen, out int intExtraLen);
                    // The declared length is capped by what the body holds: a 100-byte body with
                    // length 0040 gives min(40, 25) = 25 characters, and a non-numeric length
                    // parses as 0.
                    var extraDataLength = Math.Min(intExtraLen, body.Length - 75);
                    var extraData = Encoding.UTF8.GetString(body, 75, extraDataLength);
                    var extraDataParts = extraData.Split(';');
                    if (extraDataParts.Length > 0)
                    {
                        // Semicolon parts used: 5 extra-message id, 6 amount, 7 discounted amount,
                        // 9 PAN, 10 host auth code, 11 receipt, 12 the flag for part 5. Fewer than
                        // 13 parts makes the indexing throw; the inner catch logs it and keeps the
                        // fields already set.
                        int.TryParse(extraDataParts[6], out int value);
                        int.TryParse(extraDataParts[7], out int discountedValue);
                        response.Value = value;
                        response.DiscountedValue = discountedValue;
                        response.Pan = extraDataParts[9];
                        response.HostAuthCode = extraDataParts[10];
                        // The receipt marks line breaks with '}' or character 127, and both become
                        // newlines.
                        response.Receipt = extraDataParts[11].Replace("}", "\n").Replace(char.ConvertFromUtf32(127), "\n").Replace(char.ConvertFromUtf32(127), "\n");
                        if (extraDataParts[12] == "1")
                        {
                            // AdditionalInfo is kept only when part 12 is "1", and setting it is
                            // what makes the handler fetch extra lines.
                            response.AdditionalInfo = extraDataParts[5];
                        }

                        SetResponseDateFromReceipt(response);
                    }
                }
                catch (Exception e)
                {
                    LogInfo(e.Message);
                }

                LogInfo($"CheckQuatarenPaymentResponse - {response}");
            }
            catch (Exception e)
            {
                LogInfo(e.Message);
                return Error.Failure("General.Failure", "Response decode error");
            }
        }

        return response;

    }
    #endregion

    #region Card Payment

    private async Task<bool> SendPaymentAsync(string terminalId, int value, string contractCode, bool extended, bool hasTip)
    {
        try
        {
            // Layout: terminal id (default 99999999), 0I, the amount zero-padded to eight digits,
            // a tip flag of 2 or 0, then 35 zeros; for example 1250 without a tip gives
            // 999999990I000012500 followed by the zeros.
            var message = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0I{value.ToString().PadLeft(8, '0')}{(hasTip ? "2" : "0")}{"".PadLeft(9, '0')}{"".PadLeft(26, '0')}";
            var packedMessage = PackMessage(message);
            return await WriteAsync(packedMessage, 0, packedMessage.Length)
                .MatchFirst(
                    _ => true,
                    _ => false);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            await SendNackAsync();
            return false;
        }
    }
    #endregion
}
