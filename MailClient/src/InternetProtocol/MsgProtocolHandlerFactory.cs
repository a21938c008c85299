namespace InternetProtocol
{
    /// <summary>
    /// Makes the protocol object of the msg scheme; one object serves one request.
    /// </summary>
    public class MsgProtocolHandlerFactory : IProtocolFactory
    {
        public object GetIInternetProtocol()
        {
            return new MsgProtocol();
        }

        public object GetIInternetProtocolInfo()
        {
            return new MsgProtocol();
        }
    }
}
