/*
 * Receipt states with explicit numbers 0 to 4; IDLE, being 0, is the default.
 */
namespace Valnotia.Net.Framework.Enums;

public enum ReceiptStatus
{
    IDLE = 0,
    FISCAL_TRANSITION = 1,
    FISCAL_PAYMENT = 2,
    ALPHA_INPUT = 3,
    WAITING_TERMINATION = 4
}
