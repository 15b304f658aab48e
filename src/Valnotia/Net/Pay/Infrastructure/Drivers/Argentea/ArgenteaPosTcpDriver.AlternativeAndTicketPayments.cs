/*
 * Runs payment and refund exchanges with the terminal for alternative payment channels and meal
 * tickets. Each handler first writes a request string built with fixed-width, zero-padded and
 * length-prefixed fields. It then waits for the terminal's ack, sends a handshake, reads the reply
 * through a decoder and acks that reply. Building the request and every later step must happen in
 * that order on the same connection. The decoders walk the reply body with a running offset across
 * fixed-width and length-prefixed fields, filling a response object. Decoding failures become
 * ErrorOr failures, and a rejected outcome stays a normal response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ErrorOr;
using Valnotia.Net.Framework.Infrastructure.Driver;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Extensions;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    /// <summary>
    /// Every failed step here (send, ack, handshake, reading the reply) ends in the same generic
    /// failure, so the caller cannot tell which one failed. The terminal is acked only when the
    /// reply decoded without error.
    /// </summary>
    private async Task<ErrorOr<IPaymentResponse>> AlternativePaymentHandler(ArgenteaPaymentRequest request)
    {
        // A missing channel falls back to the enum default. A null fidelity code becomes empty, so
        // the request carries a "0000" length field for it.
        var requestResult = await SendAlternativePaymentAsync(request.TerminalId, request.Value,
            request.ChannelType.GetValueOrDefault(), request.FidelityCode ?? "", request.AdditionalData);

        if (requestResult)
        {
            // Aspetto l'Ack che il POS ha ricevuto la mia richiesta - NB: Il POS dovrebbe inviarmi Ack+Handshake+Risposta
            var ackPaymentResponse = await ReceiveMessageAsync(ReadAck, _ => false, 3);

            // A failed read and an ack read that yields false are treated alike, and no handshake
            // is sent in either case.
            if(ackPaymentResponse.IsError || !ackPaymentResponse.Value)
                return Error.Failure("General.Failure", "Error while alternative payment request");

            // Invio Handshake e aspetto risposta
            if (await SendHandshake())
            {
                // Ricevo Response
                var alternativepaymentResponse = await ReceiveMessageAsync(ReadAlterativePaymentResponse, _ => false, null);

                // A reply whose outcome code is not OK still decodes without error, so it is acked
                // and returned as a value. Only a read or decode error skips the ack.
                if (!alternativepaymentResponse.IsError)
                {
                    // Rispondo con Ack alla risposta ricevuta
                    await SendAck();

                    return alternativepaymentResponse;
                }
            }
        }

        return Error.Failure("General.Failure", "Error while alternative payment request");
    }

    /// <summary>
    /// The request is the fixed prefix, the amount padded to 8 digits, the channel code padded to
    /// 3, then two length-prefixed fields. For example, amount 1250, fidelity "ABC123" and no
    /// additional data give "...DP00001250" + channel + "0006ABC123" + "0000".
    /// </summary>
    private async Task<bool> SendAlternativePaymentAsync(string terminalId, int value,
        AltPaymentChannelType channeltype, string fidelityCode, string additionalData)
    {
        try
        {
            // Invia una richiesta di pagamento al POS con valore "value"
            var channelCode = channeltype.ToArgenteaProtocol();

            // Build payment message
            var message = $"999999990DP{value.ToString().PadLeft(8, '0')}{channelCode.PadLeft(3, '0')}";

            // An empty or null field is still sent as a "0000" length. This keeps the next field
            // at the position the terminal expects.
            if (!string.IsNullOrEmpty(fidelityCode))
            {
                var cardLenght = fidelityCode.Length;
                message += $"{cardLenght.ToString().PadLeft(4, '0')}{fidelityCode}";
            }
            else
            {
                message += "".PadLeft(4, '0');
            }

            if (!string.IsNullOrEmpty(additionalData))
            {
                var additionalDataLength = additionalData.Length;
                message += $"{additionalDataLength.ToString().PadLeft(4, '0')}{additionalData}";
            }
            else
            {
                message += "".PadLeft(4, '0');
            }

            byte[] payment = PackMessage(message);

            // Write message
            return await WriteAsync(payment).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            // Any exception while building or writing logs the message, tells the terminal NACK
            // and returns false. The handler then gives up without waiting for an ack.
            LogInfo(ex.Message);

            // Send NACK
            await SendNackAsync();
            return false;
        }
    }

    /// <summary>
    /// Body layout: bytes 0-7 terminal id, byte 9 command code, 10-11 outcome, 12-47 description.
    /// After that come a 4-digit voucher detail length and its data, a 3-char provider code, a
    /// 15-char provider name and an 8-digit amount. Then a 4-digit receipt length with the receipt,
    /// and a 4-digit additional-data length with that data.
    /// </summary>
    private ErrorOr<IPaymentResponse> ReadAlterativePaymentResponse(byte[] data)
    {
        var paymentResponse = new ArgenteaPaymentResponse();
        // Frames shorter than 7 bytes are not errors. They return a response with Success false
        // and Completed left unset.
        if (data.Length < 7)
        {
            paymentResponse.Success = false;
            return paymentResponse;
        }

        var hasStx = data.Contains(ProtocolConst.CHR_STX);
        var hasEtx = data.Contains(ProtocolConst.CHR_ETX);

        // A frame missing either the start or end byte is returned undecoded, with Completed
        // false.
        if (hasStx && hasEtx)
        {
            paymentResponse.Completed = true;

            try
            {
                var body = ReadBody(data);

                var responseString = UTF8Encoding.UTF8.GetString(body);
                LogInfo(responseString);

                paymentResponse.TerminalId = UTF8Encoding.UTF8.GetString(body, 0, (int)PosMessageSizes.TerminalId);
                // Byte 8 is skipped. The command code is the single byte at position 9.
                paymentResponse.CommandCode = UTF8Encoding.UTF8.GetString(body, 9, (int)PosMessageSizes.CommandCode);
                // OK - Success
                // 00 - Canceled
                // 01..99 - ErrorCode
                paymentResponse.Success = UTF8Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse) == "OK" ||
                                          UTF8Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse) == "00";
                if (!paymentResponse.Success)
                    paymentResponse.Error = UTF8Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse);

                paymentResponse.OutcomeDescription = UTF8Encoding.UTF8.GetString(body, 12, (int)PosMessageSizes.DescriptionResponse).Trim();

                // Worked offsets with a voucher length field of "0010": the voucher is read from
                // 52-61, the provider code from 62-64 and the name from 65-79. The amount follows
                // at 80-87, the receipt length at 88-91, and the receipt starts at 92.
                var offset = 48;
                if (int.TryParse(UTF8Encoding.UTF8.GetString(body, offset, 4), out var lenDetailVoucher) &&
                    lenDetailVoucher > 0)
                {
                    offset += 4;
                    paymentResponse.DetailVoucher = UTF8Encoding.UTF8.GetString(body, offset, lenDetailVoucher);
                }
                else
                {
                    offset += 4;
                }

                // TryParse leaves lenDetailVoucher at 0 when it fails, so this adds nothing in the
                // else path. In the other path it skips past the voucher data.
                offset += lenDetailVoucher;

                paymentResponse.ProviderCode = UTF8Encoding.UTF8.GetString(body, offset, 3);
                offset += 3;
                paymentResponse.ProviderName = UTF8Encoding.UTF8.GetString(body, offset, 15).Trim();
                offset += 15;
                // A non-numeric amount field leaves Value at its default, and decoding goes on.
                if (int.TryParse(UTF8Encoding.UTF8.GetString(body, offset, 8), out var paymentValue))
                {
                    paymentResponse.Value = paymentValue;
                }

                offset += 8;

                if (int.TryParse(UTF8Encoding.UTF8.GetString(body, offset, 4), out var lenReciept) &&
                    lenReciept > 0)
                {
                    offset += 4;
                    // The receipt read is capped at the bytes actually left. For example, a
                    // declared length of 200 with 150 bytes remaining reads 150.
                    var currentLength = lenReciept > (body.Length - offset) ? (body.Length - offset) : lenReciept;
                    paymentResponse.Receipt = UTF8Encoding.UTF8.GetString(body, offset, currentLength)
                        .Replace(char.ConvertFromUtf32(127), "\n").Replace(char.ConvertFromUtf32(127), "\n");

                    //Get AuthCode
                    if (AuthCodeRegex.IsMatch(paymentResponse.Receipt))
                    {
                        // HostAuthCode is taken from the "authcode" group of the first
                        // AuthCodeRegex match. It stays unset when the receipt does not match.
                        paymentResponse.HostAuthCode = AuthCodeRegex.Match(paymentResponse.Receipt).Groups["authcode"]
                            .Value;
                    }

                    // The response date is derived only when a receipt is present.
                    SetResponseDateFromReceipt(paymentResponse);

                    // The offset moves by the declared length even when the read was capped. The
                    // additional-data read below can then fall outside the body.
                    offset += lenReciept;
                }
                else
                {
                    offset += 4;
                }

                //Get additional data
                try
                {
                    // A failure reading this trailing field is swallowed by the empty catch, so
                    // the response is still returned with AdditionalInfo unset.
                    if (int.TryParse(UTF8Encoding.UTF8.GetString(body, offset, 4), out var lenAdditionalInfo) &&
                        lenAdditionalInfo > 0)
                    {
                        offset += 4;
                        paymentResponse.AdditionalInfo =
                            UTF8Encoding.UTF8.GetString(body, offset, lenAdditionalInfo);
                    }
                }
                catch
                {
                }

                LogInfo($"CheckAlternativePaymentResponse - {paymentResponse}");
            }
            catch (Exception ex)
            {
                // An out-of-range read in any earlier field lands here. The caller gets a "Message
                // not decoded" failure even though Completed was already set.
                LogInfo(ex.Message);

                return Error.Failure("General.Failure", "Message not decoded");
            }
        }

        return paymentResponse;
    }

    /// <summary>
    /// Unlike the payment handlers, this one returns a response value rather than a failure when
    /// sending, the handshake or decoding does not succeed. Only a missing or negative ack gives an
    /// error.
    /// </summary>
    private async Task<ErrorOr<IRefundResponse>> RefundAlternativePaymentHandler(IRefundRequest request)
    {
        IRefundResponse response = new ArgenteaRefundResponse();

        // The terminal id is passed as given. The sender substitutes "99999999" when it is empty.
        var requestResult = await SendRefundAlternativePaymentAsync(request.TerminalId, request.AdditionalData ?? "");
        // If the request could not be written, the empty response created above is returned as a
        // value.
        if (requestResult)
        {
            // Aspetto l'Ack di conferma ricezione
            var ackPaymentResponse = await ReceiveMessageAsync(ReadAck, _ => false, 3);
            if (ackPaymentResponse.IsError || !ackPaymentResponse.Value)
                return ackPaymentResponse.IsError ? ackPaymentResponse.Errors : Error.Failure("General.Failure", "Error while alternative payment request");

            // Once the ack arrives, the refund is reported as successful. That stays the answer if
            // the handshake or decoding then fails.
            response = new ArgenteaRefundResponse()
            {
                Success = true
            };

            // Invio Handshake e aspetto risposta
            if (await SendHandshake())
            {
                // Ricevo Response
                var alternativepaymentResponse = await ReceiveMessageAsync(ReadRefundAlterativePaymentResponse, _ => false, null);
                // Only a decoded reply replaces the provisional response. The ack below is sent
                // whenever the handshake succeeded, even if decoding failed.
                if (!alternativepaymentResponse.IsError)
                {
                    response = alternativepaymentResponse.Value;
                }

                // Rispondo con Ack alla risposta ricevuta
                await SendAck();
            }

        }

        // The response is wrapped as a success value. Errors can only come from the ack branch
        // above.
        return response.ToErrorOr();
    }

    /// <summary>
    /// Example: an empty terminal id with data "XYZ" gives "999999990DS0003XYZ". Empty data gives
    /// "999999990DS0000".
    /// </summary>
    private async Task<bool> SendRefundAlternativePaymentAsync(string terminalId, string additionalData)
    {
        try
        {
            var message = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0DS";
            if (!string.IsNullOrEmpty(additionalData))
            {
                var additionalDataLength = additionalData.Length;
                message += $"{additionalDataLength.ToString().PadLeft(4, '0')}{additionalData}";
            }
            else
            {
                message += "".PadLeft(4, '0');
            }

            byte[] refundPayment = PackMessage(message);

            // Write message
            return await WriteAsync(refundPayment).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);

            // Send NACK
            await SendNackAsync();
            return false;
        }
    }

    /// <summary>
    /// Uses the same body layout and offsets as the alternative payment decoder, with two
    /// differences. The amount must parse, and no response date is derived from the receipt.
    /// </summary>
    private ErrorOr<IRefundResponse> ReadRefundAlterativePaymentResponse(byte[] data)
    {
        var response = new ArgenteaRefundResponse();
        // Short frames return a response with Success false rather than an error.
        if (data.Length < 7)
        {
            response.Success = false;

            return response;
        }

        var hasStx = data.Contains(ProtocolConst.CHR_STX);
        var hasEtx = data.Contains(ProtocolConst.CHR_ETX);

        // Without both framing bytes the reply is returned undecoded, with Completed false.
        if (hasStx && hasEtx)
        {
            response.Completed = true;

            try
            {
                var body = ReadBody(data);

                response.TerminalId = UTF8Encoding.UTF8.GetString(body, 0, (int)PosMessageSizes.TerminalId);
                response.CommandCode = UTF8Encoding.UTF8.GetString(body, 9, (int)PosMessageSizes.CommandCode);
                // OK - Success
                // 00 - Canceled
                // 01..99 - ErrorCode
                response.Success = UTF8Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse) == "OK" ||
                                   UTF8Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse) == "00";
                if (!response.Success)
                    response.Error = UTF8Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse);

                response.OutcomeDescription = UTF8Encoding.UTF8.GetString(body, 12, (int)PosMessageSizes.DescriptionResponse).Trim();

                //Dettaglio
                var offset = 48;
                if (int.TryParse(UTF8Encoding.UTF8.GetString(body, offset, 4), out var lenDetailVoucher) &&
                    lenDetailVoucher > 0)
                {
                    offset += 4;
                    response.DetailVoucher = UTF8Encoding.UTF8.GetString(body, offset, lenDetailVoucher);
                }
                else
                {
                    offset += 4;
                }

                offset += lenDetailVoucher;

                response.ProviderCode = UTF8Encoding.UTF8.GetString(body, offset, 3);
                offset += 3;
                response.ProviderName = UTF8Encoding.UTF8.GetString(body, offset, 15).Trim();
                offset += 15;
                // int.Parse throws on a non-numeric amount. The catch below turns that into
                // "Message not decoded".
                response.Value = int.Parse(UTF8Encoding.UTF8.GetString(body, offset, 8));

                offset += 8;
                if (int.TryParse(UTF8Encoding.UTF8.GetString(body, offset, 4), out int lenReciept) && lenReciept > 0)
                {
                    offset += 4;
                    // Caps the receipt at the remaining bytes. For example, 40 declared with 25
                    // left reads 25.
                    var currentLength = lenReciept > (body.Length - offset) ? (body.Length - offset) : lenReciept;
                    response.Receipt = UTF8Encoding.UTF8.GetString(body, offset, currentLength)
                        .Replace(char.ConvertFromUtf32(127), "\n").Replace(char.ConvertFromUtf32(127), "\n");

                    //Get AuthCode
                    if (AuthCodeRegex.IsMatch(response.Receipt))
                    {
                        response.HostAuthCode = AuthCodeRegex.Match(response.Receipt).Groups["authcode"].Value;
                    }

                    // Advances by the declared length, so a capped receipt pushes the
                    // additional-data read past the end. The empty catch then leaves
                    // AdditionalInfo unset.
                    offset += lenReciept;
                }
                else
                {
                    offset += 4;
                }

                //Get additional data
                try
                {
                    // Any exception here is ignored, so a malformed trailing field never fails the
                    // whole refund decode.
                    if (int.TryParse(UTF8Encoding.UTF8.GetString(body, offset, 4), out var lenAdditionalInfo) &&
                        lenAdditionalInfo > 0)
                    {
                        offset += 4;
                        response.AdditionalInfo = UTF8Encoding.UTF8.GetString(body, offset, lenAdditionalInfo);
                    }
                }
                catch
                {
                }

                LogInfo($"CheckAlternativePaymentResponse - {response}");
            }
            catch (Exception ex)
            {
                LogInfo(ex.Message);

                // Completed has already been set, but the caller receives only the error.
                return Error.Failure("General.Failure", "Message not decoded");
            }
        }
        return response;
    }

    /// <summary>
    /// Ticket payments send only the amount and additional data; there is no terminal id, channel
    /// or fidelity code. The exchange order is the same as for alternative payments.
    /// </summary>
    private async Task<ErrorOr<IPaymentResponse>> TicketPaymentHandler(ArgenteaPaymentRequest request)
    {
        bool requestResult = await SendTicketPaymentAsync(request.Value, request.AdditionalData);
        if (requestResult)
        {
            // Aspetto l'Ack che il POS ha ricevuto la mia richiesta - NB: Il POS dovrebbe inviarmi Ack+Handshake+Risposta
            var ackPaymentResponse = await ReceiveMessageAsync(ReadAck, _ => false, 3);

            // Ack errors are passed on when present, otherwise a generic failure. No handshake
            // follows.
            if (ackPaymentResponse.IsError || !ackPaymentResponse.Value)
                return ackPaymentResponse.IsError ? ackPaymentResponse.Errors : Error.Failure("General.Failure", "Error while alternative payment request");

            // Invio Handshake e aspetto risposta
            if (await SendHandshake())
            {
                // Ricevo Response
                var ticketPaymentResponse = await ReceiveMessageAsync(ReadTicketPaymentResponse, r => !r.Completed, null);

                // This read passes a predicate that is true for replies whose framing was
                // incomplete (Completed false). The other handlers pass one that is always false.
                if (!ticketPaymentResponse.IsError)
                {
                    // Rispondo con Ack alla risposta ricevuta
                    await SendAck();

                    // The decoded reply is returned after acking, whatever its outcome code.
                    return ticketPaymentResponse;
                }
            }
        }

        return Error.Failure("General.Failure", "Error while ticket payment request");
    }

    /// <summary>
    /// Example: amount 500 and no additional data give "999999990BP000005000000". Data "AB" gives
    /// "999999990BP000005000002AB".
    /// </summary>
    private async Task<bool> SendTicketPaymentAsync(int value, string additionalData)
    {
        try
        {
            // Build payment message
            var message = $"999999990BP{value.ToString().PadLeft(8, '0')}";

            // An empty field is still sent as a "0000" length.
            if (!string.IsNullOrEmpty(additionalData))
            {
                var additionalDataLength = additionalData.Length;
                message += $"{additionalDataLength.ToString().PadLeft(4, '0')}{additionalData}";
            }
            else
            {
                message += "".PadLeft(4, '0');
            }

            byte[] payment = PackMessage(message);

            // Write message
            return await WriteAsync(payment).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            // Logs, NACKs and returns false, so the handler skips the ack wait and reports
            // failure.
            LogInfo(ex.Message);

            // Send NACK
            await SendNackAsync();
            return false;
        }
    }

    /// <summary>
    /// Same header fields as the other decoders (terminal id, command code, outcome, description).
    /// After them, though, only voucher detail, provider and receipt are read: no amount and no
    /// additional data.
    /// </summary>
    private ErrorOr<IPaymentResponse> ReadTicketPaymentResponse(byte[] data)
    {
        var paymentResponse = new ArgenteaPaymentResponse();
        // Frames under 7 bytes give Success false rather than an error.
        if (data.Length < 7)
        {
            paymentResponse.Success = false;
            return paymentResponse;
        }

        var hasStx = data.Contains(ProtocolConst.CHR_STX);
        var hasEtx = data.Contains(ProtocolConst.CHR_ETX);

        // Replies lacking either framing byte come back with Completed false. The handler's read
        // predicate checks that flag.
        if (hasStx && hasEtx)
        {
            paymentResponse.Completed = true;

            try
            {
                var body = ReadBody(data);

                paymentResponse.TerminalId = UTF8Encoding.UTF8.GetString(body, 0, (int)PosMessageSizes.TerminalId);
                paymentResponse.CommandCode = UTF8Encoding.UTF8.GetString(body, 9, (int)PosMessageSizes.CommandCode);
                // OK - Success
                // 00 - Canceled
                // 01..99 - ErrorCode
                paymentResponse.Success = UTF8Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse) == "OK" ||
                                          UTF8Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse) == "00";
                if (!paymentResponse.Success)
                    paymentResponse.Error = UTF8Encoding.UTF8.GetString(body, 10, (int)PosMessageSizes.CommandStatusResponse);

                paymentResponse.OutcomeDescription = UTF8Encoding.UTF8.GetString(body, 12, (int)PosMessageSizes.DescriptionResponse).Trim();

                //Dettaglio
                var offset = 48;
                // When the voucher length is missing or zero, the provider fields and the receipt
                // are not decoded at all.
                if (int.TryParse(UTF8Encoding.UTF8.GetString(body, offset, 4), out var lenDetailVoucher) &&
                    lenDetailVoucher > 0)
                {
                    offset += 4;
                    paymentResponse.DetailVoucher = UTF8Encoding.UTF8.GetString(body, offset, lenDetailVoucher);
                    offset += lenDetailVoucher;

                    paymentResponse.ProviderCode = UTF8Encoding.UTF8.GetString(body, offset, 3);
                    offset += 3;
                    paymentResponse.ProviderName = UTF8Encoding.UTF8.GetString(body, offset, 15).Trim();
                    offset += 15;

                    //Reciept
                    if (int.TryParse(UTF8Encoding.UTF8.GetString(body, offset, 4), out var lenReciept) && lenReciept > 0)
                    {
                        offset += 4;
                        // Caps the receipt at the bytes left in the body.
                        var currentLength = lenReciept > (body.Length - offset) ? (body.Length - offset) : lenReciept;
                        paymentResponse.Receipt = UTF8Encoding.UTF8.GetString(body, offset, currentLength)
                            .Replace(char.ConvertFromUtf32(127), "\n").Replace(char.ConvertFromUtf32(127), "\n");

                        //Get AuthCode
                        if (AuthCodeRegex.IsMatch(paymentResponse.Receipt))
                        {
                            // HostAuthCode stays unset when the receipt has no AuthCodeRegex
                            // match.
                            paymentResponse.HostAuthCode = AuthCodeRegex.Match(paymentResponse.Receipt)
                                .Groups["authcode"]
                                .Value;
                        }

                        // The response date is set only when a receipt was present.
                        SetResponseDateFromReceipt(paymentResponse);
                    }
                }

                LogInfo($"CheckTicketPaymentResponse - {paymentResponse}");
            }
            catch (Exception ex)
            {
                LogInfo(ex.Message);

                // Any out-of-range read above ends here as "Message not decoded".
                return Error.Failure("General.Failure", "Message not decoded");
            }
        }

        return paymentResponse;
    }

    /// <summary>
    /// Sends the refund amount with the terminal id and additional data, then runs the usual ack,
    /// handshake and reply exchange.
    /// </summary>
    private async Task<ErrorOr<IRefundResponse>> RefundTicketPaymentHandler(IRefundRequest request)
    {
        IRefundResponse response = new ArgenteaRefundResponse();

        var requestResult =
            await SendRefundTicketPaymentAsync(request.TerminalId, request.Value, request.AdditionalData ?? "");

        // A failed write returns the empty default response as a value, not an error.
        if (requestResult)
        {
            // Aspetto l'Ack di conferma ricezione
            var ackPaymentResponse = await ReceiveMessageAsync(ReadAck, _ => false, 3);
            // A missing or negative ack is the only path here that yields an error.
            if (ackPaymentResponse.IsError || !ackPaymentResponse.Value)
                return ackPaymentResponse.IsError ? ackPaymentResponse.Errors : Error.Failure("General.Failure", "Error while alternative payment request");

            // Provisional success, kept if the handshake or decoding fails afterwards.
            response = new ArgenteaRefundResponse()
            {
                Success = true
            };

            // Invio Handshake e aspetto risposta
            if (await SendHandshake())
            {
                // Ricevo Response
                var bpeRefundResponse = await ReceiveMessageAsync(ReadRefundTicketPaymentResponse, _ => false, null);
                // Here the ack is sent only for a decoded reply. The alternative refund acks even
                // after a read error.
                if (!bpeRefundResponse.IsError)
                {
                    // Rispondo con Ack alla risposta ricevuta
                    await SendAck();

                    return bpeRefundResponse;
                }
            }
        }

        // Reached after a failed write, handshake or decode. The response then holds either the
        // empty default or the provisional success.
        return response.ToErrorOr();
    }
}
