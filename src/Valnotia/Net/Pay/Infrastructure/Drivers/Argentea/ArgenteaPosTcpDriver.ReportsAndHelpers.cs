/*
 * Builds framed requests for refund, closure, totals and receipt reprint, writes them to the
 * terminal and turns the replies into response objects. Every outgoing request goes through
 * PackMessage, which wraps the text in STX and ETX bytes and appends an XOR check byte. Replies
 * come back through ReceiveMessageAsync, which appends each raw read to one growing buffer and
 * hands the whole buffer to a parser every time. The parsers read fixed offsets from the body
 * returned by ReadBody. Closure and totals repeat the request while the terminal reports more
 * data, and ConfirmPaymentAsync acknowledges a payment and, when it carries additional info,
 * reconnects and reads extra receipt lines.
 */
using System.Buffers.Binary;
using System.Text;
using System.Text.RegularExpressions;
using Valnotia.Net.Framework.Infrastructure.Driver;
using ErrorOr;
using Microsoft.Extensions.Logging;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

/// <summary>
/// Driver TCP Argentea
/// </summary>
public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    #region [Refund (Annull) Operation]

    /// <summary>
    /// Envia a estrutura de Storno
    /// </summary>
    /// <param name="terminalId"></param>
    /// <param name="value"></param>
    /// <param name="additionalData"></param>
    /// <returns></returns>
    private async Task<bool> SendRefundTicketPaymentAsync(string? terminalId,int value,string? additionalData)
    {
        try
        {
            // The request is the terminal id, the fixed command text and the amount padded to
            // eight digits; a null or empty id becomes 99999999. Example: id 12345678 and value
            // 1500 give 123456780BS00001500. PadLeft only pads and never truncates, so an amount
            // with more than eight digits is written at full length.
            string message = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0BS{value.ToString().PadLeft(8, '0')}";

            // Optional data is sent as a four-digit length followed by the text, so ABC adds
            // 0003ABC. Without data a 0000 length is appended, so the length field is always
            // present. The length counts chars, not encoded bytes.
            if (!string.IsNullOrEmpty(additionalData))
            {
                int additionalLength = additionalData.Length;
                message += $"{additionalLength.ToString().PadLeft(4, '0')}{additionalData}";
            }
            else
            {
                message += "".PadLeft(4, '0');
            }

            var packedMessage = PackMessage(message);
            
            // A write error maps to false. Only exceptions reach the catch, which also sends a
            // NACK to the terminal.
            return await WriteAsync(packedMessage, 0, packedMessage.Length).MatchFirst(_ => true,
                _ =>
                {
                    return false;
                });
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            await SendNackAsync();
            return false;
        }
    }

    /// <summary>
    /// Leitura da resposta da estrutura de Storno
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private ErrorOr<IRefundResponse> ReadRefundTicketPaymentResponse(byte[] data)
    {
        ArgenteaRefundResponse refundResponse = new ArgenteaRefundResponse();

        // Fewer than seven bytes are returned as unsuccessful without parsing. A reply lacking STX
        // or ETX falls through to the end without Completed being set here.
        if (data.Length < 7)
        {
            refundResponse.Success = false;
            return refundResponse;
        }

        bool hasStx = data.Contains(PosMessageStructureBytes.STX);
        bool hasEtx = data.Contains(PosMessageStructureBytes.ETX);

        if (hasStx && hasEtx)
        {
            refundResponse.Completed = true;

            try
            {
                byte[] buffer = ReadBody(data);
                var result = Encoding.UTF8.GetString(buffer);
                LogInfo(result);

                // Body layout: the terminal id is at 0–7 and a one-char code at 9. The two-char
                // result is at 10, where OK or 00 mean success and any other pair is kept as
                // Error. A 36-char description follows at 12–47.
                refundResponse.TerminalId = Encoding.UTF8.GetString(buffer, 0, (int)PosMessageSizes.TerminalId);
                refundResponse.CommandCode = Encoding.UTF8.GetString(buffer, 9, (int)PosMessageSizes.CommandCode);
                refundResponse.Success = Encoding.UTF8.GetString(buffer, 10, (int)PosMessageSizes.CommandStatusResponse) == "OK" ||
                                         Encoding.UTF8.GetString(buffer, 10, (int)PosMessageSizes.CommandStatusResponse) == "00";

                if (!refundResponse.Success)
                {
                    refundResponse.Error = Encoding.UTF8.GetString(buffer, 10, (int)PosMessageSizes.CommandStatusResponse);
                }

                refundResponse.OutcomeDescription = Encoding.UTF8.GetString(buffer, 12, (int)PosMessageSizes.DescriptionResponse).Trim();

                // The variable part starts at 48 with a four-digit voucher length. Example: 0010
                // puts the voucher at 52–61, the provider code at 62–64, the provider name at
                // 65–79 and the merchant length at 80. A non-numeric or zero length leaves
                // detailVoucherLength at 0, so the provider code starts at 52.
                int index = 48;
                if (int.TryParse(Encoding.UTF8.GetString(buffer, index, 4), out int detailVoucherLength) &&
                    detailVoucherLength > 0)
                {
                    index += 4;
                    refundResponse.DetailVoucher = Encoding.UTF8.GetString(buffer, index, detailVoucherLength).Trim();
                }
                else
                {
                    index += 4; // pular campo se não houver voucher
                }

                index += detailVoucherLength;
                refundResponse.ProviderCode = Encoding.UTF8.GetString(buffer, index, 3).Trim();
                index += 3;
                refundResponse.ProviderName = Encoding.UTF8.GetString(buffer, index, 15).Trim();
                index += 15;

                if (int.TryParse(Encoding.UTF8.GetString(buffer, index, 4), out int merchantDataLength) &&
                    merchantDataLength > 0)
                {
                    index += 4;

                    // The receipt length is clamped to the bytes left in the body, so a declared
                    // length longer than the data does not throw here. 0x7F separators become
                    // newlines.
                    int receiptLength = Math.Min(merchantDataLength, buffer.Length - index);
                    refundResponse.Receipt = Encoding.UTF8.GetString(buffer, index, receiptLength)
                        .Replace(char.ConvertFromUtf32(0x7F), "\n")
                        .Replace(char.ConvertFromUtf32(0x7F), "\n");

                    // The first regex match in the receipt supplies HostAuthCode; a receipt
                    // without a match leaves it unset.
                    if (AuthCodeRegex.IsMatch(refundResponse.Receipt))
                    {
                        refundResponse.HostAuthCode = AuthCodeRegex.Match(refundResponse.Receipt).Groups["authcode"].Value;
                    }
                }
            }
            catch (Exception e)
            {
                // Any offset beyond the body's end makes GetString throw and ends up here. It is
                // reported as a decode failure, and the fields already filled are not returned.
                LogInfo(e.Message);
                return Error.Failure(description: "Message not decoded");
            }
        }

        return refundResponse;
    }

    #endregion

    #region [Application Closure Operation]

    /// <summary>
    /// Executa comando de fechamento do sistema que preenche a ClosureResponse
    /// </summary>
    /// <param name="terminalId"></param>
    /// <returns></returns>
    public override async Task<ErrorOr<IEnumerable<IClosureResponse>>> ZReport(string? terminalId = null)
    {
        bool hasNext;
        IEnumerable<IClosureResponse>? responses = [];
        var open = await Open();
        if (open.IsError) return open.Errors;
        // Each round sends the closure request and reads one reply. Rounds repeat while the reply
        // has a terminal id, Success and HasNext, so every round adds one entry to the list.
        do
        {
            var requestSent = await SendClosureAsync(terminalId);
            // The generic receive keeps reading until a framed reply has given the terminal id,
            // and stops on an error.
            var closure = await ReceiveMessageAsync(CheckClosure, r => r.TerminalId == null);

            // On an error an ACK is still sent before returning, and any responses collected in
            // earlier rounds are dropped.
            if (closure.IsError)
            {
                await SendAck();
                await Close();
                return closure.Errors;
            }

            responses = responses.Append(closure.Value);

            hasNext = !string.IsNullOrEmpty(closure.Value.TerminalId) && closure.Value is { Success: true, HasNext: true };

        } while (hasNext);

        await Close();
        return responses.ToList();
    }

    private ErrorOr<ArgenteaClosureResponse> CheckClosure(byte[] buffer) => ReadClosure(buffer, new ArgenteaClosureResponse());

    private ErrorOr<ArgenteaClosureResponse> ReadClosure(byte[] buffer, ArgenteaClosureResponse closureResponse)
    {
        bool hasEtx = buffer.Contains(PosMessageStructureBytes.ETX);
        bool hasStx = buffer.Contains(PosMessageStructureBytes.STX);

        // A buffer missing STX or ETX returns the response exactly as the caller passed it in.
        if (hasStx && hasEtx)
        {
            var retorno = ReadBody(buffer);

            var resultado = Encoding.UTF8.GetString(retorno);
            LogInfo(resultado);

            // The header matches the refund reply: terminal id at 0–7, code at 9 and result at
            // 10–11. On failure the result pair goes to Error and HasNext is cleared, so ZReport
            // stops looping.
            var terminalId = Encoding.UTF8.GetString(retorno, 0, (int)PosMessageSizes.TerminalId);
            var commandCode = Encoding.UTF8.GetString(retorno, 9, (int)PosMessageSizes.CommandCode);
            var success = Encoding.UTF8.GetString(retorno, 10, (int)PosMessageSizes.CommandStatusResponse) == "OK" ||
                                  Encoding.UTF8.GetString(retorno, 10, (int)PosMessageSizes.CommandStatusResponse) == "00";

            closureResponse.TerminalId = terminalId;
            closureResponse.Success = success;

            if (!success)
            {
                closureResponse.Error = Encoding.UTF8.GetString(retorno, 10, (int)PosMessageSizes.CommandStatusResponse);
                closureResponse.Success = false;
                closureResponse.HasNext = false;
                return closureResponse;
            }

            // The total is the 16-char field at 12–27, read with int.Parse; a body of 12 bytes or
            // fewer gives 0. Offset 28 holds the more-data flag, which is true only for the
            // character 1.
            var total = retorno.Length <= 12
                ? 0
                : int.Parse(Encoding.UTF8.GetString(retorno, 12, 16));

            var hasNext = retorno.Length > 28 && Encoding.UTF8.GetString(retorno, 28, 1) == "1";

            closureResponse.Total = total;
            closureResponse.HasNext = hasNext;

            // The merchant receipt follows, with a four-digit length at 29–32 and text from 33,
            // clamped to the body. Example: a 60-byte body declaring 0100 yields 27 chars. Both }
            // and 0x7F become line breaks.
            if (retorno.Length > 33)
            {
                string? merchantDataLengthString = Encoding.UTF8.GetString(retorno, 29, 4);

                int merchantDataLength = 0;
                if (int.TryParse(merchantDataLengthString, out int merchantDataLengthValue))
                {
                    merchantDataLength = merchantDataLengthValue;
                }
                if (merchantDataLength > 0)
                {
                    var merchantData =
                        Encoding
                            .UTF8
                            .GetString(
                                retorno,
                                33,
                                merchantDataLength > retorno.Length - 33
                                    ? retorno.Length - 33
                                    : merchantDataLength
                            )
                            .Replace("}", "\n")
                            .Replace(char.ConvertFromUtf32(0x7F), "\n")
                            .Replace(char.ConvertFromUtf32(0x7F), "\n");

                    closureResponse.Receipt = merchantData;
                }
            }
        }

        return closureResponse;
    }

    private async Task<bool> SendClosureAsync(string? terminalId = null)
    {
        try
        {
            terminalId ??= "99999999";

            // The null check and the empty check both fall back to 99999999. The request is the id
            // followed by 0C.
            string message = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0C";

            var packedMessage = PackMessage(message);
            
            return await WriteAsync(packedMessage, 0, packedMessage.Length).MatchFirst(_ => true,
                _ =>
                {
                    return false;
                });
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            await SendNackAsync();
            return false;
        }
    }

    #endregion

    #region [Totals Operation]

    /// <summary>
    /// Executa comando de totais que preenche a TotalsResponse
    /// </summary>
    /// <param name="terminalId"></param>
    /// <returns></returns>
    public override async Task<ErrorOr<IEnumerable<ITotalsResponse>>> TotalsReport(string? terminalId = null)
    {
        bool hasNext;
        IEnumerable<ITotalsResponse>? responses = [];
        var open = await Open();
        if (open.IsError) return open.Errors;
        // Rounds work as in ZReport but use the 1T request. An unsuccessful reply gets an ACK and
        // ends the loop. A read error returns at once without an ACK and discards earlier entries.
        do
        {
            var requestSent = await SendTotalsAsync(terminalId);
            var totals = await ReceiveMessageAsync(CheckTotals, r => r.TerminalId == null);

            if (totals.IsError)
            {
                await Close();
                return totals.Errors;
            }

            responses = responses.Append(totals.Value);

            hasNext = !string.IsNullOrEmpty(totals.Value.TerminalId) && totals.Value is { Success: true, HasNext: true };
            if (totals.Value is { Success: false })
            {
                await SendAck();
            }
        } while (hasNext);

        await Close();
        return responses.ToList();
    }

    private ErrorOr<ArgenteaTotalsResponse> CheckTotals(byte[] buffer) => ReadTotals(buffer, new ArgenteaTotalsResponse());
    
    private ErrorOr<ArgenteaTotalsResponse> ReadTotals(byte[] buffer, ArgenteaTotalsResponse totalsResponse)
    {
        bool hasEtx = buffer.Contains(PosMessageStructureBytes.ETX);
        bool hasStx = buffer.Contains(PosMessageStructureBytes.STX);

        if (hasStx && hasEtx)
        {
            var retorno = ReadBody(buffer);

            var resultado = Encoding.UTF8.GetString(retorno);
            LogInfo(resultado);

            var terminalId = Encoding.UTF8.GetString(retorno, 0, (int)PosMessageSizes.TerminalId);
            var commandCode = Encoding.UTF8.GetString(retorno, 9, (int)PosMessageSizes.CommandCode);
            var success = Encoding.UTF8.GetString(retorno, 10, (int)PosMessageSizes.CommandStatusResponse) == "OK" ||
                                  Encoding.UTF8.GetString(retorno, 10, (int)PosMessageSizes.CommandStatusResponse) == "00";

            totalsResponse.TerminalId = terminalId;
            totalsResponse.Success = success;

            // A failed totals reply, unlike a failed closure reply, does not copy the result code
            // into an Error field.
            if (!success)
            {
                totalsResponse.Success = false;
                totalsResponse.HasNext = false;
                return totalsResponse;
            }

            // Offsets match ReadClosure: total at 12–27, flag at 28, merchant length at 29–32 and
            // text from 33.
            var total = retorno.Length <= 12
                ? 0
                : int.Parse(Encoding.UTF8.GetString(retorno, 12, 16));

            var hasNext = retorno.Length > 28 && Encoding.UTF8.GetString(retorno, 28, 1) == "1";

            totalsResponse.Totals = total;
            totalsResponse.HasNext = hasNext;

            if (retorno.Length > 33)
            {
                string? merchantDataLengthString = Encoding.UTF8.GetString(retorno, 29, 4);

                int merchantDataLength = 0;
                if (int.TryParse(merchantDataLengthString, out int merchantDataLengthValue))
                {
                    merchantDataLength = merchantDataLengthValue;
                }
                if (merchantDataLength > 0)
                {
                    var merchantData =
                        Encoding
                            .UTF8
                            .GetString(
                                retorno,
                                33,
                                merchantDataLength > retorno.Length - 33
                                    ? retorno.Length - 33
                                    : merchantDataLength
                            )
                            .Replace("}", "\n")
                            .Replace(char.ConvertFromUtf32(0x7F), "\n")
                            .Replace(char.ConvertFromUtf32(0x7F), "\n");
                    totalsResponse.Receipt = merchantData;
                }
            }
        }

        return totalsResponse;
    }

    private async Task<bool> SendTotalsAsync(string? terminalId = null)
    {
        try
        {
            terminalId ??= "99999999";

            string message = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}1T";

            var packedMessage = PackMessage(message);

            return await WriteAsync(packedMessage, 0, packedMessage.Length).MatchFirst(_ => true,
                _ =>
                {
                    return false;
                });
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            await SendNackAsync();
            return false;
        }
    }
    #endregion

    #region [Last Receipt Operation]

    /// <summary>
    /// Executa comando de reimpressão do último recibo que preenche a ReceiptResponse
    /// </summary>
    /// <param name="terminalId"></param>
    /// <returns></returns>
    public override async Task<ErrorOr<IReceiptResponse>> ReprintReceipt(string? terminalId = null)
    {
        // One request is sent and one reply is read, with no repetition. On an error an ACK is
        // sent before returning.
        var open = await Open();
        if (open.IsError) return open.Errors;
        var requestSent = await SendReprintReceiptAsync(terminalId);
        var reprintResult = await ReceiveMessageAsync(CheckReprintReceipt, r => !r.Success);

        if (reprintResult.IsError)
        {
            await SendAck();
            await Close();
            return reprintResult.Errors;
        }

        await Close();
        return reprintResult.Value;
    }

    private ErrorOr<ArgenteaReprintReceiptResponse> CheckReprintReceipt(byte[] buffer) => ReadReprintReceipt(buffer, new ArgenteaReprintReceiptResponse());
    
    private ErrorOr<ArgenteaReprintReceiptResponse> ReadReprintReceipt(byte[] buffer,
        ArgenteaReprintReceiptResponse reprintResponse)
    {
        bool hasEtx = buffer.Contains(PosMessageStructureBytes.ETX);
        bool hasStx = buffer.Contains(PosMessageStructureBytes.STX);

        if (hasStx && hasEtx)
        {
            var retorno = ReadBody(buffer);

            var resultado = Encoding.UTF8.GetString(retorno);
            LogInfo($"CheckReadClosure - {resultado}");

            var terminalId = Encoding.UTF8.GetString(retorno, 0, (int)PosMessageSizes.TerminalId);
            var commandCode = Encoding.UTF8.GetString(retorno, 9, (int)PosMessageSizes.CommandCode);
            
            reprintResponse.TerminalId = terminalId;
            // Any framed reply is marked successful because no result code is read. The receipt
            // length sits at 10–13, right after the code at 9.
            reprintResponse.Success = true;

            if (retorno.Length > 11)
            {
                string? merchantDataLengthString = Encoding.UTF8.GetString(retorno, 10, 4);

                int merchantDataLength = 0;
                if (int.TryParse(merchantDataLengthString, out int merchantDataLengthValue))
                {
                    merchantDataLength = merchantDataLengthValue;
                }
                if (merchantDataLength > 0)
                {
                    // The text starts at 14 and is clamped to the body. The characters }, 0x7F and
                    // ~ (char 126) all become newlines.
                    var merchantData =
                        Encoding
                            .UTF8
                            .GetString(
                                retorno,
                                14,
                                merchantDataLength > retorno.Length - 14
                                    ? retorno.Length - 14
                                    : merchantDataLength
                            )
                            .Replace("}", "\n")
                            .Replace(char.ConvertFromUtf32(0x7F), "\n")
                            .Replace(char.ConvertFromUtf32(126), "\n");
                    reprintResponse.Receipt = merchantData;
                }
            }
        }

        return reprintResponse;
    }

    private async Task<bool> SendReprintReceiptAsync(string? terminalId = null)
    {
        try
        {
            terminalId ??= "99999999";

            // The request is fixed: the id, 0R and a constant digit string. No amount or data
            // field is built.
            string message = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0R100000000000";

            var packedMessage = PackMessage(message);
            
            return await WriteAsync(packedMessage, 0, packedMessage.Length).MatchFirst(_ => true,
                _ =>
                {
                    return false;
                });
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            await SendNackAsync();
            return false;
        }
    }
    #endregion

    #region [Generic Receive]

    private async Task<ErrorOr<TResult>> ReceiveMessageAsync<TResult>(
        Func<byte[], ErrorOr<TResult>> handler,
        Func<TResult, bool> loopCondition,
        int? bufferSize = null)
    {
        // Bytes from every read accumulate here. The handler always gets the whole message so far,
        // so it can parse a reply that arrives split across several reads.
        var messageBuffer = new List<byte>();
        ErrorOr<TResult> response;

        do
        {
            // Each read is preceded by a 50 ms pause.
            await Task.Delay(50);

            // A fresh buffer is allocated for each read, sized by bufferSize or the base
            // BufferSize. Only the first bytes, as many as ReadAsync reports, are kept.
            var buffer = new byte[bufferSize ?? BufferSize];
            var read = await ReadAsync(buffer, 0);

            // A read error, or a read of no bytes (the terminal has closed the connection),
            // ends the loop with an error. Otherwise the loop repeats while loopCondition holds
            // for the parsed value, so a condition of _ => false means exactly one read.
            response = read.Then(bytesRead =>
            {
                if (bytesRead == 0) return Error.Failure("General.Failure", "Connection closed by the terminal");
                messageBuffer.AddRange(buffer.Take(bytesRead));
                return handler(messageBuffer.ToArray());
            });
        } while (!response.IsError && loopCondition(response.Value));

        return response;
    }

    #endregion

    #region [Helpers]

    private byte CalculateLRC(byte[] data)
    {
        // The LRC is the XOR of every byte, seeded with 127. Example: STX 0x02, A 0x41 and ETX
        // 0x03 give 0x7F^0x02=0x7D, then ^0x41=0x3C, then ^0x03=0x3F.
        byte lrc = 127;

        foreach (byte @byte in data)
        {
            lrc ^= @byte;
        }

        return lrc;
    }

    private ErrorOr<bool> ReadAck(byte[] data)
    {
        LogInfo($"ReadAck - {Encoding.UTF8.GetString(data)}");
        // A NACK yields false rather than an error, so callers see IsError false for both ACK and
        // NACK. Any other data yields CheckAck's result.
        if (CheckNack(data))
        {
            LogInfo("ReadAmountRequest - Nack found");
            return false;
        }
        return CheckAck(data);
    }

    /// <summary>
    /// Only the first three bytes are compared, and trailing bytes are ignored.
    /// </summary>
    private bool CheckAck(byte[] data) =>
        data.Length >= 3 && data[0] == ProtocolConst.CHR_ACK && data[1] == PosMessageStructureBytes.ETX && data[2] == 0x7a;

    private bool CheckNack(byte[] data) =>
        data.Length >= 3 && data[0] == ProtocolConst.CHR_NACK && data[1] == PosMessageStructureBytes.ETX && data[2] == 0x69;

    private async Task<bool> SendAck()
    {
        try
        {
            // The ACK is the same three bytes that CheckAck expects. Write errors and exceptions
            // both give false.
            var response = await WriteAsync([ProtocolConst.CHR_ACK, PosMessageStructureBytes.ETX, 0x7a], 0, 3);
            return response.MatchFirst(_ => true, _ => false);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            return false;
        }
    }
    private async Task<bool> SendHandshake()
    {
        try
        {
            // <STX>HANDSHAKE<ETX>
            List<byte> resultMessageStructure =
            [
                PosMessageStructureBytes.STX, // STX
                0x48, 0x41, 0x4e, 0x44, 0x53, 0x48, 0x41, 0x4b, 0x45, // HANDSHAKE message body
                PosMessageStructureBytes.ETX  // ETX
            ];

            // The handshake is written as is, without PackMessage, so no check byte follows ETX.
            // Any failure returns false.
            var response = await WriteAsync(resultMessageStructure.ToArray(), 0, resultMessageStructure.Count);
            return response.MatchFirst(_ => true, _ => false);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
            return false;
        }
    }

    private async Task SendNackAsync()
    {
        try
        {
            // The NACK is three bytes, like the ACK, and the same three that CheckNack expects.
            // Exceptions are logged and swallowed, so the catch blocks that call this still reach
            // their return.
            var nack = new byte[]
            {
                ProtocolConst.CHR_NACK, // NACK control character
                PosMessageStructureBytes.ETX, // End of transmission
                0x69 // Check byte
            };
            
            await WriteAsync(nack, 0, nack.Length);
        }
        catch (Exception e)
        {
            LogInfo(e.Message);
        }
    }

    private byte[] PackMessage(string message)
    {
        // The frame is STX, the UTF-8 text, ETX and then the LRC over all of those, STX and ETX
        // included. Example: the text A gives 02 41 03 3F.
        var structuredMessage = new List<byte>
        {
            PosMessageStructureBytes.STX // Start of transmission
        };
        structuredMessage.AddRange(Encoding.UTF8.GetBytes(message));
        structuredMessage.Add(PosMessageStructureBytes.ETX); //End of transmission

        structuredMessage.Add(CalculateLRC(structuredMessage.ToArray()));

        return structuredMessage.ToArray();
    }

    protected override void LogInfo(string message) => _logger.LogInformation(message);

    #endregion

    /// <summary>
    /// Captures the digits that follow "CODICE AUTORIZZAZIONE" and one or more spaces in the
    /// receipt text, or the digits after AUT., AUT. N.: or AUT. N., each optionally followed by
    /// one space. Example: AUT. N.: 004512 gives authcode 004512, reached after the first
    /// alternative fails at N.
    /// </summary>
    public static Regex AuthCodeRegex = new Regex(@"(CODICE AUTORIZZAZIONE +|AUT\. ?|AUT\. N\.: ?|AUT\. N\. ?)(?<authcode>\d+)");
    
    private async Task<IPaymentResponse> ConfirmPaymentAsync(IPaymentResponse paymentResponse)
    {
        // The payment is acknowledged first in every case; the rest runs only when AdditionalInfo
        // is set.
        await SendAck();
        
        if (paymentResponse.AdditionalInfo != null)
        {
            // The connection is closed and reopened before the extra messages are sent.
            await Close();
            await Open();
            var sentExtraMessages = await SendQuatarenExtraMessagesAsync(paymentResponse.AdditionalInfo);
            if (sentExtraMessages)
            {
                // This is one read with a three-byte buffer. ReadAck reports a NACK as false rather
                // than an error, so the extra lines are read only when it reads true.
                var ackResult = await ReceiveMessageAsync(ReadAck, _ => false, 3);
                if (ackResult.IsError == false && ackResult.Value)
                {
                    try
                    {
                        // A single read is split on newlines, and the first char of each line
                        // picks its type: 0 Normal, 1 DoubleHeight, 2 Condensed, 9 BarCode, anything
                        // else Normal. The prefix is stripped only for 1, 2 and 9, so 1TOTAL becomes
                        // DoubleHeight TOTAL while 0TITLE stays 0TITLE as Normal. An empty line has
                        // no type char and stays an empty Normal line.
                        await ReceiveMessageAsync<bool>(data =>
                            {
                                var result = Encoding.UTF8.GetString(data);
                                LogInfo(result);
                                var extraLines = result.Split('\n')
                                    .Select(e =>
                                    {
                                        var extraLineTypeChar = new List<string>(3) { "1", "2", "9" };
                                        var firstChar = e.Substring(0, Math.Min(1, e.Length));
                                        var line = extraLineTypeChar.Contains(firstChar) ? e.Substring(1) : e;
                                        var type = firstChar switch
                                        {
                                            "0" => ExtraLineType.Normal,
                                            "1" => ExtraLineType.DoubleHeight,
                                            "2" => ExtraLineType.Condensed,
                                            "9" => ExtraLineType.BarCode,
                                            _ => ExtraLineType.Normal
                                        };
                                        return new ExtraLine(line, type);
                                    })
                                    .ToList();
                                paymentResponse.ExtraLines = extraLines;
                                return true;
                            }, r => false);
                    }
                    catch (Exception e)
                    {
                        // Any exception while reading or splitting is logged, and the payment is
                        // returned without ExtraLines being set here.
                        LogInfo(e.Message);
                    }
                }
            }
        }
        // The same object that was passed in is returned, with ExtraLines filled when the extra
        // read succeeded.
        return paymentResponse;
    }
}
