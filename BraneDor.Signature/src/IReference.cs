/*
 * Contract for one signed reference: its URI, type, digest method and value, and a transform list.
 * SignatureExtensions compares references by their Uri text and DigestValue.
 */
using System;
using System.Collections.Generic;

namespace BraneDor.Signature
{
    public interface IReference
    {
        string Uri { get; set; }
        string Type { get; set; }
        string DigestMethod { get; set; }
        string DigestValue { get; set; }
        List<string> Transforms { get; }
        bool ExistsTransform(string value);
        void AddTransform(string value);
        void RemoveTransform(string value);
        void ClearTransforms();
        string GetPartName();
        Uri GetUri();
    }
}
