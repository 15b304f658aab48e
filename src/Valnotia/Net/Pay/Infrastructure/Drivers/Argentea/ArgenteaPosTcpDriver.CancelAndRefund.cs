/*
 * Decodes a card terminal's framed replies and drives cancel and refund exchanges over TCP. A
 * frame is the bytes between STX (0x02) and ETX (0x03). Fixed byte offsets in the body hold the
 * terminal id, command code and two-character result code, then type-specific fields and a
 * length-prefixed receipt. The authorization code and date are parsed from the receipt text.
 * Cancel and Refund set the port in the shared Config, open the connection, and run a handler that
 * writes the request, needs a true ack, decodes the reply and acks it, before closing.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.Extensions.Logging;
using Valnotia.Net.Framework.Domain.Entities.Driver;
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Legacy = Valnotia.Net.Framework.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    private ErrorOr<IPaymentResponse> CheckPaymentResponse(byte[] data, ArgenteaPaymentResponse response)
    {
        // Fewer than 7 bytes cannot hold a frame, so the reply counts as failed without being
        // decoded.
        if (data.Length < 7)
        {
            response.Success = false;
            return response;
        }

        // When either frame marker is missing, the response goes back with Completed still unset.
        var startPresent = data.Contains(PosMessageStructureBytes.STX);
        var endPresent = data.Contains(PosMessageStructureBytes.ETX);

        return startPresent && endPresent
            ? ContinuePaymentResponse(data, response)
            : response;
    }

    private ErrorOr<IPaymentResponse> ContinuePaymentResponse(byte[] data, ArgenteaPaymentResponse response)
    {
        // Completed is set before decoding, so a decode exception still yields an error result
        // rather than a partial response.
        response.Completed = true;

        try
        {
            var body = ReadBody(data);

            var responseString = Encoding.UTF8.GetString(body);
            LogInfo(responseString);

            // Offsets count bytes in the body: terminal id 0–7, command code 9, result 10–11, PAN
            // 12–30, type flag 31, STAN 33–38, acquirer 39–46, receipt length 47–50, receipt from
            // 51. Any field reaching past a short body throws and is reported by the catch below.
            response.TerminalId = Encoding.UTF8.GetString(body, 0, (int)PosMessageSizes.TerminalId);
            response.CommandCode = Encoding.UTF8.GetString(body, 8 + 1, (int)PosMessageSizes.CommandCode);
            // "OK" and "00" both mean success; any other two characters are kept as the error
            // code.
            response.Success = Encoding.UTF8.GetString(body, 8 + 2, (int)PosMessageSizes.CommandStatusResponse) == "OK" || Encoding.UTF8.GetString(body, 8 + 2, (int)PosMessageSizes.CommandStatusResponse) == "00";
            if (!response.Success) { response.Error = Encoding.UTF8.GetString(body, 8 + 2, (int)PosMessageSizes.CommandStatusResponse); }

            response.Pan = Encoding.UTF8.GetString(body, 12, 19);
            // Only a type flag of "2" selects Debit; every other value is treated as
            // Credit.
            response.PaymentType = Encoding.UTF8.GetString(body, 31, 1) == "2" ? PosPaymentType.Debit : PosPaymentType.Credit;
            response.Stan = Encoding.UTF8.GetString(body, 33, 6);
            response.IdAcquirer = Encoding.UTF8.GetString(body, 39, 8);

            var receiptLengthText = Encoding.UTF8.GetString(body, 47, 4);
            var receiptLength = 0;
            // A length field that does not parse leaves receiptLength at 0, so the receipt, tip
            // and receipt date are all skipped.
            int.TryParse(receiptLengthText, out receiptLength);
            if (receiptLength > 0)
            {
                // Clamps the receipt to the bytes that are actually present. For example, a
                // declared length of 300 in a 200-byte body reads 149 bytes.
                var length = receiptLength <= body.Length - 51 ? receiptLength : body.Length - 51;
                // The '}' character and character 127 in the receipt are turned into line breaks.
                response.Receipt = Encoding.UTF8.GetString(body, 51, length)
                    .Replace("}", "\n")
                    .Replace(char.ConvertFromUtf32(127), "\n")
                    .Replace(char.ConvertFromUtf32(127), "\n");

                if (AuthCodeRegex.IsMatch(response.Receipt))
                { response.HostAuthCode = AuthCodeRegex.Match(response.Receipt).Groups["authcode"].Value; }

                var tipPosition = 51 + receiptLength;
                // The tip is read only if at least 8 bytes follow the declared receipt. With a
                // length of 100, the body must be at least 159 bytes long. The tip is then always
                // read from the last 8 bytes of the body.
                if (body.Length >= tipPosition + 8)
                {
                    try
                    {
                        var tipString = Encoding.UTF8.GetString(body, body.Length - 8, 8);
                        // A tip that does not parse leaves Tip unchanged.
                        if (int.TryParse(tipString, out var tip)) { response.Tip = tip; }
                    }
                    catch
                    {
                    }
                }

                // The receipt date is set only inside this branch, so a reply without a receipt
                // leaves Date unset.
                SetResponseDateFromReceipt(response);
            }

            LogInfo($"CheckPaymentResponse - {response}");
        }
        catch (Exception exception)
        {
            // Out-of-range offsets and invalid receipt dates end up here as a single failure.
            LogInfo(exception.Message);
            return Error.Failure(description: "Response decode error");
        }

        return response;
    }

    /// <summary>
    /// Returns the bytes strictly between the markers. A later STX before the ETX moves the start,
    /// so [02 'A' 02 'B' 'C' 03] gives "BC". An ETX before any STX is ignored. If no ETX follows an
    /// STX, Take receives a negative count and the body is empty.
    /// </summary>
    private static byte[] ReadBody(byte[] data)
    {
        var startIndex = -1;
        var endIndex = -1;

        for (var i = 0; i < data.Length; i++)
        {
            var b = data[i];
            if (b == PosMessageStructureBytes.STX) { startIndex = i; }
            if (b == PosMessageStructureBytes.ETX && startIndex != -1) { endIndex = i; }
            if (startIndex != -1 && endIndex != -1) { break; }
        }

        return data.Skip(startIndex + 1).Take(endIndex - startIndex - 1).ToArray();
    }

    private static void SetResponseDateFromReceipt(ArgenteaPaymentResponse response)
    {
        // Matches "DATA dd/mm/yyyy ORA hh:mm" with spaces between the parts. Seconds are always
        // set to 0.
        var rx = new Regex(ResponsePatterns.PaymentResponseDatePattern);
        var match = rx.Match(response.Receipt ?? "");
        if (match.Success)
        {
            var day = match.Groups["Day"].Value;
            var month = match.Groups["Month"].Value;
            var year = match.Groups["Year"].Value;
            var hours = match.Groups["Hours"].Value;
            var minutes = match.Groups["Minutes"].Value;
            // Digits that form an impossible date make the DateTime constructor throw, and that
            // exception propagates to the caller's catch.
            response.Date = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day), int.Parse(hours), int.Parse(minutes), 0);
        }
        else
        {
            // When no date is printed, the local time at decode is used instead.
            response.Date = DateTime.Now;
        }
    }

    public override async Task<ErrorOr<ICancelResponse>> Cancel(ICancelRequest request)
    {
        var cancelRequest = new ArgenteaCancelRequest
        {
            CashierId = request.CashierId,
            TerminalId = request.TerminalId,
            Value = request.Value,
            Stan = request.Stan,
            CancelType = request.CancelType
        };

        // Only the open failure returns early. Otherwise the handler's result replaces this value.
        var response = (ErrorOr<ICancelResponse>)Error.Failure(description: "Payment failed");
        // Port is written on the shared Config before Open, which presumably uses it to connect.
        Config.Port = (Config as PosTcpDriverConfig).PaymentPort;

        // If Open fails, its errors are returned and Close is not called.
        var connectionOpenStatus = await Open();
        if (connectionOpenStatus.IsError)
        { return connectionOpenStatus.Errors; }

        response = await CancelPaymentHandler(cancelRequest);
        await Close();

        return response;
    }

    public override async Task<ErrorOr<IRefundResponse>> Refund(IRefundRequest request)
    {
        var refundRequest = new ArgenteaRefundRequest
        {
            AdditionalData = request.AdditionalData,
            TerminalId = request.TerminalId,
            Value = request.Value,
            PaymentType = request.PaymentType,
            CashierId = request.CashierId
        };

        var response = (ErrorOr<IRefundResponse>)Error.Failure(description: "Payment failed");
        
        
        // Selects the port for the payment type. Any type without its own arm uses PaymentPort.
        Config.Port = request.PaymentType switch
        {
            PosPaymentType.Debit => (Config as PosTcpDriverConfig).PaymentPort,
            PosPaymentType.Credit => (Config as PosTcpDriverConfig).PaymentPort,
            PosPaymentType.Auto => (Config as PosTcpDriverConfig).PaymentPort,
            PosPaymentType.Alternative => (Config as PosTcpDriverConfig).AltPort,
            PosPaymentType.Ticket => (Config as PosTcpDriverConfig).BpePort,
            PosPaymentType.ConadCard => (Config as PosTcpDriverConfig).QuatarenPort,
            _ => (Config as PosTcpDriverConfig).PaymentPort
        };

        var connectionOpenStatus = await Open();
        if (connectionOpenStatus.IsError)
        { return connectionOpenStatus.Errors; }

        // For a type with no case here, such as ConadCard, no handler runs and the "Payment
        // failed" error is returned after closing.
        switch (request.PaymentType)
        {
            case PosPaymentType.Debit:
            case PosPaymentType.Credit:
            case PosPaymentType.Auto:
                response = await RefundPaymentHandler(refundRequest);
                break;
            case PosPaymentType.Alternative:
                response = await RefundAlternativePaymentHandler(refundRequest);
                break;
            case PosPaymentType.Ticket:
                response = await RefundTicketPaymentHandler(refundRequest);
                break;
        }

        await Close();

        return response;
    }

    /// <summary>
    /// If the request cannot be written, an empty response is returned as a value rather than an
    /// error.
    /// </summary>
    private async Task<ErrorOr<ICancelResponse>> CancelPaymentHandler(ICancelRequest request)
    {
        ICancelResponse response = new ArgenteaCancelResponse();

        if (await SendCancelAndRefundRequestAsync(request.TerminalId, request.Value))
        {
            // The ack reader must return true. A false or error result ends the exchange, passing
            // on the reader's errors or a generic failure.
            var ackStatus = await ReceiveMessageAsync(ReadAck, _ => false, 3);

            if (ackStatus.IsError || !ackStatus.Value)
            {
                return ackStatus.IsError ? ackStatus.Errors : Error.Failure("General.Failure", "Error while cancel request");
            }

            // This response is replaced by either outcome of the read that follows.
            response = new ArgenteaCancelResponse { Success = true };

            var cancelResult = await ReceiveMessageAsync(ReadCancelResponse, _ => { return false; });

            if (!cancelResult.IsError)
            { response = cancelResult.Value; }
            else
            {
                // A decode error becomes a response with Success false carrying the first error's
                // description, so the caller receives a value, not an ErrorOr error.
                response = new ArgenteaCancelResponse
                {
                    Success = false,
                    Error = cancelResult.Errors.First().Description
                };
            }

            // The ack is sent after the final reply whether or not it decoded.
            await SendAck();
        }

        return response.ToErrorOr();
    }

    private async Task<ErrorOr<IRefundResponse>> RefundPaymentHandler(IRefundRequest request)
    {
        IRefundResponse response = new ArgenteaRefundResponse();

        // Follows the same sequence as the cancel handler: write, required ack, read the reply,
        // ack it. The reply is decoded with the refund layout.
        if (await SendCancelAndRefundRequestAsync(request.TerminalId, request.Value))
        {
            var ackStatus = await ReceiveMessageAsync(ReadAck, _ => false, 3);

            if (ackStatus.IsError || !ackStatus.Value)
            {
                return ackStatus.IsError ? ackStatus.Errors : Error.Failure("General.Failure", "Error while refund request");
            }

            response = new ArgenteaRefundResponse { Success = true };

            var refundResult = await ReceiveMessageAsync(ReadRefundResponse, _ => { return false; });

            if (!refundResult.IsError)
            { response = refundResult.Value; }
            else
            {
                response = new ArgenteaRefundResponse
                {
                    Success = false,
                    Error = refundResult.Errors.First().Description
                };
            }

            await SendAck();
        }

        return response.ToErrorOr();
    }

    private async Task<bool> SendCancelAndRefundRequestAsync(string terminalId, int value)
    {
        try
        {
            terminalId ??= "99999999";
            
            // The message is the terminal id followed by "0S". PackMessage frames it before it is
            // written.
            var message = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0S";
            var packedMessage = PackMessage(message);

            // Any error from the write becomes false.
            return await WriteAsync(packedMessage, 0, packedMessage.Length).MatchFirst(_ => true, _ => false);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            // On an exception, a NACK is sent to the terminal before reporting failure.
            await SendNackAsync();
            return false;
        }
    }

    /// <summary>
    /// Uses the same header layout as payments, but the receipt length sits at bytes 31–34 and the
    /// receipt starts at 35. Date is always the decode time.
    /// </summary>
    private ErrorOr<IRefundResponse> ReadRefundResponse(byte[] data)
    {
        var response = new ArgenteaRefundResponse();
        var message = Encoding.UTF8.GetString(data);

        if (data.Length < 7)
        {
            response.Success = false;
            return response;
        }

        var startPresent = data.Contains(PosMessageStructureBytes.STX);
        var endPresent = data.Contains(PosMessageStructureBytes.ETX);

        // A frame missing a marker returns with Completed and Success unset.
        if (!startPresent || !endPresent) return response;

        response.Completed = true;

        try
        {
            var body = ReadBody(data);

            response.TerminalId = Encoding.UTF8.GetString(body, 0, (int)PosMessageSizes.TerminalId);
            response.CommandCode = Encoding.UTF8.GetString(body, 8 + 1, (int)PosMessageSizes.CommandCode);
            response.Success = Encoding.UTF8.GetString(body, 8 + 2, (int)PosMessageSizes.CommandStatusResponse) == "OK" || Encoding.UTF8.GetString(body, 8 + 2, (int)PosMessageSizes.CommandStatusResponse) == "00";
            if (!response.Success) { response.Error =  Encoding.UTF8.GetString(body, 8 + 2, (int)PosMessageSizes.CommandStatusResponse); }

            response.Date = DateTime.Now;

            var receiptLengthText = Encoding.UTF8.GetString(body, 31, (int)PosMessageSizes.ReceiptResponseTotalLength);
            
            if (int.TryParse(receiptLengthText, out var receiptLength) && receiptLength > 0)
            {
                // Clamps the receipt length the same way: a declared 300 in a 200-byte body reads
                // 165 bytes.
                var length = receiptLength <= body.Length - 35 ? receiptLength : body.Length - 35;
                response.Receipt = Encoding.UTF8.GetString(body, 35, length)
                    .Replace("}", "\n")
                    .Replace(char.ConvertFromUtf32(127), "\n")
                    .Replace(char.ConvertFromUtf32(127), "\n");
                
                if (AuthCodeRegex.IsMatch(response.Receipt))
                { response.HostAuthCode = AuthCodeRegex.Match(response.Receipt).Groups["authcode"].Value; }
            }

            LogInfo($"CheckReadRefundResponse - {response}");
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            return Error.Failure(description: "Message not decoded");
        }

        return response;
    }

    /// <summary>
    /// Uses the refund layout for the terminal id, command code, result code and receipt.
    /// </summary>
    private ErrorOr<ICancelResponse> ReadCancelResponse(byte[] data)
    {
        var response = new ArgenteaCancelResponse();

        if (data.Length < 7)
        {
            response.Success = false;
            return response;
        }

        var startPresent = data.Contains(PosMessageStructureBytes.STX);
        var endPresent = data.Contains(PosMessageStructureBytes.ETX);

        if (!startPresent || !endPresent) return response;

        response.Completed = true;

        try
        {
            var body = ReadBody(data);

            response.TerminalId = Encoding.UTF8.GetString(body, 0, (int)PosMessageSizes.TerminalId);
            response.CommandCode = Encoding.UTF8.GetString(body, 8 + 1, (int)PosMessageSizes.CommandCode);
            response.Success = Encoding.UTF8.GetString(body, 8 + 2, (int)PosMessageSizes.CommandStatusResponse) == "OK" || Encoding.UTF8.GetString(body, 8 + 2, (int)PosMessageSizes.CommandStatusResponse) == "00";
            response.Date = DateTime.Now;

            var receiptLengthText = Encoding.UTF8.GetString(body, 31, (int)PosMessageSizes.ReceiptResponseTotalLength);
            
            if (int.TryParse(receiptLengthText, out var receiptLength) && receiptLength > 0)
            {
                var length = receiptLength <= body.Length - 35 ? receiptLength : body.Length - 35;
                response.Receipt = Encoding.UTF8.GetString(body, 35, length)
                    .Replace("}", "\n")
                    .Replace(char.ConvertFromUtf32(127), "\n")
                    .Replace(char.ConvertFromUtf32(127), "\n");
                
                if (AuthCodeRegex.IsMatch(response.Receipt))
                { response.HostAuthCode = AuthCodeRegex.Match(response.Receipt).Groups["authcode"].Value; }
            }

            LogInfo($"CheckCancelResponse - {response}");
        }
        catch (Exception e)
        {
            // Success is cleared on this response, but the caller receives only the error.
            response.Success = false;
            LogInfo(e.Message);
            return Error.Failure(description: "Message not decoded");
        }

        return response;
    }
}
