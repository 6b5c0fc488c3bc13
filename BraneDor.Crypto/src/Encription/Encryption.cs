namespace BraneDor.Encription
{
    /// <summary>
    /// An encrypted envelope as a provider's Encrypt returns it and a document stores it.
    /// </summary>
    public class Encryption
    {
        private byte[] _rawData;

        public Encryption NewInstance(byte[] rawData)
        {
            return new Encryption { _rawData = rawData };
        }

        public byte[] ToBytes()
        {
            return _rawData;
        }
    }
}
