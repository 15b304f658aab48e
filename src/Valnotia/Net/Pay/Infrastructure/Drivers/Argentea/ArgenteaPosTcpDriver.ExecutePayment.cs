/*
 * Runs a payment on the card terminal over TCP. ExecutePaymentAsync copies the incoming request
 * into an Argentea request, picks Config.Port from the payment type, opens the link, hands off to
 * the handler for that type and closes the link. ExecutePreAuthPaymentAsync follows the same open,
 * handle and close order on the pre-auth port. ReadUntilAsync calls ReadAsync every 50 ms and
 * passes each filled buffer to a handler until the loop condition says stop. Config.Port is shared
 * state, so it is always set before Open.
 */
using ErrorOr;
using Valnotia.Net.Framework.Domain.Entities.Driver;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public partial class ArgenteaPosTcpDriver : PosTcpDriver
{
  public async Task<ErrorOr<IPaymentResponse>> ExecutePaymentAsync(IPaymentRequest request, bool extended)
  {
    var paymentRequest = new ArgenteaPaymentRequest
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

    // This failure is returned when no case below matches. For example, a type that falls to
    // PaymentPort in the port switch has no handler there.
    ErrorOr<IPaymentResponse> result = Error.Failure("General.Failure", "Payment failed");
    // Set before Open so the link goes to the port for this payment type. Any type not listed uses
    // PaymentPort.
    Config.Port = request.PaymentType switch
    {
      PosPaymentType.Auto => (Config as PosTcpDriverConfig).PaymentPort,
      PosPaymentType.Debit => (Config as PosTcpDriverConfig).PaymentPort,
      PosPaymentType.Credit => (Config as PosTcpDriverConfig).PaymentPort,
      PosPaymentType.Alternative => (Config as PosTcpDriverConfig).AltPort,
      PosPaymentType.Ticket => (Config as PosTcpDriverConfig).BpePort,
      PosPaymentType.ConadCard => (Config as PosTcpDriverConfig).QuatarenPort,
      _ => (Config as PosTcpDriverConfig).PaymentPort
    };

    ErrorOr<bool> openResult = await Open();
    // Returns early, so no handler runs and Close is not called.
    if (openResult.IsError) return openResult.Errors;

    switch (request.PaymentType)
    {
      case PosPaymentType.Auto or PosPaymentType.Debit or PosPaymentType.Credit:
        result = await AmountExchangePaymentHandler(paymentRequest);
        break;
      case PosPaymentType.ConadCard:
        result = await AmountExchangeQuatarenCardHandler(paymentRequest);
        break;
      case PosPaymentType.Alternative:
        result = await AlternativePaymentHandler(paymentRequest);
        break;
      case PosPaymentType.Ticket:
        result = await TicketPaymentHandler(paymentRequest);
        break;
    }

    // Runs after the handler, whether its result is a value or errors.
    await Close();

    // An identity Then passes the value or the errors through unchanged.
    return result.Then(r => r);
  }

  public async Task<ErrorOr<IPreAuthPaymentResponse>> ExecutePreAuthPaymentAsync(IPreAuthPaymentRequest request)
  {
    // PAYMENT
    var preAuthPaymentRequest = new ArgenteaPreAuthPaymentRequest
    {
      TerminalId = request.TerminalId,
      Value = request.Value,
      AdditionalData = request.AdditionalData ?? "",
      AdditionalDataGT = request.AdditionalDataGT ?? "",
      IdPreAuth = request.IdPreAuth,
      PreAuthPaymentType = request.PreAuthPaymentType,
    };

    ErrorOr<IPreAuthPaymentResponse> result = Error.Failure("General.Failure", "pre authorization payment failed");
    // Every pre-authorised payment uses PreAuthPort, whatever its PreAuthPaymentType.
    Config.Port = (Config as PosTcpDriverConfig).PreAuthPort;

    // OPEN
    ErrorOr<bool> openResult = await Open();
    if (openResult.IsError) return openResult.Errors;

    result = await AmountExchangePreAuthPaymentHandler(preAuthPaymentRequest);

    // CLOSE
    await Close();

    return result;
  }

  /// <summary>
  /// Reads messages until the handled result no longer satisfies the loop condition or an error occurs.
  /// </summary>
  private async Task<ErrorOr<TResult>> ReadUntilAsync<TResult>(
    Func<byte[], ErrorOr<TResult>> handler,
    int? bufferSize,
    Func<TResult, bool> loopCondition)
  {
    var messageBuffer = new List<byte>();
    do
    {
      await Task.Delay(50); //wait 50 msec before polling again

      // A new buffer is made on each pass. A null bufferSize falls back to BufferSize.
      byte[] buffer = new byte[bufferSize ?? BufferSize];

      // The handler gets the whole buffer, not only the count bytes read. A read error skips the
      // handler.
      ErrorOr<TResult> result = (await ReadAsync(buffer))
        .Then(count => handler(buffer));

      // The loop goes on only when the handler succeeds and loopCondition is true. Any error, or a
      // false condition, returns at once.
      if (!result.IsError && loopCondition(result.Value))
        // polling again
        continue;

      return result;
    } while (true);
  }
}
