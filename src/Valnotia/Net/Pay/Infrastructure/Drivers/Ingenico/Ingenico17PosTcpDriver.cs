/*
 * Turns the point-of-sale payment, refund and cancellation requests into text commands for the
 * terminal. Each command is framed between STX and ETX with a trailing XOR check byte and
 * exchanged over the base TCP connection. Every operation opens the connection, writes its frame,
 * reads until its reply handler marks a reply complete or an error appears, then closes the
 * connection on both the success and the error path. The three reply handlers share one shape:
 * short or unframed reads give an incomplete placeholder, and framed reads are trimmed by ReadBody
 * and parsed. Pre-authorization and the reports never write a command.
 */
using ErrorOr;
using Valnotia.Net.Framework.Infrastructure.Driver;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base.Extensions;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Responses;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico;
/// <summary>
/// Open, Close, WriteAsync, ReadAsync, BufferSize, Config and LogInfo come from the base driver.
/// Each public operation opens and closes its own connection, so no connection stays open between
/// calls.
/// </summary>
public class Ingenico17PosTcpDriver(PosTcpDriverConfig config) : PosTcpDriver(config)
{
    /// <summary>
    /// Processes cancellation operation.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public override async Task<ErrorOr<ICancelResponse>> Cancel(ICancelRequest request)
    {
        var cancelRequest = new Ingenico17CancelRequest
        {
            TerminalId = request.TerminalId,
            CashierId = request.CashierId,
            Stan = request.Stan,
            CancelType = request.CancelType,
            Value = request.Value,
            HasAdditionalData = false
        };

        // If Open fails, ElseAsync still calls Close, and a write error skips the read loop. On
        // success Close runs before the reply is passed on, so the connection is closed in every
        // branch.
        var result = await Open()
            .ThenAsync(async openResult =>
            {
                // Prepare command bytes to send      
                var data = PackMessage(cancelRequest.ToProtocol());

                // Send command bytes
                return await WriteAsync(data)
                    .ThenAsync(result => ReceiveMessageAsync(this.ReadCancelResponse, response => !response.Completed));
            })
            .ThenAsync(async response => { await Close(); return response; })
            .ElseAsync(async errors => { await Close(); return errors; });

        // Turns the concrete cancel reply into the interface result the override must return, and
        // keeps the error list when any step failed.
        return result.IsError ? result.Errors : result.Value.ToErrorOr<ICancelResponse>();
    }

    /// <summary>
    /// ReceiveMessageAsync calls this once per read, and the returned Completed flag decides
    /// whether another read follows.
    /// </summary>
    private ErrorOr<Ingenico17CancelResponse> ReadCancelResponse(byte[] data)
    {
        var response = new Ingenico17CancelResponse { Completed = false, Success = false };
        LogInfo($"CheckCancelResponseIngenico - {System.Text.Encoding.UTF8.GetString(data)}");

        bool hasEtx = false;
        // Under 7 bytes, Completed stays false, so the loop reads again.
        if (data.Length < 7)
        {
            //recibido un ACK invalido, se descarta
            return response;
        }
        hasEtx = data.Contains(ProtocolConst.CHR_ETX);

        // Both markers must appear somewhere in the buffer. Their order is not checked here;
        // ReadBody copes with it.
        if (data.Contains(ProtocolConst.CHR_STX) & hasEtx)
        {
            // This is set before parsing, so a Parse exception still returns a completed but
            // unsuccessful reply and the loop stops instead of waiting.
            response.Completed = true;
            try
            {
                var body = ReadBody(data);
                // On success the parsed object replaces the placeholder, so its own Completed
                // value is what the loop tests.
                return Ingenico17CancelResponse.Parse(System.Text.Encoding.UTF8.GetString(body));
            }
            catch (Exception ex)
            {
                LogInfo(ex.Message);
            }
        }

        return response;
    }

