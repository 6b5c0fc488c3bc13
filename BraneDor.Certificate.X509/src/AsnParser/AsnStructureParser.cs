using Org.BouncyCastle.Asn1;

namespace BraneDor.AsnParser
{
    /// <summary>
    /// Reads one DER value (an extension's RawData) into a tree of <see cref="AsnNode"/>s.
    /// </summary>
    public class AsnStructureParser
    {
        /// <summary>
        /// Throws when der is not one well-formed ASN.1 value.
        /// </summary>
        public AsnStructureParser(byte[] der)
        {
            RootNode = new AsnNode(Asn1Object.FromByteArray(der), null, false);
        }

        /// <summary>
        /// The outermost value of the parsed data.
        /// </summary>
        public AsnNode RootNode { get; private set; }
    }
}
