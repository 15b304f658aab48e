/*
 * Each public method builds one command string from a terminal prefix, a command code and
 * fixed-width fields, frames it with the inherited PackMessage and writes the bytes with the
 * inherited WriteAsync. The ErrorOr result of the write becomes true on success and false on
 * error. Any exception raised while building or sending is logged by its message only and followed
 * by SendNackAsync, and the method then returns false. If SendNackAsync itself throws, that
 * exception reaches the caller.
 */
using System;
using System.Threading.Tasks;
using ErrorOr;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    #region Public methods

    public async Task<bool> DSExecAsync(string terminalId, string? additionalData)
    {
        try
        {
            // A null or empty terminalId is replaced by the fixed eight-digit prefix "99999999";
            // the other terminal-based commands follow the same rule.
            var messageText = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0DS";

            // The optional data goes out as a four-digit length followed by the text, so "ABC"
            // appends "0003ABC". PadLeft never truncates, so a length above 9999 gives more than
            // four digits.
            if (!string.IsNullOrEmpty(additionalData))
            {
                var additionalDataLength = additionalData.Length;
                messageText += $"{additionalDataLength.ToString().PadLeft(4, '0')}{additionalData}";
            }
            else
            {
                // With no data only the zero length "0000" is sent, so the field is always
                // present.
                messageText += $"".PadLeft(4, '0');
            }

            var byteToSend = PackMessage(messageText);

            // MatchFirst runs its first function on a successful write and its second on the first
            // error, so the caller learns only whether the write succeeded, not why it failed.
            return await WriteAsync(byteToSend, 0, byteToSend.Length).MatchFirst(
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

    public async Task<bool> BSExecAsync(string terminalId, int value, string? additionalData)
    {
        try
        {
            // The amount is zero-padded to eight characters, so 1500 becomes "00001500".
            var messageText =
                $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0BS{value.ToString().PadLeft(8, '0')}";

            if (!string.IsNullOrEmpty(additionalData))
            {
                var additionalDataLength = additionalData.Length;
                messageText += $"{additionalDataLength.ToString().PadLeft(4, '0')}{additionalData}";
            }
            else
            {
                messageText += $"".PadLeft(4, '0');
            }

            var byteToSend = PackMessage(messageText);

            return await WriteAsync(byteToSend, 0, byteToSend.Length).MatchFirst(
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

    public async Task<bool> BPReturnExecAsync(int value, string? additionalData)
    {
        try
        {
            // Unlike the other commands, this one takes no terminal id and always uses the
            // "99999999" prefix.
            var messageText = $"99999999" + $"0BP{value.ToString().PadLeft(8, '0')}";

            if (!string.IsNullOrEmpty(additionalData))
            {
                var additionalDataLength = additionalData.Length;
                messageText += $"{additionalDataLength.ToString().PadLeft(4, '0')}{additionalData}";
            }
            else
            {
                messageText += $"".PadLeft(4, '0');
            }

            var byteToSend = PackMessage(messageText);

            return await WriteAsync(byteToSend, 0, byteToSend.Length).MatchFirst(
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

    public async Task<bool> qRStringExecAsync(string terminalId)
    {
        try
        {
            // The command is a fixed string after the prefix and carries no caller data.
            var messageText = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0R100000000000";
            var byteToSend = PackMessage(messageText);

            return await WriteAsync(byteToSend, 0, byteToSend.Length).MatchFirst(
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

    public async Task<bool> qPDispExecAsync(string terminalId)
    {
        try
        {
            // The flag after the prefix is "1" here, while every other command uses "0".
            var messageText = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}1T";
            var byteToSend = PackMessage(messageText);

            return await WriteAsync(byteToSend, 0, byteToSend.Length).MatchFirst(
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

    public async Task<bool> PreAuthExecAsync(string terminalId, string? preAuthPaymentType, string? idPreAuth,
                                    string? additionalData, string? additionalDataGT)
    {
        try
        {
            // preAuthPaymentType is inserted as given, with no padding, and a null value adds
            // nothing, so the position of every later field depends on its length.
            var messageText = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0p{preAuthPaymentType}0";
            // Null values count as empty. The id is space-padded to 9 characters and each data
            // block to 128, but longer values are not cut, so they shift the rest of the message.
            messageText += $"{(idPreAuth ?? "").PadRight((int)PosMessageSizes.PreAuthIdPreAuth, ' ')}{(additionalData ?? "").PadRight((int)PosMessageSizes.AdditionalDyanmicData, ' ')}{(additionalDataGT ?? "").PadRight((int)PosMessageSizes.AdditionalDyanmicData, ' ')}";
            var byteToSend = PackMessage(messageText);

            return await WriteAsync(byteToSend, 0, byteToSend.Length).MatchFirst(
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

    public async Task<bool> CompletionExecAsync(
     string terminalId,
     int value,
     string idPreAuth,
     string additionalData,
     string additionalDataGT)
    {
        try
        {
            var messageText = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0I";
            // The amount is zero-padded to eight digits and always followed by a literal "1".
            messageText += $"{value.ToString().PadLeft(8, '0')}1";
            // Both 128-character blocks are always sent filled with '0', whatever the arguments
            // hold.
            messageText += $"{"".PadRight((int)PosMessageSizes.AdditionalDyanmicData, '0')}";
            messageText += $"{"".PadRight((int)PosMessageSizes.AdditionalDyanmicData, '0')}";

            var byteToSend = PackMessage(messageText);

            return await WriteAsync(byteToSend, 0, byteToSend.Length).MatchFirst(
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

    #endregion
}
