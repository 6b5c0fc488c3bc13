/*
 * Checks a signature's manifest against an expected manifest, and reads the major version from
 * signature info. Validate uses FillReferences to pair each expected reference with the
 * signature's reference of the same URI. EqualsReferenceCollection then checks count and presence,
 * and EqualsReference checks each digest. EqualsReference also accepts either of two alternate
 * digests from a supplied URI list. Validate turns comparison failures into false plus a resource
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraneDor.Properties;
using BraneDor.SignaturePolicy;

namespace BraneDor.Signature
{

    public static class SignatureExtensions
    {
        /// <summary>
        /// Returns a new empty list, whatever the arguments.
        /// </summary>
        public static IEnumerable<IReference> GetAdditionalReferences(this ISignaturePolicy value, ISigner signer,
                                                                       Dictionary<ISignature, IReference> signatureCollection)
        {
            return new List<IReference>();
        }

        public static bool EqualsReference(this IReference first, IReference second,
                                           IEnumerable<Tuple<Uri, string, string>> originalBackgroundLabelList,
                                           bool additionalReferences,
                                           out string errMessage)
        {
            errMessage = string.Empty;
            // This is an ordinal, case-sensitive string comparison. A URI mismatch is reported as
            // a manifest that lacks elements.
            if (first.Uri != second.Uri)
            {
                errMessage = IBraneDor_Res.Error_Validate_SignManifest_NotAllElements;
                return false;
            }
            if (first.DigestValue == second.DigestValue)
            {
                return true;
            }
            // For the main manifest only, an unequal digest can still pass. The URI, with any
            // query removed and lowercased, must appear in originalBackgroundLabelList, and either
            // of that entry's two strings must equal second's digest. For example, "/a/b.xml?x=1"
            // is looked up as "/a/b.xml".
            if (!additionalReferences)
            {
                int queryIndex = second.Uri.IndexOf("?", StringComparison.Ordinal);
                var uri = queryIndex >= 0 ? second.Uri.Substring(0, queryIndex) : second.Uri;
                uri = uri.ToLower();
                Tuple<Uri, string, string> tuple =
                    originalBackgroundLabelList.FirstOrDefault(o => o.Item1.OriginalString.ToLower() == uri);

                if (tuple != null && tuple.Item1 != null)
                {
                    if (tuple.Item2 == second.DigestValue || tuple.Item3 == second.DigestValue)
                    {
                        return true;
                    }
                }
            }
            errMessage = string.Format(IBraneDor_Res.Error_Validate_ValidateHash, first.GetPartName());
            return false;
        }

        public static bool EqualsReferenceCollection(this IEnumerable<IReference> first, IEnumerable<IReference> second,
                                                     List<Tuple<Uri, string, string>> originalBackgroundLabelList,
                                                     bool additionalReferences,
                                                     out string errMessage)
        {
            errMessage = string.Empty;

            // Equal counts are required but not sufficient. If first holds URI A twice and lacks
            // B, while second holds A and B, then B fails the lookup below.
            if (first.Count() != second.Count())
            {
                errMessage = IBraneDor_Res.Error_Validate_SignManifest_NotAllElements;
                return false;
            }
            foreach (IReference item in second)
            {
                // Takes the first reference with exactly the same URI text, so later duplicates
                // are never compared.
                IReference reference = first.FirstOrDefault(o => o.Uri == item.Uri);
                if (reference == null)
                {
                    errMessage = string.Format(IBraneDor_Res.Error_Validate_SignManifest_NotElement, item.GetPartName());
                    return false;
                }
                // errMessage is overwritten here, so the message returned is the one
                // EqualsReference set.
                if (!reference.EqualsReference(item, originalBackgroundLabelList, additionalReferences, out errMessage))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool Validate(this ISignature toValidation, IManifest manifestBase,
                                    IEnumerable<IReference> references,
                                    List<Tuple<Uri, string, string>> originalBackgroundLabelList,
                                    out string errMessage)
        {
            errMessage = string.Empty;
            // This runs before the try block, so a version it can't parse throws to the caller
            // instead of becoming errMessage.
            GetSignatureVersion(toValidation);
            try
            {
                // The result has exactly one entry per expected reference, in manifestBase order.
                // Signature references with other URIs are left out.
                IEnumerable<IReference> manifestCollection =
                    manifestBase.References.FillReferences(toValidation.Manifest.References);
                List<IReference> valManifest = manifestCollection.ToList();
                if (!valManifest.EqualsReferenceCollection(manifestBase.References, originalBackgroundLabelList, false,
                                                           out errMessage))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Catches the missing-URI exception from FillReferences, and anything else thrown
                // while comparing, and returns its message as errMessage.
                errMessage = ex.Message;
                return false;
            }
            return true;
        }

        private static IEnumerable<IReference> FillReferences(this IEnumerable<IReference> source,
                                                              IEnumerable<IReference> target)
        {
            List<IReference> references = new List<IReference>();
            foreach (IReference item in source)
            {
                // Throws a plain Exception whose resource message names the missing part. Validate
                // relies on catching it.
                IReference reference = target.FirstOrDefault(o => o.Uri == item.Uri);
                if (reference == null)
                {
                    throw new Exception(string.Format(IBraneDor_Res.Error_Validate_SignManifest_NotElement,
                                                      item.GetPartName()));
                }
                references.Add(reference);
            }
            return references;
        }

        public static ISignature GetSignature(this ISigner signer, Dictionary<ISignature, IReference> signaturerCollection)
        {
            // Returns null when no key has the signer's id. If several do, it returns the first in
            // dictionary enumeration order.
            return signaturerCollection.Keys.FirstOrDefault(o => o.SignerId == signer.Id);
        }

        public static int GetSignatureVersion(this ISignature value)
        {
            // A null SignatureInfo counts as version 1.
            return GetSignatureVersion(value.SignatureInfo);
        }

        public static int GetSignatureVersion(this ISignatureInfo value)
        {
            if (value == null)
            {
                return 1;
            }
            // Keeps the text before the first dot, so "2.0" gives 2 and "1.2.3" gives 1. With no
            // dot, IndexOf returns -1 and Remove(-1) throws ArgumentOutOfRangeException. A
            // non-numeric prefix makes int.Parse throw FormatException.
            string ver = value.Version.Remove(value.Version.IndexOf('.'));
            return int.Parse(ver);
        }
    }
}
