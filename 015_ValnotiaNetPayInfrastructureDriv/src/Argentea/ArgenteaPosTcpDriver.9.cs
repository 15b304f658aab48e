/*
 * Refunds payments, reprints the last receipt and sends configuration and alternative-payment
 * authorization requests to an Argentea terminal over a TCP session. Refund points the shared
 * config at a port chosen by payment type, opens the connection, dispatches to a per-type refund
 * handler and closes it. GetReceiptAsync opens the connection, sends a reprint request, waits for
 * an acknowledgement, reads the XML reply, acknowledges it and closes. The remaining methods build
 * byte or text messages, write them, and turn write errors or exceptions into false.
 */
using System.Net.Sockets;
using System.Reactive.Subjects;
using ErrorOr;
using Valnotia.Net.Framework.Domain.Entities.Driver;
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Framework.Infrastructure.Driver;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Drivers.Base.enums;
using Valnotia.Net.Pay.Domain;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.DataInterchange;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Extensions;
using System.Xml.Serialization;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;
#pragma warning disable CS8618
public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    public async Task<ErrorOr<IRefundResponse>> Refund(IRefundRequest request)
    {
        var posAmountRequest = new ArgenteaRefundRequest()
        {
            AdditionalData = request.AdditionalData,
            TerminalId = request.TerminalId,
            Value = request.Value,
            PaymentType = request.PaymentType,
            CashierId = request.CashierId,
        };

        // Default failure kept for payment types that have no refund handler below, such as Conad.
        ErrorOr<IRefundResponse> response = Error.Failure("General.Failure", "Payment failed");

        //Assegna la porta corretta a seconda della tipologia
        Config.Port = request.PaymentType switch
        {
            PosPaymentType.Payment => (Config as PosTcpDriverConfig).PaymentPort,
            PosPaymentType.Credit => (Config as PosTcpDriverConfig).PaymentPort,
            PosPaymentType.Debit => (Config as PosTcpDriverConfig).PaymentPort,
            PosPaymentType.Alternative => (Config as PosTcpDriverConfig).AltPort,
            PosPaymentType.Ticket => (Config as PosTcpDriverConfig).BpePort,
            PosPaymentType.Conad => (Config as PosTcpDriverConfig).ConadPort,
            _ => (Config as PosTcpDriverConfig).PaymentPort
        };

        // Config.Port was written on the driver's shared config, so the chosen port stays set for
        // later calls on this driver.
        var isOpen = await Open();

        // A failed open returns its errors without sending anything.
        if (isOpen.IsError)
            return isOpen.Errors;

        // Conad gets its own port above but falls to the default here, so it opens and closes the
        // connection and still returns the failure.
        response = request.PaymentType switch
        {
            PosPaymentType.Payment => await RefundPaymentHandler(posAmountRequest),
            PosPaymentType.Credit => await RefundPaymentHandler(posAmountRequest),
            PosPaymentType.Debit => await RefundPaymentHandler(posAmountRequest),
            PosPaymentType.Alternative => await RefundAlternativePaymentHandler(posAmountRequest),
            PosPaymentType.Ticket => await RefundTicketPaymentHandler(posAmountRequest),
            _ => response,
        };

        await Close();

        return response;
    }

    public async Task<ErrorOr<IReceiptResponse>> GetReceiptAsync(string terminalId)
    {
        var isOpen = await Open();

        if (isOpen.IsError)
            return isOpen.Errors;

        var reprintResponse = new ArgenteaReprintReceiptResponse();

        if (await SendReprintReceiptAsync(terminalId))
        {
            // An acknowledgement read as false with no errors is reported as a generic failure.
            var ackResponse = await ReceiveMessageAsync(ReadAck, result => result, 3);

            if (ackResponse.IsError || ackResponse.Value == false)
            {
                return ackResponse.Errors.Any() ? ackResponse.Errors : Error.Failure("General.Failure", "Error while cancel request");
            }

            var response = await ReceiveMessageAsync(
                r => ReadMessage<ArgenteaReprintReceiptResponse>(r, xml => (ArgenteaReprintReceiptResponse)xml),
                response => response
            ).ThenDo(response =>
            {
                // The expected code is the Ok enum value as a four-digit zero-padded string; a
                // value of 0 would become "0000".
                if (response.ResponseCode != ((int)ArgenteaRefundResponseCode.Ok).ToString().ToLowerInvariant().PadLeft(4, '0'))
                {
                    reprintResponse.ErrorMessage = response.ResponseMessage;
                }

                reprintResponse.ErrorMessage = response.ResponseMessage;
                reprintResponse.Receipt = response.Ticket;
            });

            // The terminal is acknowledged after the reply is read, whatever its response code.
            await SendAck();
        }

        await Close();

        // If the reprint request could not be sent, an empty response is returned instead of an
        // error.
        return reprintResponse;
    }

    private new async Task<bool> SendConfigurationAsync()
    {
        var response = false;

        try
        {
            // Writes the three bytes ACK, ETX and 'z'; a write error maps to false, and an
            // exception is logged and also yields false.
            var result = await WriteAsync([(byte)ControlCode.ACK, (byte)ControlCode.ETX, (byte)'z'], 0, 3).MatchFirst(_ => true, _ => false);

            response = result;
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
            var message = $"999999990DP{value.ToString().PadLeft(8, '0')}{channelCode.ToString().PadLeft(3, '0')}";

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

            var result = await WriteAsync(request, 0, request.Length).MatchFirst(_ => true, _ => false);

            return result;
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
