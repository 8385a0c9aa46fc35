using System;
using BLUE.Global.Abstract;

namespace BLUE.Global.DAO
{
    /// <summary>
    /// A transfer finished with the data received (or a one-byte acknowledgement of an upload).
    /// </summary>
    public delegate void MediaHandler(byte[] iData);

    /// <summary>
    /// A transfer moved on: bytes done so far and bytes still to go.
    /// </summary>
    public delegate void MediaProgressHandler(int iTotal, int iRemaining);

    public delegate void MediaProgressError(Exception iErr);

    public delegate void QueueStatusChange(QueueBase iSender);

    /// <summary>
    /// The server address of the socket was changed to this IP and port.
    /// </summary>
    public delegate void VSocketEvent(string iIP, int iPort);

    public delegate void VSocketCommunicationEvent(VSocket iSender);

    public delegate void VSocketAuthEvent(AuthBase iAuthBase);
}
