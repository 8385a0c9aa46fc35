// Stand-in for the DigitalPersona fingerprint reader SDK (DPFP), which no registry serves: a
// fingerprint template kept as the bytes the reader gave. Only the members the code calls.
namespace DPFP
{
    public class Template
    {
        private byte[] _data = new byte[0];

        public int Size
        {
            get { return _data.Length; }
        }

        public void Serialize(ref byte[] iBytes)
        {
            iBytes = (byte[])_data.Clone();
        }

        public void DeSerialize(byte[] iBytes)
        {
            _data = (byte[])iBytes.Clone();
        }
    }
}
