/*
 * Drives a card terminal over TCP through two flows, pre-authorization and payment. Each flow
 * first writes the right terminal port into the shared config, then opens the connection, runs a
 * handler and closes the connection. A handler sends a framed request and waits for the terminal's
 * ack. It then answers the terminal's amount request with an ack and the amount, waits for a
 * second ack, and decodes the final framed reply at fixed-width field offsets. The Check methods
 * are the decoders handed to the base class's receive loop, and a payment reply is finally stamped
 * with a hash of a payload built from the amount.
 */
using ErrorOr;
using Microsoft.Extensions.Logging;
using System;
using System.Text;
using System.Threading.Tasks;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Framework.Infrastructure.Driver;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using System.Linq;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;
using System.Text.RegularExpressions;
using Valnotia.Net.Pay.Infrastructure.Drivers.Crypto;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    private readonly ILogger<TcpDriver<PosTcpDriverConfig>> _logger;

    protected override int BufferSize => 4096;

    /// <summary>
    /// When no logger is injected, one is taken from FallbackLoggerFactory, so _logger is never
    /// null after construction.
    /// </summary>
    public ArgenteaPosTcpDriver(PosTcpDriverConfig config, ILogger<TcpDriver<PosTcpDriverConfig>>? logger = null) : base(config) => _logger = logger ?? FallbackLoggerFactory.GetLogger<TcpDriver<PosTcpDriverConfig>>(); 

    public override async Task<ErrorOr<IPreAuthPaymentResponse>> PreAuthPayment(IPreAuthPaymentRequest request, bool extended)
    {
        // Null extra-data strings become empty so that the padding in
        // SendPreAuthPaymentRequestAsync always has a string to pad; a null or empty terminal id
        // is replaced later, when the message is built.
        var paymentRequest =
            new ArgenteaPreAuthPaymentRequest
            {
                TerminalId = request.TerminalId!,
                Value = request.Value,
                AdditionalData = request.AdditionalData ?? "",
                AdditionalDataGT = request.AdditionalDataGT ?? "",
                IdPreAuth = request.IdPreAuth,
                PreAuthPaymentType = request.PreAuthPaymentType
            };

        var response = ErrorOr<IPreAuthPaymentResponse>.From([Error.Failure("General.Failure", "pre authorization payment failed")]);
        // Open connects on whatever Config.Port holds, so the pre-auth port is written into the
        // shared config first, and it stays there until the next operation overwrites it.
        Config.Port = (Config as PosTcpDriverConfig).PreAuthPort;
        var r = await Open();
        if (r.IsError)
        {
            return r.Errors;
        }

        // An open failure returns before this point, so Close only runs on a connection that was
        // opened, whatever the handler returns.
        response = await AmountExchangePreAuthPaymentHandler(paymentRequest);

        await Close();
        return response;
    }
    private readonly string _logTag = "ARGENTEA_DRIVER";

    /// <summary>
    /// Runs the pre-auth dialogue: request, terminal ack, amount request, our ack, amount, terminal
    /// ack, final reply. A failed ack read returns its own errors, or a generic failure when it
    /// decoded as false without errors.
    /// </summary>
    private async Task<ErrorOr<IPreAuthPaymentResponse>> AmountExchangePreAuthPaymentHandler(ArgenteaPreAuthPaymentRequest request)
    {
        // The payment type enum is sent as a two-digit zero-padded number, for example 3 becomes
        // "03".
        bool paymentRequestSent = await SendPreAuthPaymentRequestAsync(request.TerminalId, request.AdditionalDataGT, request.AdditionalData, ((int)request.PreAuthPaymentType).ToString().PadLeft(2, '0'), request.IdPreAuth);
        if (paymentRequestSent)
        {
            // The ack read passes a predicate that is always false and a count of 3, while the
            // amount-request read below passes a predicate that is true until the request has been
            // seen.
            var responseAck = await ReceiveMessageAsync(
                (byte[] data) => ReadAck(data),
                (bool _) => false,
                3);
            if (responseAck.IsError || !responseAck.Value)
            {
                return
                    responseAck.IsError ?
                    responseAck.Errors :
                    ErrorOr<IPreAuthPaymentResponse>.From([Error.Failure("General.Failure", "Error while pre authorization payment request")]);
            }

            var responseAmountRequested = await ReceiveMessageAsync(
                (byte[] data) => ReadPreAuthAmountRequest(data),
                (bool isAmountRequestReceived) => isAmountRequestReceived == false);

            if (responseAmountRequested.IsError || !responseAmountRequested.Value)
            {
                return responseAmountRequested.Errors;
            }

            // The terminal's amount request is acknowledged before the amount goes out; if that
            // ack or the amount send fails, the else branch below is taken instead.
            var maybeAckSent = await SendAck();
            var shouldSendAmount = maybeAckSent == true;
            if (shouldSendAmount)
            {
                shouldSendAmount = await SendPreAuthPaymentAsync(request.TerminalId, request.Value);
            }
            if (shouldSendAmount)
            {
                responseAck = await ReceiveMessageAsync(
                (byte[] data) => ReadAck(data),
                (bool _) => false,
                3);
                if (responseAck.IsError || !responseAck.Value)
                {
                    return
                        responseAck.IsError ?
                        responseAck.Errors :
                        ErrorOr<IPreAuthPaymentResponse>.From([Error.Failure("General.Failure", "Error while pre authorization payment request")]);
                }

                // The final reply goes through the full parser, and the predicate stays true while
                // the decoded response is not Completed, which the parser sets only for a frame
                // holding both STX and ETX.
                return await ReceiveMessageAsync(
                                    (byte[] data) => ReadPreAuthPaymentResponse(data),
                                    (IPreAuthPaymentResponse r) => !r.Completed);
            }
            else
            {
                // After a failed ack or amount send, another ack is tried. If it goes out, the
                // terminal's ack is read and the reply is decoded by the receipt-only parser,
                // which reads a length-prefixed receipt and an auth code matched inside it.
                var fallbackAckSent = await SendAck();
                if (fallbackAckSent)
                {
                    responseAck = await ReceiveMessageAsync(
                    (byte[] data) => ReadAck(data),
                    (bool _) => false,
                    3);
                    if (responseAck.IsError || !responseAck.Value)
                    {
                        return
                            responseAck.IsError ?
                            responseAck.Errors :
                            ErrorOr<IPreAuthPaymentResponse>.From([Error.Failure("General.Failure", "Error while pre authorization payment request")]);
                    }

                    return await ReceiveMessageAsync(
                                        (byte[] data) => ReadPreAuthPaymentScResponse(data),
                                        (IPreAuthPaymentResponse r) => !r.Completed);
                }
                else
                {
                    // If this ack also fails, one more ack is sent with its result ignored, and
                    // control falls through to the generic failure below.
                    var ackSent = await SendAck();
                }
            }
        }

        // Reached when the first request send fails, or when the ack in the else branch cannot be
        // sent.
        return ErrorOr<IPreAuthPaymentResponse>.From([Error.Failure("General.Failure", "Error while payment request")]);
    }
    /// <summary>
    /// Sends the pre auth request to the POS
    /// </summary>
    /// <returns> true on successful send otherwise false </returns>
    private async Task<bool> SendPreAuthPaymentRequestAsync(string terminalId, string additionalDataGT, string additionalData, string preAuthPaymentType, string idPreAuth)
    {
        try
        {
            // A null or empty terminal id is sent as an eight-character all-nines id.
            var terminalIdOrDefault = string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId;

            // The body is the terminal id, the characters 0p, the two-digit type and a 0, then
            // three space-padded fields; for terminal 12345678 and type 01 it starts
            // "123456780p010". PadRight never truncates, so a longer id or data string lengthens
            // the message.
            var messageContent = terminalIdOrDefault + "0p" + preAuthPaymentType + "0";
            messageContent += (idPreAuth ?? "").PadRight((int)PosMessageSizes.PreAuthIdPreAuth, ' '); 
            messageContent += additionalData.PadRight((int)PosMessageSizes.AdditionalDyanmicData, ' ');
            messageContent += additionalDataGT.PadRight((int)PosMessageSizes.AdditionalDyanmicData, ' ');

            // PackMessage frames the text, and MatchFirst maps a successful write to true and any
            // write error to false, so write errors never surface as exceptions here.
            var message = PackMessage(messageContent);
            return await WriteAsync(message).MatchFirst(
                _ => true,
                _ => false);
        }
        catch (Exception ex)
        {
            // Any exception while building or writing is logged, answered with a NACK to the
            // terminal and reported as a failed send.
            LogInfo(ex.Message);
            await SendNackAsync();
            return false;
        }
    }
    /// <summary>
    /// Receives pre auth amount request message from the POS
    /// </summary>
    // Checks if the pos asks amount
    private ErrorOr<bool> ReadPreAuthAmountRequest(byte[] data) => CheckPreAuthAmountRequest(data);
    private ErrorOr<bool> CheckPreAuthAmountRequest(byte[] data)
    {
        LogInfo("CheckPreAuthAmountRequest - " + Encoding.UTF8.GetString(data));

        if (data.Length < 7)
            return false;

        var ret = data[0] == PosMessageStructureBytes.STX &&
                data.Contains(PosMessageStructureBytes.ETX) &&
                data.Contains(PosMessageStructureBytes.I_COMMAND);

        if (!ret)
        {
            LogInfo("CheckPreAuthAmountRequest - " + "Message not decoded");
            return ErrorOr<bool>.From([Error.Failure("General.Failure", "Message not decoded")]);
        }
        return ret;
    }

    /// <summary>
    /// Sends the pre auth amount message to the POS
    /// </summary>
    /// <returns> true on successful send otherwise false </returns>
    private async Task<bool> SendPreAuthPaymentAsync(string terminalId, int value)
    {
        try
        {
            var baseMessage = string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId;
            // The amount is written as eight zero-padded digits, so 1250 becomes "00001250",
            // followed by a 1 and two zero-filled blocks; a value with more than eight digits is
            // not cut and lengthens the frame.
            var msg =
                $"{baseMessage}0I" +
                $"{value.ToString().PadLeft(8, '0')}" +
                $"1{"".PadRight((int)PosMessageSizes.AdditionalDyanmicData, '0')}" +
                $"{"".PadRight((int)PosMessageSizes.AdditionalDyanmicData, '0')}";

            var message = PackMessage(msg);
            return await WriteAsync(message).MatchFirst(
                _ => true,
                _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);
            await SendNackAsync();
            return false;
        }
    }
    private ErrorOr<IPreAuthPaymentResponse> ReadPreAuthPaymentResponse(byte[] data)
    {
        var response = new ArgenteaPreAuthPaymentResponse();
        return CheckPreAuthPaymentResponse(data, response);
    }
    /// <summary>
    /// Receives pre auth amount response message from the POS
    /// </summary>
    private ErrorOr<IPreAuthPaymentResponse> CheckPreAuthPaymentResponse(byte[] data, ArgenteaPreAuthPaymentResponse response)
    {
        // Frames under seven bytes return a response with Success false and Completed left unset,
        // so the predicate passed by the handler returns true for them.
        if (data.Length < 7)
        {
            response.Success = false;
            return response;
        }

        // Here STX and ETX may sit anywhere in the frame; a frame lacking either comes back with
        // neither Completed nor Success set.
        var validStruct = data.Contains(PosMessageStructureBytes.STX) && data.Contains(PosMessageStructureBytes.ETX);

        if (validStruct)
        {
            // Completed is set before decoding, so a frame that then fails to decode yields an
            // error rather than an incomplete response.
            response.Completed = true;

            try
            {

                // Every field below is read at a fixed width from ReadBody's output; if the body
                // is shorter than a field needs, GetString throws and the catch turns that into a
                // Message not decoded error.
                var body = ReadBody(data);
                var bodyString = Encoding.UTF8.GetString(body);
                LogInfo(bodyString);

                var offset = 0;

                // The terminal id is read as eight characters, while the offset advances by the
                // TerminalId and Separator sizes, which skips the separator.
                response.TerminalId = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.TerminalId);
                offset += (int)PosMessageSizes.TerminalId + (int)PosMessageSizes.Separator;

                response.CommandCode = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.CommandCode);
                offset += (int)PosMessageSizes.CommandCode + (int)PosMessageSizes.CommandResponseType;

                // The status field sits right after the command code and response type. Success
                // means either OK in its first two characters or 00 over the full status width,
                // both read at that same position, and on failure the raw status text becomes
                // Error.
                response.Success = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.CommandStatusResponse) == "OK" || Encoding.UTF8.GetString(body, (int)PosMessageSizes.TerminalId + (int)PosMessageSizes.Separator + (int)PosMessageSizes.CommandCode + (int)PosMessageSizes.CommandResponseType, (int)PosMessageSizes.CommandStatusResponse) == "00";
                if (!response.Success)
                    response.Error = Encoding.UTF8.GetString(body, (int)PosMessageSizes.TerminalId + (int)PosMessageSizes.Separator + (int)PosMessageSizes.CommandCode + (int)PosMessageSizes.CommandResponseType, (int)PosMessageSizes.CommandStatusResponse);
                offset += (int)PosMessageSizes.CommandStatusResponse;

                response.OutcomeDescription = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.DescriptionResponse).Trim();
                offset += (int)PosMessageSizes.DescriptionResponse;

                response.ActionCode = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.ActionCode);
                offset += (int)PosMessageSizes.ActionCode;

                response.Pan = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.MaskedPan);
                offset += (int)PosMessageSizes.MaskedPan;

                response.CodeTypeTransaction = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.PaymentMethod);
                offset += (int)PosMessageSizes.PaymentMethod;

                response.HostAuthCode = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.AuthorizationCode).Trim();
                offset += (int)PosMessageSizes.AuthorizationCode;

                response.IdPreAuth = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.OperationId);
                offset += (int)PosMessageSizes.OperationId;

                // A non-numeric amount leaves Value at its default while the offset still moves
                // past the field; the operator id below is handled the same way.
                if (Int32.TryParse(Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.Amount), out var v))
                    response.Value = v;
                offset += (int)PosMessageSizes.Amount;

                response.CircuitCard = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.CircuitCard).Trim();
                offset += (int)PosMessageSizes.CircuitCard;

                response.Stan = Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.Stan);
                offset += (int)PosMessageSizes.Stan;

                if (Int32.TryParse(Encoding.UTF8.GetString(body, offset, (int)PosMessageSizes.TransactionOperatorId), out var op))
                    response.OnlineProgressive = op;

                offset += (int)PosMessageSizes.TransactionOperatorId;

                // The receipt length is read at a fixed place at the end of the maximum content
                // size, not at the running offset. The offset still advances by that field's
                // width, so the receipt text is taken from just past the operator id plus that
                // width.
                var recieptLengthString = Encoding.UTF8.GetString(body, (int)PosMessageSizes.MessageContentMaxSize - (int)PosMessageSizes.ReceiptResponseTotalLength, (int)PosMessageSizes.ReceiptResponseTotalLength);
                offset += (int)PosMessageSizes.ReceiptResponseTotalLength;

                if (Int32.TryParse(recieptLengthString, out var lenght) && lenght > 0)
                {
                    // The declared length is clamped to what is left of the body, so a declared
                    // 500 with 320 bytes left reads 320. Closing braces and the character 0x7F
                    // then become newlines.
                    int len = (lenght > (body.Length - offset)) ? (body.Length - offset) : lenght;
                    response.Receipt = Encoding.UTF8.GetString(body, offset, len).Replace("}", "\n").Replace(char.ConvertFromUtf32(0x7F), "\n").Replace(char.ConvertFromUtf32(0x7F), "\n");
                }
                LogInfo("CheckPreAuthPaymentResponse - " + response);
            }
            catch (Exception ex)
            {
                LogInfo(ex.Message);
                return ErrorOr<IPreAuthPaymentResponse>.From([Error.Failure("General.Failure", "Message not decoded")]);
            }

        }

        return response;
    }

    private ErrorOr<IPreAuthPaymentResponse> ReadPreAuthPaymentScResponse(byte[] data)
    {
        var response = new ArgenteaPreAuthPaymentResponse();
        return CheckPreAuthPaymentScResponse(data, response);
    }
    /// <summary>
    /// Receives pre auth amount response message from the POS
    /// </summary>
    private ErrorOr<IPreAuthPaymentResponse> CheckPreAuthPaymentScResponse(byte[] data, ArgenteaPreAuthPaymentResponse response)
    {
        // Same frame checks as the full parser: short frames give Success false, and frames
        // missing STX or ETX come back with nothing set.
        if (data.Length < 7)
        {
            response.Success = false;
            return response;
        }

        var validStruct = data.Contains(PosMessageStructureBytes.STX) && data.Contains(PosMessageStructureBytes.ETX);

        if (validStruct)
        {
            response.Completed = true;

            try
            {
                var body = ReadBody(data);
                var bodyString = Encoding.UTF8.GetString(body);
                LogInfo(bodyString);

                // This reply carries only a receipt, whose length sits in the first
                // ReceiptResponseTotalLength characters of the body, with the text following it.
                var recieptLengthString = Encoding.UTF8.GetString(body, 0, (int)PosMessageSizes.ReceiptResponseTotalLength);
                if (Int32.TryParse(recieptLengthString, out var lenght) && lenght > 0)
                {
                    // The declared length is clamped to the body length minus four, and the same
                    // brace and 0x7F replacements as the full parser apply.
                    int len = (lenght > (body.Length - 4)) ? (body.Length - 4) : lenght;
                    response.Receipt = Encoding.UTF8.GetString(body, (int)PosMessageSizes.ReceiptResponseTotalLength, len).Replace("}", "\n").Replace(char.ConvertFromUtf32(0x7F), "\n").Replace(char.ConvertFromUtf32(0x7F), "\n");

                    // The host auth code is not a field in this reply, so it is taken from the
                    // authcode group of AuthCodeRegex when the receipt matches; otherwise
                    // HostAuthCode stays unset.
                    if (AuthCodeRegex.IsMatch(response.Receipt))
                    {
                        response.HostAuthCode = AuthCodeRegex.Match(response.Receipt).Groups["authcode"].Value;
                    }
                }

                LogInfo("CheckPreAuthPaymentScResponse - " + response);
            }
            catch (Exception ex)
            {
                LogInfo(ex.Message);
                return ErrorOr<IPreAuthPaymentResponse>.From([Error.Failure("General.Failure", "Message not decoded")]);
            }

        }

        return response;
    }

    public override async Task<ErrorOr<IPaymentResponse>> Payment(IPaymentRequest request, bool extended)
    {
        // Unlike pre-auth, the extended flag travels inside the request, and nothing else here
        // checks the terminal id.
        var paymentRequest =
            new ArgenteaPaymentRequest
            {
                CashierId = request.CashierId,
                TerminalId = request.TerminalId,
                Value = request.Value,
                PaymentType = request.PaymentType,
                AdditionalData = request.AdditionalData ?? "",
                ChannelType = request.ChannelType,
                FidelityCode = request.FidelityCode,
                ContractCode = request.ContractCode,
                Extended = extended,
                DiscountableValue = request.DiscountableValue,
                UseTip = request.UseTip
            };

        var response = ErrorOr<IPaymentResponse>.From([Error.Failure("General.Failure", "Payment failed")]);
        Config.Port = request.PaymentType switch
        {
            PosPaymentType.Auto => (Config as PosTcpDriverConfig).PaymentPort,
            PosPaymentType.Other => (Config as PosTcpDriverConfig).PaymentPort,
            PosPaymentType.Alternative => (Config as PosTcpDriverConfig).AltPort,
            PosPaymentType.Ticket => (Config as PosTcpDriverConfig).BpePort,
            PosPaymentType.ConadCard => (Config as PosTcpDriverConfig).QuatarenPort,
            _ => (Config as PosTcpDriverConfig).PaymentPort
        };

        var r = await Open();
        if (r.IsError)
        {
            return r.Errors;
        }

        // Only the three card types in the first arm and the three special handler types have a
        // handler. Any other type, Other included, has already opened a
        // connection on the payment port and gets the generic Payment failed error.
        response = request.PaymentType switch
        {
            PosPaymentType.Auto or PosPaymentType.Debit or PosPaymentType.Credit => await AmountExchangePaymentHandler(paymentRequest),
            PosPaymentType.ConadCard => await AmountExchangeQuatarenCardHandler(paymentRequest),
            PosPaymentType.Alternative => await AlternativePaymentHandler(paymentRequest),
            PosPaymentType.Ticket => await TicketPaymentHandler(paymentRequest),
            _ => ErrorOr<IPaymentResponse>.From([Error.Failure("General.Failure", "Payment failed")]),
        };

        await Close();

        // Then runs only on a successful response and passes errors through unchanged. On success
        // the uid payload is built from the requested amount and hashed with ToSha3Bouncy into
        // ZtUid; if building the payload fails, ZtUid stays unset and the response is still
        // returned.
        return response.Then((e) =>
        {
            var msg = e.CalculateZTUidPayload(request.Value);
            if (!msg.IsError)
                e.ZtUid = msg.Value.ToSha3Bouncy();

            return (e as IPaymentResponse);
        });
    }

}