    private ErrorOr<Ingenico17PaymentResponse> ReadPaymentResponse(byte[] data)
    {
        //completed es para recuperar que termine y success es si fue pago exitoso o no
        var response = new Ingenico17PaymentResponse { Completed = false, Success = false };
        LogInfo($"ReadPaymentResponseIngenico - {System.Text.Encoding.UTF8.GetString(data)}");

        bool hasEtx = false;
        if (data.Length < 7)
        {
            //recibido un ACK invalido, se descarta
            return response;
        }
        hasEtx = data.Contains(ProtocolConst.CHR_ETX);

        // Same rules as the cancel handler: a short or unframed read keeps the loop reading, and a
        // parse exception ends it with Success false.
        if (data.Contains(ProtocolConst.CHR_STX) & hasEtx)
        {
            response.Completed = true;
            try
            {
                var body = ReadBody(data);
                return Ingenico17PaymentResponse.Parse(System.Text.Encoding.UTF8.GetString(body));
            }
            catch (Exception ex)
            {
                LogInfo(ex.Message);
            }
        }

        return response;
    }

    /// <summary>
    /// Processes payment operation.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public override async Task<ErrorOr<IPaymentResponse>> Payment(IPaymentRequest request, bool extended)
    {
        // Creates payment command
        var paymentRequest = new Ingenico17PaymentRequest
        {
            TerminalId = request.TerminalId,
            Value = request.Value,
            AdditionalData = request.AdditionalData ?? string.Empty,
            CashierId = request.CashierId,
            ContractCode = request.ContractCode,
            Extended = extended,
            PaymentType = request.PaymentType,
            ChannelType = request.ChannelType,
            FidelityCode = request.FidelityCode
        };

        var result = await Open()
            .ThenAsync(async openResult =>
            {
                // Prepare command bytes to send          
                var data = PackMessage(paymentRequest.ToProtocol());

                // Send command bytes
                var paymentResult = await WriteAsync(data)
                    .ThenAsync(result => ReceiveMessageAsync(this.ReadPaymentResponse, response => !response.Completed));

                // The reply may omit the amount and the terminal. They are taken from the request
                // before the receipt is built, so the receipt text includes them.
                if (!paymentResult.IsError)
                {
                    var response = paymentResult.Value;
                    if (response.Value == null)
                    {
                        response.Value = paymentRequest.Value;
                    }
                    if (response.TerminalId == null)
                    {
                        response.TerminalId = paymentRequest.TerminalId;
                    }
                    response.Receipt = response.GenerateReceiptString();
                }

                return paymentResult;
            })
            .ThenAsync(async response => { await Close(); return response; })
            .ElseAsync(async errors => { await Close(); return errors; });

        return result.IsError ? result.Errors : result.Value.ToErrorOr<IPaymentResponse>();
    }


    /// <summary>
    /// Request a pre-authorized payment from the card holder.
    /// </summary>
    /// <param name="request">The pre authorized payment request data</param>
    /// <returns></returns>
    public override async Task<ErrorOr<IPreAuthPaymentResponse>> PreAuthPayment(IPreAuthPaymentRequest request, bool extended)
    {
        var preAuthrequest = new Ingenico17PreAuthRequest
        {
            TerminalId = request.TerminalId,
            Value = request.Value,
            AdditionalData = request.AdditionalData ?? string.Empty,
            AdditionalDataGT = request.AdditionalDataGT ?? string.Empty,
            IdPreAuth = request.IdPreAuth,
            PreAuthPaymentType = request.PreAuthPaymentType
        };

        // This fixed failure is returned in every case; the results of Open and Close are ignored.
        var response = (ErrorOr<IPreAuthPaymentResponse>)Error.Failure("General.Failure", "pre authorization payment failed");

        //Configura el puerto de pre autorizacion (const.DeviceConnectionConstants.TcpPreAuthPort) y abre la conexion
        var port = Config.Port;
        Config.Port = (Config as PosTcpDriverConfig)!.PreAuthPort;
        // Config.Port holds PreAuthPort until the connection is closed, then gets its former value
        // back. The cast above throws NullReferenceException if Config is not a PosTcpDriverConfig.
        await Open();
        await Close();
        Config.Port = port;

        return response;
    }

