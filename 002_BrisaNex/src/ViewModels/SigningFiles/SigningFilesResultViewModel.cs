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
            var item = Repository.GetRepositoryItem<Tuple<List<string>, string, SignTypeEnum>>(ShellViewModel.RepositoryKey).Value;
            var key = ShellViewModel.PrivateKey;
            SeparateCatalog = item.Item2;
            if (item.Item3 == SignTypeEnum.Asice)
            {
                var first = item.Item1[0];
                var container = Path.Combine(OutputFolder(first), Path.GetFileNameWithoutExtension(first) + ".asice");
                return new[] { Run(container, () => Signed(container, AsicHelper.SignAsice(item.Item1, container, key, Logger))) };
            }

            return item.Item1.Select(path => Run(path, () =>
            {
                var folder = OutputFolder(path);
                var name = Path.GetFileName(path);
                switch (item.Item3)
                {
                    case SignTypeEnum.Asics:
                        var container = Path.Combine(folder, name + ".asics");
                        return Signed(container, AsicHelper.SignAsics(path, container, key, Logger));
                    case SignTypeEnum.Xml:
                        var xml = Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + ".signed.xml");
                        return Signed(xml, AsicHelper.SignXml(path, xml, key, Logger));
                    default:
                        var signature = Path.Combine(folder, name + ".p7s");
                        var data = File.ReadAllBytes(path);
                        var result = item.Item3 == SignTypeEnum.Outer ? CryptoCore.Instance.SignExternal(data, key) : CryptoCore.Instance.SignInternal(data, key);
                        if (string.IsNullOrEmpty(result.ErrKey))
                            File.WriteAllBytes(signature, result.Value);
                        return Row(signature, result.ErrKey, result.ErrMessage, "Sign", FileState.Signed);
                }
            }));
        }

        private static VerifySignedFileModel Signed<T>(string path, OperationResult<T> result)
        {
            return Row(path, result.ErrKey, result.ErrMessage, "Sign", FileState.Signed);
        }
    }
}
