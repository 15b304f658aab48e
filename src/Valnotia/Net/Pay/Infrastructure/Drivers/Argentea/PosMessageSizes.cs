/*
 * Widths, in characters, of the fields of an Argentea message body, as the pre-authorisation
 * request and reply are built and read. The reply header follows the one of every other reply:
 * terminal id at 0-7, a separator, the command code at 9, the result at 10-11 and a 36-character
 * description from 12. MessageContentMaxSize is the fixed part of the pre-authorisation reply, up
 * to and including the receipt length that closes it; the receipt text follows.
 */
namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea;

public enum PosMessageSizes
{
    TerminalId = 8,
    Separator = 1,
    CommandCode = 1,
    CommandResponseType = 0,
    CommandStatusResponse = 2,
    DescriptionResponse = 36,
    ActionCode = 3,
    MaskedPan = 19,
    PaymentMethod = 1,
    AuthorizationCode = 6,
    OperationId = 9,
    Amount = 8,
    CircuitCard = 10,
    Stan = 6,
    TransactionOperatorId = 6,
    ReceiptResponseTotalLength = 4,
    MessageContentMaxSize = 120,
    PreAuthIdPreAuth = 9,
    AdditionalDyanmicData = 128,
}
