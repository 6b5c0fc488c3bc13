/*
 * Scans the folder of a given document for other files with the same extension and sorts them by
 * signature policy. It fills a DocumentCollection with counters and with the list of files that
 * qualify. Each candidate is opened through DocumentFactory, classified, and closed in a finally
 * block, so it is released whether it was accepted, skipped or threw. A separate helper picks an
 * issuer icon from a resource set, using the second dash-separated part of a serial number.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Collections.Generic;
using System.Globalization;

using BraneDor.Collection;
using BraneDor.Exceptions;
using BraneDor.Signature;
using BraneDor.SignaturePolicy.Factory;
using BraneDor.Document.Properties;
using BraneDor.SignaturePolicy;

namespace BraneDor.Document
{

	public static class DocumentExtensions
	{

		/// <summary>
		/// Accepts a sibling only when all of these hold: it has the same policy Id as doc; it is
		/// not already signed by a given signer; it matches each signer's commitments and timing
		/// rules in order; it fits signCertList; and it is not user-protected. Expects
		/// doc.SignaturePolicy to be non-null.
		/// </summary>
		public static DocumentCollection GetDocumetsWithSignaturePolicy(this IDocument doc, IEnumerable<string> signCertList, IEnumerable<ISigner> signers = null)
		{
			var rtn = new DocumentCollection();

			rtn.AllDocumentCount += 1;
			rtn.AllDocumentWithPolicy += 1;

			// Names containing '~' or '$S', and the source file itself, are dropped before
			// counting.
			foreach (string file in Directory
				.GetFiles(doc.File.DirectoryName, "*" + doc.File.Extension)
				.Where(p => !p.Contains("~") && !p.Contains("$S") && p != doc.File.FullName))
			{
				rtn.AllDocumentCount += 1;

				IDocument file_doc = null;
				try
				{
					file_doc = Factory.DocumentFactory.NewInstance(new FileInfo(file), false, true);

					if (file_doc.SignaturePolicy == null) { rtn.AllDocumentWithOutPolicy += 1; continue; }
					// Because && binds tighter than ||, a sibling counts as other-policy if its
					// policy Id differs, or if signers is non-empty and the sibling already has a
					// signature from one of those signers.
					if (doc.SignaturePolicy.Id != file_doc.SignaturePolicy.Id ||
						!signers.IsNullOrEmpty() &&
						file_doc.SignatureCollection.Any(o => signers.Any(s => s.Id == o.SignerId))) { rtn.AllDocumentWithOtherPolicy += 1; continue; }

					if (!signers.IsNullOrEmpty())
					{
						bool IsError = false;
						foreach (var signer in signers)
						{
							var signaturePolicy = file_doc.SignaturePolicy.SignerCollection.FirstOrDefault(o => o.Id == signer.Id);
							if (signaturePolicy == null || signer.CommitmentCollection.Count != signaturePolicy.CommitmentCollection.Count)
							{ IsError = true; break; }

							foreach (var commitment in signer.CommitmentCollection)
							{
								// Commitments are matched by position, so signer and policy must
								// list them in the same order.
								var index = signer.CommitmentCollection.IndexOf(commitment);
								var com = signaturePolicy.CommitmentCollection[index];

								if (!commitment.Text.ToLower().Equals(com.Text.ToLower()) ||
									commitment.CommitmentItemCollection.Count != com.CommitmentItemCollection.Count)
								{ IsError = true; break; }

								var commitmentItems = new List<ICommitmentItem>();
								// Null Drfo, Edrpou and SerialNumber values become empty strings,
								// so the case-insensitive comparison below never calls ToLower on
								// null.
								commitment.CommitmentItemCollection.ToList().ForEach(o =>
								{
									var ci = CommitmentItemFactory.NewInstance();
									ci.Drfo = o.Drfo != null ? o.Drfo : string.Empty;
									ci.Edrpou = o.Edrpou != null ? o.Edrpou : string.Empty;
									ci.SerialNumber = o.SerialNumber != null ? o.SerialNumber : string.Empty;
									commitmentItems.Add(ci);
								});

								var tmpCommitmentItems = new List<ICommitmentItem>();
								com.CommitmentItemCollection.ToList().ForEach(o =>
								{
									var ci = CommitmentItemFactory.NewInstance();
									ci.Drfo = o.Drfo != null ? o.Drfo : string.Empty;
									ci.Edrpou = o.Edrpou != null ? o.Edrpou : string.Empty;
									ci.SerialNumber = o.SerialNumber != null ? o.SerialNumber : string.Empty;
									tmpCommitmentItems.Add(ci);
								});

								// Every signer item needs a policy item whose three fields are
								// equal, ignoring case. Item order does not matter here, unlike
								// commitment order.
								IsError = !commitmentItems.All(ci => tmpCommitmentItems.Any(o => o.Drfo.ToLower().Equals(ci.Drfo.ToLower())
									&& o.Edrpou.ToLower().Equals(ci.Edrpou.ToLower())
									&& o.SerialNumber.ToLower().Equals(ci.SerialNumber.ToLower())));

								if (IsError) break;
							}

							if (IsError) break;


							// Only the date parts are compared, so both bounds are inclusive: a
							// NotBefore or NotAfter of today still passes.
							if (signaturePolicy.TimingAndSequence.AbsoluteInfo != null)
							{
								var dt = DateTime.Now;
								if (signaturePolicy.TimingAndSequence.AbsoluteInfo.NotBefore.Date > dt.Date ||
									signaturePolicy.TimingAndSequence.AbsoluteInfo.NotAfter.Date < dt.Date)
								{ IsError = true; break; }
							}

							if (signer.TimingAndSequence.RelationCollection.Count != signaturePolicy.TimingAndSequence.RelationCollection.Count)
							{ IsError = true; break; }

							// Relations are also matched by position, comparing the signer Id
							// ignoring case and the day and hour parts of MaxDelta.
							foreach (var relation in signer.TimingAndSequence.RelationCollection)
							{
								var index = signer.TimingAndSequence.RelationCollection.IndexOf(relation);
								var rel = signaturePolicy.TimingAndSequence.RelationCollection[index];

								if (!relation.SignerId.ToLower().Equals(rel.SignerId.ToLower())) { IsError = true; break; }
								if (relation.MaxDelta.DeltaDays != rel.MaxDelta.DeltaDays ||
									relation.MaxDelta.DeltaHours != rel.MaxDelta.DeltaHours)
								{ IsError = true; break; }
							}

							if (IsError) break;
						}

						if (IsError) { rtn.AllDocumentWithOtherPolicy += 1; continue; }
					}

					// When serials are given, doc needs at least one signature whose certificate
					// serial is listed, and the sibling must hold exactly as many signatures as
					// there are serials. For example, two serials and a sibling with three
					// signatures makes it other-policy.
					if (!signCertList.IsNullOrEmpty() &&
						(!doc.SignatureCollection.Any(o => signCertList.Any(cl => cl == o.Certificate.Serial)) ||
						file_doc.SignatureCollection.Count() != signCertList.Count()))
					{ rtn.AllDocumentWithOtherPolicy += 1; continue; }

					// A protected file that passed every policy check is counted as busy and left
					// out of the list.
					if (file_doc.IsProtected == Enum.EProtectStatus.UserProtect) { rtn.AllDocumentBusy += 1; continue; }

					rtn.AllDocumentWithPolicy += 1;
					rtn.DocumentFileInfos.Add(new FileInfo(file));

				}
				catch (IOException)
				{
					// An IOException while opening or checking counts the file as busy; any other
					// exception counts it as bad.
					rtn.AllDocumentBusy += 1;
				}
				catch (Exception)
				{
					rtn.AllDocumentBad += 1;
				}
				finally
				{
					// Also runs after each continue, so every opened sibling is closed.
					if (file_doc != null)
						file_doc.Close();
				}
			}

			return rtn;
		}

		/// <summary>
		/// Collects siblings that have no signature policy and are not user-protected. All other
		/// siblings are only counted: same policy Id as doc, a different policy, or protected
		/// without a policy.
		/// </summary>
		public static DocumentCollection GetDocumentsWithOutSignaturePolicy(this IDocument doc)
		{
			var rtn = new DocumentCollection();

			rtn.AllDocumentCount += 1;
			rtn.AllDocumentWithPolicy += 1;

			foreach (string file in Directory
				.GetFiles(doc.File.DirectoryName, "*" + doc.File.Extension)
				.Where(p => !p.Contains("~") && !p.Contains("$S") && p != doc.File.FullName))
			{
				rtn.AllDocumentCount += 1;

				IDocument file_doc = null;
				try
				{
					file_doc = Factory.DocumentFactory.NewInstance(new FileInfo(file), false, true);

					if (file_doc.SignaturePolicy == null &&
						file_doc.IsProtected != Enum.EProtectStatus.UserProtect)
					{
						rtn.AllDocumentWithOutPolicy += 1;
						rtn.DocumentFileInfos.Add(new FileInfo(file));
						continue;
					}

					// doc.SignaturePolicy is read only when the sibling has a policy, so in that
					// case it must be non-null.
					if (file_doc.SignaturePolicy != null && doc.SignaturePolicy.Id == file_doc.SignaturePolicy.Id)
					{
						rtn.AllDocumentWithPolicy += 1;
						continue;
					}

					if (file_doc.SignaturePolicy != null)
					{
						rtn.AllDocumentWithOtherPolicy += 1;
						continue;
					}

					// Reached only for a file that has no policy and is user-protected.
					if (file_doc.IsProtected == Enum.EProtectStatus.UserProtect)
					{
						rtn.AllDocumentBusy += 1;
						continue;
					}
				}
				catch (IOException)
				{
					rtn.AllDocumentBusy += 1;
				}
				catch (Exception)
				{
					rtn.AllDocumentBad += 1;
				}
				finally
				{
					if (file_doc != null)
						file_doc.Close();
				}
			}

			return rtn;
		}

		/// <summary>
		/// Builds "UA_" plus the second dash-separated part of the serial, or "UA_UNKNOWN" when
		/// there is no dash. It returns the bitmap named by the first string entry, in enumeration
		/// order, whose key begins that prefix; for example, "X-AB-1" gives "UA_AB", which a key
		/// "UA_A" also matches. Returns null when no key fits.
		/// </summary>
		static public Bitmap GetIssuerIcon(ResourceManager resourceManager, string issuerSerialNumber)
		{
			string[] keys = issuerSerialNumber.Split('-');
			var prefix = keys.Length < 2 ? "UA_UNKNOWN" : string.Format("UA_{0}", keys[1]);

			// Reads only the invariant-culture set, creating it if needed and not falling back to
			// parent cultures.
			var rss = resourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false);
			var de = rss.GetEnumerator();

			while (de.MoveNext())
				if (de.Value is string && prefix.StartsWith(de.Key.ToString()))
					return (Bitmap)resourceManager.GetObject((string)de.Value);

			return null;
		}

	}

}