    /// <summary>
    /// Reads a refund response
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private ErrorOr<Ingenico17RefundResponse> ReadRefundResponse(byte[] data)
    {
        // Same rules as the cancel handler, except that the logged text is decoded as ASCII while
        // the body is still parsed as UTF-8.
        var response = new Ingenico17RefundResponse { Completed = false, Success = false };
        LogInfo($"CheckReadRefundResponseIngenico - {System.Text.Encoding.ASCII.GetString(data)}");

        bool hasEtx = false;
        if (data.Length < 7)
        {
            //recibido un ACK invalido, se descarta
            return response;
        }
        hasEtx = data.Contains(ProtocolConst.CHR_ETX);

        if (data.Contains(ProtocolConst.CHR_STX) & hasEtx)
        {
            response.Completed = true;
            try
            {
                var body = ReadBody(data);
                return Ingenico17RefundResponse.Parse(System.Text.Encoding.UTF8.GetString(body));
            }
            catch (Exception ex)
            {
                LogInfo(ex.Message);
            }
        }

        return response;
    }

    /// <summary>
    /// Processes refund operation.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public override async Task<ErrorOr<IRefundResponse>> Refund(IRefundRequest request)
    {
        var refundRequest = new Ingenico17RefundRequest
        {
            TerminalId = request.TerminalId,
            CashierId = request.CashierId,
            Value = request.Value,
            PaymentType = request.PaymentType,
            AdditionalData = request.AdditionalData,
            HasAdditionalData = false
        };

        // Same open, write, read and close chain as Cancel. HasAdditionalData is fixed to false
        // even though AdditionalData is copied.
        var result = await Open()
            .ThenAsync(async openResult =>
            {
                // Prepare command bytes to send          
                var data = PackMessage(refundRequest.ToProtocol());

                // Send command bytes
                return await WriteAsync(data)
                    .ThenAsync(result => ReceiveMessageAsync(this.ReadRefundResponse, response => !response.Completed));
            })
            .ThenAsync(async response => { await Close(); return response; })
            .ElseAsync(async errors => { await Close(); return errors; });

        return result.IsError ? result.Errors : result.Value.ToErrorOr<IRefundResponse>();
    }

    /// <summary>
    /// Packs a message for the Ingenico protocol
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    private byte[] PackMessage(string message)
    {
        // Encode all for ASCII
        var response = new List<byte> { ProtocolConst.CHR_STX };
        // Encoding.ASCII replaces non-ASCII characters with '?' before framing.
        response.AddRange(System.Text.Encoding.ASCII.GetBytes(message));
        response.Add(ProtocolConst.CHR_ETX);
        // The check byte covers STX, the body and ETX, and goes after ETX. Because STX is first,
        // CalcBcc counts every byte.
        response.Add(CalcBcc(response.ToArray()));

        return response.ToArray();
    }

    /// <summary>
    /// Calculate BCC for a message
    /// </summary>
    /// <param name="byteSend"></param>
    /// <returns></returns>
    private byte CalcBcc(byte[] byteSend)
    {
        // XORs every byte from the first STX onward, STX and ETX included, then XORs with 127. For
        // bytes 0x02, 0x41, 0x03 starting at STX this gives 0x43, then 0x40, then 0x3F. Bytes
        // before STX are ignored, and the XOR never exceeds 255, so Convert.ToByte cannot
        // overflow.
        int bcc = 0;
        byte stx = ProtocolConst.CHR_STX;
        bool stxFound = false;
        for (int i = 0; i < byteSend.Length; i++)
        {
            if (byteSend[i] == stx)
            {
                stxFound = true;
            }

            if (stxFound)
            {
                bcc ^= byteSend[i];
            }
        }

        bcc ^= 127;
        return Convert.ToByte(bcc);
    }

