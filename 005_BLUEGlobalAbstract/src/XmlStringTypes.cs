namespace BLUE.Global.Abstract
{
    /// <summary>
    /// Remoting is 0 and therefore the default.
    /// </summary>
    public enum XmlStringTypes
    {
        Remoting,
        Flash
    }
}
