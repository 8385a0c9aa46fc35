/*
 * Defines four named connection states numbered 0 through 3, with Disconnected as the default.
 */
namespace BLUE.Global.Abstract.Mail
{
    public enum ConnectionState
    {
        Disconnected = 0,
        Connecting = 1,
        Authorization = 2,
        Transaction = 3
    }
}
