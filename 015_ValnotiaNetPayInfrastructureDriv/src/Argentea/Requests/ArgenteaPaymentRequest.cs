/*
 * Adds an optional discountable amount for loyalty-card payments.
 */
using Valnotia.Net.Pay.Domain.Requests;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Requests;

public class ArgenteaPaymentRequest : PaymentRequest
{
    public int? DiscountableValue { get; set; }

}
