/*
 * Lifecycle states of an electronic invoice, from draft through routing and Sdi delivery to the
 * recipient's outcome, without display labels. Values count implicitly from Draft at 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum InvoiceState
    {
        Draft,
        XMLError,
        Created,
        Processing,
        RouteProcessing,
        RouteSigned,
        RouteSent,
        RouteRejected,
        MissedDelivery,
        SdiRejected,
        DeliveredSdi,
        ProofMissedDelivery,
        RecipientAccepted,
        RecipientRejected,
        Expired,
        CreditExhausted,
        Delayed,
        Blocked
    }
}
