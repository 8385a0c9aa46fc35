using System;
using System.Net.Sockets;

namespace BLUE.Global.DAO
{
    /// <summary>
    /// The DAOs pass their error variables to the socket calls by ref; these forms hand them on
    /// to the out forms that VSocket and SocketBase declare.
    /// </summary>
    public static class SocketCalls
    {
        public static string SocketSend(this VSocket iSocket, string iCommand, ref Exception ioErr, ref SocketException ioSocEx)
        {
            return iSocket.SocketSend(iCommand, out ioErr, out ioSocEx);
        }

        public static string SocketSend(this VSocket iSocket, string iCommand, ref Exception ioErr)
        {
            return iSocket.SocketSend(iCommand, out ioErr);
        }

        public static string SocketSend(this VSocket iSocket, string iCommand, ref SocketException ioSocEx)
        {
            return iSocket.SocketSend(iCommand, out ioSocEx);
        }

        public static string SendRecieveString(this SocketBase iSocket, string iCommand, ref Exception ioErr)
        {
            return iSocket.SendRecieveString(iCommand, out ioErr);
        }
    }
}
