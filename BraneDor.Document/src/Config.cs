using System;
using System.Text;

namespace BraneDor.Configuration
{
    /// <summary>
    /// The document's configuration part: the signature policy it carries and whether the program
    /// protected it. Stored in the document as XML.
    /// </summary>
    public class Config
    {
        public Guid SignaturePolicyId { get; set; }

        public string SignaturePolicyType { get; set; }

        public bool IsProtected { get; set; }

        public static Config NewInstance(byte[] value)
        {
            return value.Deserialize<Config>();
        }

        public byte[] ToBytes()
        {
            return Encoding.UTF8.GetBytes(this.Serialize());
        }
    }
}
