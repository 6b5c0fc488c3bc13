/*
 * Signs the chosen files and builds one result row per output. Load reads the tuple the type page
 * stored: the file list, the output folder and the signature kind. It signs with
 * ShellViewModel.PrivateKey and hands each output path and signing call to the base class's Run.
 * Written saves the signed bytes and builds the row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure.Asic;
using BrisaNex.Models.SigningFiles;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewsHelpers.AdditionalClasses;

namespace BrisaNex.ViewModels.SigningFiles
{
    /// <summary>
    /// Signs the files with the private key: Inner (data inside) and Outer (detached) give
    /// name.p7s, Asics one container name.asics a file, Asice one container of all the files,
    /// Xml a XAdES signature inside each XML document.
    /// </summary>
    public class SigningFilesResultViewModel : ResultViewModelBase
    {
        public SigningFilesResultViewModel()
        {
            SenderView = ViewPageType.SigningFilesResultView;
        }

        protected override IEnumerable<VerifySignedFileModel> Load()
        {
            // Item1 holds the files, Item2 the separate folder (copied into SeparateCatalog) and
            // Item3 the kind of signature.
            var item = Repository.GetRepositoryItem<Tuple<List<string>, string, SignTypeEnum>>(ShellViewModel.RepositoryKey).Value;
            var key = ShellViewModel.PrivateKey;
            SeparateCatalog = item.Item2;
            // One container for all files, named after the first file: a.pdf and b.doc give
            // a.asice in a.pdf's output folder, so the list needs at least one file.
            if (item.Item3 == SignTypeEnum.Asice)
            {
                var first = item.Item1[0];
                var container = Path.Combine(OutputFolder(first), Path.GetFileNameWithoutExtension(first) + ".asice");
                return new[] { Run(container, () => Written(container, AsicHelper.SignAsice(item.Item1, key))) };
            }

            // Select is lazy, so each file is signed only when the caller enumerates the rows.
            return item.Item1.Select(path => Run(path, () =>
            {
                var folder = OutputFolder(path);
                var name = Path.GetFileName(path);
                switch (item.Item3)
                {
                    case SignTypeEnum.Asics:
                        var container = Path.Combine(folder, name + ".asics");
                        return Written(container, AsicHelper.SignAsics(path, key));
                    case SignTypeEnum.Xml:
                        // report.xml becomes report.signed.xml.
                        var xml = Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + ".signed.xml");
                        return Written(xml, AsicHelper.SignXml(path, key));
                    // Every kind not matched above, Inner included, lands here, and only Outer
                    // takes SignExternal; a.pdf gives a.pdf.p7s.
                    default:
                        var signature = Path.Combine(folder, name + ".p7s");
                        var data = File.ReadAllBytes(path);
                        return Written(signature, item.Item3 == SignTypeEnum.Outer ? CryptoCore.Instance.SignExternal(data, key) : CryptoCore.Instance.SignInternal(data, key));
                }
            }));
        }

        /// <summary>
        /// The signed file written to its path, or the error's row.
        /// </summary>
        private static VerifySignedFileModel Written(string path, OperationResult<byte[]> result)
        {
            // The file is written only when ErrKey is empty; on error the row is still built for
            // the same path with the error key and message.
            if (string.IsNullOrEmpty(result.ErrKey))
                File.WriteAllBytes(path, result.Value);
            return Row(path, result.ErrKey, result.ErrMessage, "Sign", FileState.Signed);
        }
    }
}
