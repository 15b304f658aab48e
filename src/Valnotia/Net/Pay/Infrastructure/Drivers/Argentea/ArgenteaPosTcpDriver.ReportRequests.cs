/*
 * Runs two exchanges with a payment terminal over the base class's TCP connection: the end-of-day
 * closure and the running totals. Each method opens the connection, sends its request and requires
 * a positive acknowledgement. It then reads report messages one at a time, acknowledging each,
 * until one says no more follow. The parsed messages are returned in arrival order; a message
 * that cannot be received or parsed ends the exchange with its errors. Once the connection is
 * open, it is closed before every return.
 */
using ErrorOr;
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Pay.Domain;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    public async Task<ErrorOr<IEnumerable<IClosureResponse>>> SendClosureRequestAsync(string terminalId)
    {
        // Nothing is sent unless the connection opens, and any open errors are passed straight
        // back.
        var openResult = await Open();

        if (openResult.IsError)
        {
            return openResult.Errors;
        }
        
        List<IClosureResponse> response = [];

        ArgenteaClosureResponse closureResponse = new();

        // If sending fails, no messages are read and an empty list is returned after closing.
        if (await SendClosureAsync(terminalId))
        {
            var ackResult = await ReceiveMessageAsync(ReadAck, _ => false, 3);

            // An acknowledgement that parses as false carries no errors of its own, so a generic
            // failure is built for it.
            if (ackResult.IsError || !ackResult.Value)
            {
                await Close();
                return ackResult.IsError
                    ? ackResult.Errors
                    : Error.Failure(description: "Error while cancel request");
            }

            do
            {
                // Each parsed message becomes the one whose HasNext drives the loop, and it is
                // also kept in the result.
                var result = (await ReceiveMessageAsync(CheckClosure, r => r.TerminalId == null))
                    .ThenDo(parsed =>
                    {
                        closureResponse = parsed;
                        response.Add(parsed);
                    })
                    .Else(errors => errors);

                // Every received message is acknowledged before the next one is read, including
                // the last.
                await SendAck();

                if (result.IsError) { await Close(); return result.Errors; }
            } while (closureResponse.HasNext);
        }

        await Close();

        return response;
    }

    public async Task<ErrorOr<IEnumerable<ITotalsResponse>>> SendTotalsRequestAsync(string terminalId)
    {
        var openResult = await Open();

        if (openResult.IsError)
        {
            return openResult.Errors;
        }
        
        List<ITotalsResponse> response = [];

        ArgenteaTotalsResponse totalsResponse = new();

        // Same flow as the closure request, but messages are parsed by CheckTotals.
        if (await SendTotalsAsync(terminalId))
        {
            var ackResult = await ReceiveMessageAsync(ReadAck, _ => false, 3);
            
            if (ackResult.IsError || !ackResult.Value)
            {
                await Close();
                return ackResult.IsError
                    ? ackResult.Errors
                    : Error.Failure(description: "Error while cancel request");
            }

            do
            {
                var result = (await ReceiveMessageAsync(CheckTotals, r => r.TerminalId == null))
                    .ThenDo(parsed =>
                    {
                        totalsResponse = parsed;
                        response.Add(parsed);
                    })
                    .Else(errors => errors);
                
                await SendAck();

                if (result.IsError) { await Close(); return result.Errors; }
            } while (totalsResponse.HasNext);
        }

        await Close();

        return response;
    }
}
