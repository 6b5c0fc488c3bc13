/*
 * Names every page the shell can show; a page sets its own value as SenderView and the one to open
 * as ReceiverView before publishing itself.
 */
namespace BrisaNex.ViewModels.Base
{
    /// <summary>
    /// Страницы оболочки: отправитель и получатель при переходе
    /// </summary>
    public enum ViewPageType
    {
        /// <summary>
        /// Default is the first member, so it is what SenderView and ReceiverView hold until a
        /// page's constructor sets them.
        /// </summary>
        Default,
        NavigationPanelView,
        ReadPrivateKeyView,
        PreviewCertificatesView,
        EncryptionFilesView,
        EncryptionFilesChoiceCertsView,
        EncryptionFilesResultView,
        DecryptionView,
        DecryptionFilesResultView,
        DecryptAndSignVerificationView,
        DecryptAndSignVerificationResultView,
        SigningFilesView,
        SigningFilesTypeView,
        SigningFilesResultView,
        VerifySignedFilesView,
        VerifySignedFilesResultView,
        VerifyCertificateView,
        ReviewCertificateView,
        SenderInfoView,
        GetHashView,
        GetHashResultView,
        GenKeyView,
        GenKeyCertParamsView,
        GenKeyPrivateKeyParamsView,
        GenKeyResultView,
        ExportPrivateKeyView,
        ChangePrivatePasswordView,
        DeletePrivatePasswordView,
        ConfigurationMainView
    }
}
