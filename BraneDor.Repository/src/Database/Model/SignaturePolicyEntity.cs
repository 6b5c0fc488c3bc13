using System;

namespace BraneDor.Repository.Database.Model
{
    /// <summary>
    /// A stored signature policy: a row of the SignaturePolicyEntity table.
    /// </summary>
    public class SignaturePolicyEntity : ISignaturePolicyEntity
    {
        public long Id { get; set; }

        public Guid SignaturePolicyId { get; set; }

        public string SignaturePolicyName { get; set; }

        public string SignaturePolicyXml { get; set; }

        public string SignaturePolicyHash { get; set; }

        public long Code { get; set; }
    }
}
