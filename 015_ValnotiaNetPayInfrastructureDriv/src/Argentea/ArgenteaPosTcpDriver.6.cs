/*
 * Runs payments, closures, totals and receipt reprints against the terminal, mostly through the
 * base class's ExecutePrimitiveOperation and a private receive wrapper that accumulates the
 * incoming bytes. Pay post-processes a successful result by storing a hashed identifier on it. The
 * closure, totals and reprint operations pass their own receive step, which parses the accumulated
 * buffer and replaces a shared response variable captured by the lambda. After a payment's
 * acknowledgement, SendAckWithExtraLinesAsync reopens the connection to exchange extra receipt
 * lines.
 */
using System.Net.Sockets;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

using ErrorOr;

using Domain.EntityValues;
using Domain.Exceptions;
using Domain.Exceptions.Messages;
using Domain.Requests.Transaction;
using Domain.Responses;
using Crypto;

using Framework.Abstractions;

using Valnotia.Net.Framework.Abstractions.Request;

using Data.Entities;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using Base;
using Models;
using Responses;
using System.Numerics;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
    private async Task<IPaymentResponse> SendAckWithExtraLinesAsync(IPaymentResponse response)
    {
        // The acknowledgement is always sent; the extra-line exchange happens only when the
        // response carries AdditionalInfo.
        await SendAck();
        if (response.AdditionalInfo != null)
        {
            // The connection is closed and reopened before the extra messages are sent.
            await Close();
            await Open();
            // The extra lines are read only if sending succeeded and an acknowledgement arrived
            // within 3 tries.
            if (await SendQuatarenExtraMessagesAsync(response.AdditionalInfo)
                && !(await ReceiveMessageAsync<bool>(ReadAck, _ => false, 3)).IsError)
            {
                // A parsing or receive exception is only logged, so the response is still
                // returned, without ExtraLines being set.
                try
                {
                    await ReceiveMessageAsync(data =>
                        {
                            var extraInfo = Encoding.UTF8.GetString(data);
                            LogInfo(extraInfo);
                            var extraLines = extraInfo.Split('\n')
                                .Select(e =>
                                {
                                    var type = new[] { "1", "2", "9" };
                                    // The first character is the line's flag, so every line must
                                    // have at least one character.
                                    var flag = e[..1];
                                    // Only flags 1, 2 and 9 are stripped. For example, "2ABC"
                                    // gives "ABC" as NotPrint, while "0XYZ" keeps "0XYZ" as
                                    // Negative.
                                    var value = type.Contains(flag) ? e[1..] : e;
                                    var option = flag switch
                                    {
                                        "0" => ExtraLineType.Negative,
                                        "1" => ExtraLineType.ExclusiveContent,
                                        "2" => ExtraLineType.NotPrint,
                                        "9" => ExtraLineType.ExclusiveLine,
                                        _ => ExtraLineType.Negative
                                    };
                                    return new ExtraLine(value, option);
                                }).ToList();
                            response.ExtraLines = extraLines;


                            return true.ToErrorOr();
                        }, r => false);
                }
                catch (Exception e) 
                {
                    LogInfo(e.Message);
                }
            }
        }

        return response;
    }

    protected override void PrepareRequest<R>(R driverCommand)
    {
        base.PrepareRequest(driverCommand);
        if (driverCommand is ISwipeCardRequest swipeCardRequest)
        {
            // Copies the value exposed through ISwipeCardRequest onto the command's RequestData
            // after the base preparation.
            driverCommand.RequestData = swipeCardRequest.RequestData;
        }
    }


    /// <inheritdoc/>
    public override async Task<IPaymentResponse> Pay(IPaymentRequest request)
    {
        IPaymentResponse response = (await this.ExecutePrimitiveOperation(request)).Then((e) =>
                        {
                            // The payload is built from the request's Value; if that fails, ZtUid
                            // stays unset and the response is still returned.
                            ErrorOr<string> ztUidPayload = e.CalculateZTUidPayload(request.Value);
                            if (!ztUidPayload.IsError)
                            {
                                e.ZtUid = ztUidPayload.Value.ToSha3Bouncy();
                            }
                            return e;
                        });
        return response;
    }

    public override async Task<IClosureResponse> CloseOut(IClosureRequest request)
    {
        this.LogInfo("Invoked");
        ArgenteaClosureResponse closureResponse = new();
        List<IClosureResponse> response = new List<IClosureResponse>();

        // A success returns the first collected response at once, and an error clears HasNext, so
        // the loop ends after one pass either way.
        while (closureResponse.HasNext)
        {
            var result = (await base.ExecutePrimitiveOperation(request, async () =>
            {
                // ReadClosure receives the previous closure response, and each parsed result
                // replaces it and is appended to the list.
                return await ReceiveMessageAsync(buffer => ReadClosure(buffer, closureResponse),
                    _ => false)
                    .ThenDo((e) =>
                    {
                        closureResponse = e;
                        response.Add(e);
                    });
            }))
            .Else(e => {
                closureResponse.HasNext = false;
                return e;
            });

            if (!result.IsError)
                return response.First();
        }
        // Reached only after an error has cleared HasNext.
        throw new BusinessException<string, CloseCrypt>("Close x");

    }

    public override async Task<ITotalsResponse> Totals(ITotalsRequest request)
    {
        List<ITotalsResponse> response = new List<ITotalsResponse>();
        ArgenteaTotalsResponse totalsResponse = new();
        this.LogInfo("invoked");
        while (totalsResponse.HasNext)
        {
            var result = (await base.ExecutePrimitiveOperation(request, async () =>
            {
                // Same pattern as CloseOut: ReadTotals gets the previous totals response, and a
                // success returns the first one collected.
                return await ReceiveMessageAsync(buffer => ReadTotals(buffer, totalsResponse),
                    _ => false)
                    .ThenDo((e) =>
                    {
                        totalsResponse = e;
                        response.Add(e);
                    });
            }))
            .Else(e =>
            {
                totalsResponse.HasNext = false;
                return e;
            });
            if (!result.IsError)
                return response.First();
        }
        // Reached only after an error has cleared HasNext.
        throw new BusinessException<string, CloseCrypt>("Totals x");
    }

    public override async Task<IReprintReceiptResponse> ReprintReceipt(IReprintReceiptRequest request)
    {
        ArgenteaReprintReceiptResponse? reprintResponse = new();
        this.LogInfo("invoked");
        var result = await base.ExecutePrimitiveOperation(request, async () =>
        {
            return await ReceiveMessageAsync(buffer => ReadReprintReceipt(buffer, reprintResponse),
                _ => false)
                .ThenDo((e) =>
                {
                    reprintResponse = e;
                });
        });

        // Both branches return reprintResponse, which on failure is still the object created at
        // the start.
        return result.Match(
            success => reprintResponse,
            failure => reprintResponse
        );
    }

    private async Task<ErrorOr<TResult>> ReceiveMessageAsync<TResult>(Func<byte[], ErrorOr<TResult>> handler,
     Func<bool, bool> validator, int? tries = null)
    {
        List<byte> messageBuffer = new List<byte>();
        ErrorOr<TResult> res = await ReceiveMessageAsync(buffer =>
         {
             // Each chunk is cut to Config.BufferSize bytes; with a size of 512, a 600-byte chunk
             // adds only its first 512 bytes.
             messageBuffer.AddRange(buffer.Take(int.Parse(Config.BufferSize.ToString())));
             // The handler always sees the whole accumulated message, not just the latest chunk.
             return handler(messageBuffer.ToArray());
         }, async e =>
         {
             // An error result always yields true.
             if (e.IsError)
             {
                 return true;
             }
             // Otherwise the caller's validator decides from the Completed flag, and a result that
             // is not an IDriverResponse counts as not completed.
             return validator((e.Value as IDriverResponse)?.Completed ?? false);
         }, tries);
        return res;
    }
}
