/*
 * Factory returning protocol and protocol-info objects typed as plain object.
 */
namespace InternetProtocol
{
    public interface IProtocolFactory
    {
        object GetIInternetProtocol();
        object GetIInternetProtocolInfo();
    }
}
