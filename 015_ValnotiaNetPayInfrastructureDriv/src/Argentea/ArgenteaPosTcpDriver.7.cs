/*
 * Sends a loyalty-card payment to the terminal and retries it, after a reconnect, when the
 * terminal reports a card read error, and cancels payments over the payment port. Both methods
 * rely on the shared Config for retry count and port, and on Open and Close to manage the
 * connection around each exchange.
 */
using ErrorOr;
using System;
using System.Threading.Tasks;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;
using Valnotia.Net.Framework.Infrastructure.Driver.Action;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Message;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea
{
    public partial class ArgenteaPosTcpDriver : PosTcpDriver
    {
        public async Task<ErrorOr<IPaymentResponse>> AmountExchangeQuatarenCardHandler(ArgenteaPaymentRequest request, int? retries = null)
        {
            // Passed to ReceiveMessageAsync along with the reader, so only responses whose
            // Completed is false are accepted.
            static bool accept(IPaymentResponse r) => r.Completed == false;

            retries ??= Config.MaxRetries;
            // Each call uses up one attempt; with MaxRetries 3, successive calls see 2, 1 and 0,
            // logged as attempts 1, 2 and 3.
            retries--;

            // Only the last two attempts wait two seconds and reconnect; with MaxRetries 3 the
            // first attempt reuses the open connection.
            if (retries < 2 && retries >= 0)
            {
                await Task.Delay(2000);

                await Close();
                await Open();
            }

            // A missing discountable value is sent as 0; a failed send skips retrying and returns
            // the generic failure.
            if (await SendQuatarenPaymentAsync(request.Value, request.DiscountableValue ?? 0))
            {
                ErrorOr<IPaymentResponse> response = await ReceiveMessageAsync(ReadQuatarenPaymentResponse, accept).ThenAsync(cc);

                if (response.IsError == false && response.Value.OutcomeDescription?.ToUpper() == "ERRORE LETTURA CARTA")
                {
                    LogInfo("Error while reading Quataren Card");
                    LogInfo($"Atempt {Config.MaxRetries - retries} of {Config.MaxRetries} FAILED");

                    // At zero the card-read error response is returned as is, not turned into an
                    // error.
                    if (retries > 0)
                    {
                        LogInfo("Retry...");
                        return await AmountExchangeQuatarenCardHandler(request, retries);
                    }
                    else
                    {
                        LogInfo("No more retries, returning response KO");
                        return response;
                    }
                }

                return response;
            }

            return Error.Failure("General.Failure", "Error while payment request");
        }

        public async Task<ErrorOr<ICancelResponse>> CancelPayment(ICancelRequest request)
        {
            var argenteaCancelRequest = new ArgenteaCancelRequest()
            {
                CashierId = request.CashierId,
                TerminalId = request.TerminalId,
                Value = request.Value,
                Stan = request.Stan,
                CancelType = request.CancelType
            };

            ErrorOr<ICancelResponse> responseOrError = Error.Failure("General.Failure", "Payment failed");

            (Config as PosTcpDriverConfig).Port = (Config as PosTcpDriverConfig).PaymentPort;

            var res = await Open();

            // On open failure the errors are returned without calling Close.
            if (res.IsError)
            {
                responseOrError = res.Errors;
                return responseOrError;
            }
            else
            {
                responseOrError = await CancelPaymentHandler(argenteaCancelRequest);
            }

            await Close();

            return responseOrError;
        }
    }
}
