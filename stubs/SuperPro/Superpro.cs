// Stand-in for the SafeNet SuperPro hardware licence key's .NET interface. There is no key here:
// the library answers, but finding a unit always fails and nothing can be read, so the licence
// check never passes. Only the members SecurityDAO calls.
using System;

public class Superpro : IDisposable
{
    /// <summary>
    /// The status the key's library gives when no unit answers.
    /// </summary>
    private const int _unitNotFound = 3;

    public const int SPRO_APIPACKET_SIZE = 1028;

    public int RNBOsproFormatPacket(int iPacketSize)
    {
        return 0;
    }

    public int RNBOsproInitialize()
    {
        return 0;
    }

    public int RNBOsproSetContactServer(string iServer)
    {
        return 0;
    }

    public int RNBOsproFindFirstUnit(ushort iDeveloperId)
    {
        return _unitNotFound;
    }

    public int RNBOsproRead(ushort iAddress, ref ushort ioData)
    {
        return _unitNotFound;
    }

    public void Dispose()
    {
    }
}
