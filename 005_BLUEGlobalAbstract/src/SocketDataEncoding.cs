/*
 * Two text encoding choices; Unicode is 0 and is therefore the default.
 */
namespace BLUE.Global.Abstract
{
    public enum SocketDataEncoding
    {
       Unicode,
       UTF8
    }
}