    /// <summary>
    /// Repeats read-then-handle until the handler returns an error or a value for which
    /// loopCondition is false. Every caller passes !Completed.
    /// </summary>
    private async Task<ErrorOr<TResult>> ReceiveMessageAsync<TResult>(Func<byte[], ErrorOr<TResult>> handler, Func<TResult, bool> loopCondition, int? bufferSize = null)
    {
        ErrorOr<TResult> result;
        do
        {
            // A fresh buffer on each pass means nothing carries over, so a reply split across
            // reads is handled piece by piece, not joined.
            var buffer = new byte[bufferSize ?? base.BufferSize];
            var readResult = await base.ReadAsync(buffer);
            // The handler receives the whole buffer rather than the read result, so its length
            // check sees the buffer size. A read error, or a read of no bytes (the terminal has
            // closed the connection), skips the handler and ends the loop with an error.
            result = readResult.Then(bytesRead => bytesRead == 0 ? Error.Failure("General.Failure", "Connection closed by the terminal") : handler.Invoke(buffer));
        }
        while (!result.IsError && loopCondition.Invoke(result.Value));

        return result;
    }

    /// <summary>
    /// Takes the last STX before the first ETX that follows it, then returns the bytes strictly
    /// between them. For example, STX at 0 and ETX at 10 give Skip(1).Take(9), so the bytes at 1 to
    /// 9 are returned. With no ETX after an STX, the count is negative and the result is empty.
    /// </summary>
    private static byte[] ReadBody(byte[] data)
    {
        // Find STX and ETX
        int inicio = -1, fin = -1;
        for (int i = 0; i < data.Length; i++)
        {
            var b = data[i];
            if (b == ProtocolConst.CHR_STX) inicio = i;
            if (b == ProtocolConst.CHR_ETX && inicio != -1) fin = i;
            if (inicio != -1 && fin != -1) break;
        }

        // Extract the interior
        return data.Skip(inicio + 1).Take(fin - inicio - 1).ToArray();
    }

    /// <summary>
    /// Processes ZReport operation. Not implemented for this driver.
    /// </summary>
    /// <param name="terminalId"></param>
    /// <returns></returns>
    public override async Task<ErrorOr<IEnumerable<IClosureResponse>>> ZReport(string? terminalId = null)
    {
        // Returns a failure at once, without opening a connection.
        LogInfo("ZReport not implemented for Ingenico 17 Pos TCP Driver");
        return Error.Failure("General.Failure", "Z Report not implemented for Ingenico 17 Pos TCP Driver");
    }

    /// <summary>
    /// Processes TotalsReport operation. Not implemented for this driver.
    /// </summary>
    /// <param name="terminalId"></param>
    /// <returns></returns>
    public override async Task<ErrorOr<IEnumerable<ITotalsResponse>>> TotalsReport(string? terminalId = null)
    {
        // Fails immediately, with no terminal I/O.
        LogInfo("TotalsReport not implemented for Ingenico 17 Pos TCP Driver");
        return Error.Failure("General.Failure", "Totals Report not implemented for Ingenico 17 Pos TCP Driver");
    }

    /// <summary>
    /// Processes ReprintReceipt operation. Not implemented for this driver.
    /// </summary>
    /// <param name="terminalId"></param>
    /// <returns></returns>
    public override async Task<ErrorOr<IReceiptResponse>> ReprintReceipt(string? terminalId = null)
    {
        // Fails immediately, with no terminal I/O.
        LogInfo("ReprintReceipt not implemented for Ingenico 17 Pos TCP Driver");
        return Error.Failure("General.Failure", "Reprint Receipt not implemented for Ingenico 17 Pos TCP Driver");
    }
}
