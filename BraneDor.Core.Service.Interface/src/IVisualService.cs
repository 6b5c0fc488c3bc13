using BraneDor.Certificate;
using BraneDor.Crypto;
using BraneDor.Document;
using BraneDor.Signature;
using BraneDor.SignaturePolicy;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Action run by the add/replace signature window for the chosen key parameters; status carries
    /// extra data such as the certificate when signing.
    /// </summary>
    public delegate bool SignatureAction(ICryptoKeyParameters config, object status);

    /// <summary>
    /// Сервис для работы с интерфейсом
    /// </summary>
    public interface IVisualService
    {
        #region Message

        DialogResult ShowMessage(string text, object parent = null);
        DialogResult ShowMessage(string msg, string title, object parent = null);
        DialogResult ShowMessage(string text, string caption, MessageBoxIcon icon, object parent = null);
        DialogResult ShowMessage(string text, string caption, MessageBoxIcon icon, MessageBoxButtons mbButtons, object parent = null);
        /// <summary>
        /// The abort, retry and ignore strings are the texts shown on those three buttons.
        /// </summary>
        DialogResult ShowMessage(string text, string caption, MessageBoxIcon icon, string abort, string retry, string ignore, object parent = null);
        DialogResult ShowMessage(string text, string caption, MessageBoxIcon icon, MessageBoxButtons mbButtons, MessageBoxDefaultButton defaultButton, object parent = null);
        bool ShowExceptionMessage(string exceptionMessage);

        #endregion

        void ShowAbout();
        /// <summary>
        /// Returns the dialog result so callers can tell whether the user confirmed or cancelled
        /// signing.
        /// </summary>
        DialogResult ShowSignForm(object ribbonViewModel, ISigner signer);
        /// <summary>
        /// Same as the single-document form, but driven by a batch signing configuration.
        /// </summary>
        DialogResult ShowSignForm(object ribbonViewModel, ISigner signer, ManySignConfig manySign);
        void ShowHelp(string topic = null);

        /// <summary>
        /// wasButtonPressed tells whether the panel is opened by the user from the ribbon;
        /// documentOrWorkbook is the raw office object matching isDocWord.
        /// </summary>
        void ShowSignPanel(IDocument document, object ribbonViewModel, object documentOrWorkbook, bool isDocWord, bool wasButtonPressed);

        void RefreshSignPanel(IDocument document, object ribbonViewModel);
        void ShowFeedBackForm();

        void ShowCertificateForm();

        void ShowLicenseForm();

        void ShowPolicyManagerForm(IDocument document);

        void ShowSettingsBraneDor(object ribbonViewModel);

        void ShowSelectCryptoService();

        void ShowImageManagerForm();

        void ShowSettingsDocument();

        /// <summary>
        /// Returns the identifier of the chosen policy as a string.
        /// </summary>
        string ShowSetDocumentPolicy();

        /// <summary>
        /// A null isStamp leaves the choice between signature and stamp open; the result is the key
        /// parameters picked for deletion.
        /// </summary>
        ICryptoKeyParameters ShowDeleteForm(object ribbonViewModel, bool? isStamp);


        /// <summary>
        /// Выполняет показ формы
        /// </summary>
        /// <param name="dialog">Вызываемая форма</param>
        DialogResult ShowModal(object dialog);

        /// <summary>
        /// The arguments prefill the mail form before it is shown.
        /// </summary>
        void ShowSendSignedDocForm(string to, string subj, string body, string attachPath);

        void ShowEmailWindow(string documentPath, ISignaturePolicy policy);

        /// <summary>
        /// Показывает окно подписания документа
        /// </summary>
        /// <param name="ribbonViewModel">Лента</param>
        /// <param name="signer">Настройки подписчика</param>
        /// <param name="stampSigner">Настройки печати</param>
        /// <param name="listToSign">Конфигурация для массового подписания</param>
        /// <returns>Статус подписания</returns>
        DialogResult ShowSignStampWindow(object ribbonViewModel, ISigner signer, ISigner stampSigner, ManySignConfig listToSign = null);

        /// <summary>
        /// Выполняет показ окна для создания конфигурации массового подписания для того чтобы подписывать все документы оджной подписью
        /// </summary>
        /// <param name="ribbonViewModel">Лента</param>
        /// <param name="signer">Настройки подписчика</param>
        /// <param name="signerStamp">Настройки подписчика печати</param>
        /// <param name="signs">Список подписей к документу</param>
        ManySignConfig ShowManySignWindow(object ribbonViewModel, ISigner signer, ISigner signerStamp, List<ISignature> signs);

        /// <summary>
        /// Выполняет показ окна для создания конфигурации массового проставления политик
        /// </summary>
        /// <param name="ribbonViewModel">Лента</param>
        ManySignConfig ShowManyPolicyWindow(object ribbonViewModel);

        /// <summary>
        /// Выполняет показ окна добавления/замены подписей
        /// </summary>
        /// <param name="ribbonViewModel">Модель представления ленты</param>
        /// <param name="signatureAction">Определённое действие подписи</param>
        /// <param name="caption">Заголовок диалогового окна</param>
        /// <param name="status">Также сертификат в случае подписи документа</param>
        /// <param name="isStamp">Признак печати (только для config)</param>
        void ShowActionSignWindow(object ribbonViewModel, SignatureAction signatureAction, string caption, object status, ActionType actionType, bool? isStamp = null);

        /// <summary>
        /// Выполняет показ формы окна шифрования документа
        /// </summary>
        /// <param name="ribbonViewModel">Модель представления ленты</param>
        Tuple<List<ICertificateInfo>, bool> ShowEncryptWindow(object ribbonViewModel);
    }
}
