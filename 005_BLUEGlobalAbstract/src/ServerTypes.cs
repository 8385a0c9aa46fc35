/*
 * Server roles numbered 1 to 6, plus All (-1) and NotSet (0).
 */
namespace BLUE.Global.Abstract
{
    public enum ServerTypes
    {
        All = -1,
        NotSet = 0,
        Data_Server  = 1,
        Update = 2,
        Media = 3,
        Web = 4,
        IMS = 5,
        Relay = 6
    }
}
