/*
 * Builds fixed-layout command texts for the payment terminal, passes each through PackMessage and
 * writes the bytes with WriteAsync, turning an ErrorOr success into true and any error into false.
 * A thrown exception is logged at info level and also yields false. Most commands then send the
 * two-byte negative acknowledge through SendNackAsync, but SendAsync and UploadDataAsync do not.
 * No state is kept between calls.
 */
using ErrorOr;
using Microsoft.Extensions.Logging;
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Framework.Infrastructure.Driver;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
#pragma warning disable 1591

    public async Task<bool> SendAsync()
    {
        try
        {
            // This preset frame is written as is and does not go through PackMessage, unlike the
            // other commands.
            List<byte> message = [ PosMessageStructureBytes.STX, 72, 65, 78, 68, 83, 72, 65, 75, 69, PosMessageStructureBytes.ETX ];

            // MatchFirst looks only at the first error, and every error gives false, so callers
            // cannot tell one kind of failure from another.
            return await WriteAsync(message.ToArray(), 0, message.Count).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);
            return false;
        }
    }

    public async Task<bool> WatchDogAsync(string? terminalId)
    {
        try
        {
            terminalId ??= "99999999";
            
            var wd = (string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId) + "0S";
            
            var watchdog = PackMessage(wd);

            return await WriteAsync(watchdog, 0, watchdog.Length).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);
            // Its own exceptions are caught inside SendNackAsync, so this method still returns
            // false.
            await SendNackAsync();
            return false;
        }
    }

    public async Task<bool> AuthorizePaymentAsync(string? terminalId, int value, bool hasTip)
    {
        try
        {
            // After the terminal id come the value padded with zeros to at least eight digits, a
            // tip flag of '2' or '0', then 35 zeros. For example, id "12345678", value 1250 and a
            // tip give "123456780I000012502" followed by 35 zeros. PadLeft never truncates, so a
            // value longer than eight digits widens the field.
            var msg = $"{(string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId)}0I{value.ToString().PadLeft(8, '0')}{(hasTip ? '2' : '0')}{"".PadLeft(9, '0')}{"".PadLeft(26, '0')}";

            var message = PackMessage(msg);

            return await WriteAsync(message, 0, message.Length).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);
            await SendNackAsync();
            return false;
        }
    }

    public async Task<bool> CloseOperationAsync(string? terminalId)
    {
        try
        {
            // An empty id is not replaced here, but the check below also maps it to the default.
            terminalId ??= "99999999";

            var message = PackMessage(
                (string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId) + "0C"
            );

            return await WriteAsync(message, 0, message.Length).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);
            await SendNackAsync();
            return false;
        }
    }

    public async Task<bool> CloseOperationAsync(string? terminalId, int value, int discountableValue)
    {
        try
        {
            // For example, value 1000 and discountableValue 250 give "999999990CP0000100000000250"
            // followed by "00000".
            var msg = $"999999990CP{value.ToString().PadLeft(8, '0')}{discountableValue.ToString().PadLeft(8, '0')}00000";

            var message = PackMessage(msg);

            return await WriteAsync(message, 0, message.Length).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);
            await SendNackAsync();
            return false;
        }
    }

    public async Task<bool> ShowPasswordAsync(string? terminalId)
    {
        try
        {
            var message = PackMessage(
                (string.IsNullOrEmpty(terminalId) ? "99999999" : terminalId) + "0P000002000"
            );

            return await WriteAsync(message, 0, message.Length).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);
            await SendNackAsync();
            return false;
        }
    }

    public async Task<bool> UploadDataAsync(string idArgentea)
    {
        try
        {
            // idArgentea is appended as given, with no padding or check, so its length sets the
            // message length.
            var message = PackMessage(
                $"999999990CM{idArgentea}"
            );

            return await WriteAsync(message, 0, message.Length).MatchFirst(_ => true, _ => false);
        }
        catch (Exception ex)
        {
            LogInfo(ex.Message);
            return false;
        }
    }
#pragma warning restore 1591
}
