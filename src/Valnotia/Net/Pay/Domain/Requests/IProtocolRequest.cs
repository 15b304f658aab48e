/*
 * Lets a request render itself as one string through ToProtocol.
 */
namespace Valnotia.Net.Pay.Domain.Requests
{
    public interface IProtocolRequest
    {
        string ToProtocol();
    }
}
