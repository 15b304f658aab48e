/*
 * Cancels payments over the payment port. It relies on the shared Config for the port, and on
 * Open and Close to manage the connection around the exchange.
 */
using ErrorOr;
using System;
using System.Threading.Tasks;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;
using Valnotia.Net.Pay.Infrastructure.Drivers.Base;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea
{
    public partial class ArgenteaPosTcpDriver : PosTcpDriver
    {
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
