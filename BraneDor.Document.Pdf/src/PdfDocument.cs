#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using BraneDor.Certificate;
using BraneDor.Certificate.Factory;
using BraneDor.Configuration;
using BraneDor.Core;
using BraneDor.Crypto;
using BraneDor.Document.Enum;
using BraneDor.Document.Pdf;
using BraneDor.Encription;
using BraneDor.Exceptions;
using BraneDor.Licensing;
using BraneDor.Signature;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Enum;
using BraneDor.SignaturePolicy.Factory;
using iTextSharp.text.pdf;
using PdfSignature = BraneDor.Document.Pdf.PdfSignature;

#endregion

namespace BraneDor.Document
{
  [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
  /// <summary>
  /// Class that provides read/write access to Pdf documents
  /// </summary>
  public class PdfDocument : DocumentCore
  {
    #region Fileds

    /// <summary>
    /// Document format
    /// </summary>
    private const string Extension = ".pdf";

    private const string PolicyGuid = "81F922C2-21A9-43E1-B19A-72CD40080C5F";

    private readonly int _currentSignatureVersion = new PdfSignature().CurrentVersion;

    private BraneDorPdfReader _parent;

    private FileInfo _file;
    private string _fileName;

    #endregion

    #region Properties

    /// <summary>
    /// The version of the signature
    /// </summary>
    /// <value>The version of the signature.</value>
    public override int CurrentSignatureVersion
    {
      get { return _currentSignatureVersion; }
    }

    /// <summary>
    /// Gets the type of the document.
    /// </summary>
    /// <value>The type of the document.</value>
    public override EDocumentType DocumentType
    {
      get { return EDocumentType.Pdf; }
    }

    /// <summary>
    /// Gets or sets the file.
    /// </summary>
    /// <value>The file.</value>
    public override FileInfo File
    {
      get { return _file ?? new FileInfo(_fileName); }
      protected set { _file = value; }
    }

    /// <summary>
    ///Получить родительский объект
    /// </summary>
    /// <value>The parent.</value>
    public override object Parent
    {
      get { return _parent; }
    }

    /// <summary>
    ///Is document opened (Открыт ли файл)
    /// </summary>
    /// <value><c>true</c> if this instance is opened; otherwise, <c>false</c>.</value>
    public override bool IsOpened
    {
      get { return _parent != null; }
      set { }
    }

    /// <summary>
    /// Получить или установить статус файла (модифицирован, нетмодифицирован)
    /// </summary>
    /// <value><c>true</c> if this instance is modified; otherwise, <c>false</c>.</value>
    public override bool IsModified
    {
      get { return false; }
      set { }
    }

    #endregion

    /// <summary>
    /// Проверить, является ли файл защищенным. (Is file protected.)
    /// </summary>
    /// <returns>statusProtected</returns>
    public override EProtectStatus IsProtected
    {
      get
      {
        bool isEncrypted = _parent.IsEncrypted();

        if (isEncrypted && !SignatureCollection.Any())
        {
          try
          {
            using (var reader = new PdfReader(_parent.File.FullName, Encoding.ASCII.GetBytes(Password)))
            {
              reader.Close();
              return EProtectStatus.Passed;
            }
          }
          catch
          {
            return EProtectStatus.NeedPassword;
          }
        }

        if (!isEncrypted)
          return EProtectStatus.UnProtected;

        return EProtectStatus.Passed;
      }
    }

      #region Init collection of document

      /// <summary>
      /// Инициализация Pdf-документа (Inicialization object)
      /// </summary>
      /// <param name="file">file name of document</param>
      /// <param name="paralel"></param>
      /// <param name="withOutCryptoService"></param>
      private void Init(FileInfo file, bool paralel = false, bool withOutCryptoService = false)
      {
          File = file;

          Open();

          try
          {
              if (!withOutCryptoService)
                  InitCryptoService();

              LegalStatus = EDocumentLegalStatus.NoLegal;

              IsFinal = false;

              SetPacketMode(paralel);
          }
          catch (Exception)
          {
              if (_parent != null)
                  Close();

              throw;
          }
      }

    /// <summary>
    /// Инициализация объекта коллекций. (Initializing objects of collections.)
    /// </summary>
    private void InitCollections()
    {
      ICryptoService service = null;
      try
      {
        service = GetCryptoService();

        SignatureDictionary = _parent.GetSignatureCollection();

        SetSignaturePolicy(_parent.GetSignaturePolicy());

        if (SignatureDictionary.Count > 0 && SignaturePolicy == null)
        {
          SetSignaturePolicy(
            new KeyValuePair<ISignaturePolicy, IReference>(GenerateSignaturePolicy(),
                                                               null));
        }

        IsEncryption = _parent.IsEncryption();

        Configuration = _parent.GetConfig() ?? new Config();

        Manifest.ClearReferences();
      }
      finally
      {
        FreeCryptoService(service);
      }
    }

    private ISigner GenerateSigner(string signerId, string commitment, ISignaturePolicy policy)
    {
      var result = SignerFactory.NewInstance();
      result.SignaturePolicy = policy;
      result.Mandatory = false;
      result.Id = signerId;
      result.Role = ESignPolicyRole.PS;
      result.SignType = ESignType.Single;
      result.GroupName = "";
      result.Deleted = ESignPolicyDeleted.Show;
      var commitmentInfo = CommitmentFactory.NewInstance();
      commitmentInfo.Text = commitment;
      commitmentInfo.Semantic = "";
      result.CommitmentCollection.Add(commitmentInfo);

      return result;
    }

    private ISignaturePolicy GenerateSignaturePolicy()
    {
      var result = SignaturePolicyFactory.NewInstance();
      result.DateOfIssue = new DateTime(2014, 1, 1);
      result.FieldOfApplication = "";
      result.Id = Guid.Parse(PolicyGuid);
      result.Uri = "";
      result.PolicyIssuerName = "";
      result.Description = "";
      result.Name = "";

      var label = SignatureLabelFactory.NewInstance();
      label.Id = "12";
      label.Name = "labelBottom";
      label.Position = ESignatureLabelPosition.Buttom;
      label.Background.ShowIssuerLogo = true;
      label.Type = ESignatureLabelType.Office;
      label.Location.LeftLowX = 1;
      label.Location.LeftLowY = 1 + result.SignerCollection.Count * 100;
      label.Location.RightUpperX = 100;
      label.Location.RightUpperY = 100 + result.SignerCollection.Count * 100;
      var labelLine = label.AddNewLine();
      labelLine.Template = "Підписано %%" + SignatureLabelReplace.SignerCertificatePublicKeyAlias +
                         "%%Дата підписання: %%" + SignatureLabelReplace.CurrentDate + "%%";
      labelLine.IndentY = 50;
      labelLine.Font.Color = "Red";
      labelLine.Font.Size = "14";
      result.LabelCollection.Add(label);

      foreach (var p in SignatureCollection)
      {
        string name = p.SignerId.StartsWith("Signature-") ? p.SignerId.Substring(10) : p.SignerId;
        result.SignerCollection.Add(GenerateSigner(name, p.Commitment, result));
      }
        {
            var signerClone = GenerateSigner("SignerP" + (result.SignerCollection.Count + 1), "ПІДПИСУЮ", result);
            signerClone.LabelCollection = result.LabelCollection;
            result.SignerCollection.Add(signerClone);

            return result;
        }
    }

    #endregion

    /// <summary>
    /// Возвращает новый объект формата (Returns a new object format)
    /// </summary>
    /// <param name="value">File of type: FileInfo</param>
    /// <param name="paralel"></param>
    /// <param name="withOutCryptoService"></param>
    /// <returns>new format object, if type not or wrong filename is null</returns>
    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    public override IDocument NewInstance(object value, bool paralel = false, bool withOutCryptoService = false)
    {
      if (!(value is FileInfo) || (value as FileInfo).Extension.ToLower() != Extension)
        return null;

      var document = new PdfDocument();
      document.Init((FileInfo) value, paralel, withOutCryptoService);

      return document;
    }

    /// <summary>
    /// Получение Маннифеста
    /// </summary>
    /// <param name="service"></param>
    /// <exception cref="OperationNotSupportedException"/>
    /// <param name="oldHash"></param>
    protected override void GetManifest(ICryptoService service, bool oldHash = false)
    {
      throw new OperationNotSupportedException();
    }

    /// <summary>
    /// Получить коллекцию ссылок без учета: DocumentReference
    /// </summary>
    /// <param name="service"></param>
    /// <returns></returns>
    /// <exception cref="OperationNotSupportedException"/>
    protected override IEnumerable<IReference> GetBaseReferenceCollection(ICryptoService service)
    {
      throw new OperationNotSupportedException();
    }

    /// <summary>
    /// Задать хеш-значения фоновых рисунков
    /// </summary>
    /// <param name="service"></param>
    /// <param name="items"></param>
    /// <exception cref="OperationNotSupportedException"/>
    protected override void SetLabelsBackgroundImageHash(ICryptoService service, Dictionary<string, byte[]> items)
    {
      throw new OperationNotSupportedException();
    }

    /// <summary>
    /// Mark as final (Пометить документ как окончательный)
    /// </summary>
    /// <param name="final">if set to <c>true</c> [final].</param>
    public override void MarkAsFinal(bool final)
    {
    }

    /// <summary>
    /// Append changes
    /// </summary>
    /// <exception cref="OperationNotSupportedException"/>                   
    public override void AppendChanges()
    {
      throw new OperationNotSupportedException();
    }

    /// <summary>
    /// Проверяет файлы на сопоставимость редакций.
    /// </summary>
    /// <returns></returns>
    protected override bool CheckCompatibilityMode()
    {
      return true;
    }

    /// <summary>
    /// Добавление водных знаков
    /// </summary>
    /// <param name="text">Текст водного знака.</param>
    protected override void AddWaterMarkInDocument(string text)
    {
      try
      {
        _parent.AddWatermark(text);
      }
      finally
      {
        Open();
      }
    }

    /// <summary>
    /// Удаление водных знаков
    /// </summary>
    protected override void DeleteWaterMarkFromDocument()
    {
      try
      {
        _parent.DeleteWaterMark();
      }
      finally
      {
        Open();
      }
    }
    
    /// <summary>
    /// Перемещает старую подпись в Revision.
    /// </summary>
    /// <exception cref="OperationNotSupportedException"/>   
    public override void MoveOldSignature()
    {
      throw new OperationNotSupportedException();
    }

    /// <summary>
    /// Открыть документ (Open document)
    /// </summary>
    /// <param name="fileName">File name of PDF document</param>
    /// <exception cref="System.IO.FileNotFoundException"/>
    /// <exception cref="InvalidFileTypeException"/>
    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    public override void Open(string fileName = "")
    {
      try
      {
        if (!fileName.IsNullOrEmpty())
          _file = new FileInfo(fileName);

        if (File == null || !File.Exists)
          throw new System.IO.FileNotFoundException(File == null ? String.Empty : File.FullName);

        if (File.Extension.ToLower() != Extension)
          throw new InvalidFileTypeException(File.FullName);

        _fileName = File.FullName;
        _parent = new BraneDorPdfReader(File, Password);
      }
      finally
      {
        _file = null;
      }

      LegalStatus = EDocumentLegalStatus.NoLegal;

      InitCollections();
    }

    /// <summary>
    /// Закрыть документ (Close document)
    /// </summary>
    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    public override void Close()
    {
      LegalStatus = EDocumentLegalStatus.NoLegal;

      _parent.Close();
      _parent.Dispose();
      _parent = null;
    }

    /// <summary>
    /// Save to current file
    /// </summary>
    public override void Save()
    {
      _parent.Save();
    }

    /// <summary>
    /// Задание профайла
    /// </summary>
    /// <param name="config"></param>
    protected override void SetConfig(Config config)
    {
      FileInfo temp = null;
      try
      {
        temp = _parent.SetConfig(config);

        if (temp == null)
          return;

        FileInfo current = _parent.File;

        _parent.Close();
        temp.CopyTo(current.FullName, true);

        _parent = new BraneDorPdfReader(current, Password);
      }
      finally
      {
        if (temp != null && temp.Exists)
          temp.Delete();
      }
    }

    /// <summary>
    /// Удаление профайла
    /// </summary>
    protected override void RemoveConfig()
    {
      FileInfo temp = null;
      try
      {
        temp = _parent.RemoveConfig();

        if (temp == null)
          return;

        FileInfo current = _parent.File;

        _parent.Close();
        temp.CopyTo(current.FullName, true);

        _parent = new BraneDorPdfReader(current, Password);
      }
      finally
      {
        if (temp != null && temp.Exists)
          temp.Delete();
      }
    }

    /// <summary>
    /// Добавить CustomXmlPart.
    /// Добавить своств в документ
    /// </summary>
    /// <param name="xml">The XML.</param>
    /// <exception cref="OperationNotSupportedException"/>
    protected override void AddCustomXmlPart(string xml)
    {
      throw new OperationNotSupportedException();
    }

    /// <summary>
    /// Задать шаблон со скрытым файлом
    /// </summary>
    /// <param name="signaturePolicy"></param>
    /// <param name="service"></param>
    protected override IReference SetSignaturePolicy(ISignaturePolicy signaturePolicy, ICryptoService service)
    {
      FileInfo temp = null;
      try
      {
        temp = _parent.SetSignaturePolicy(signaturePolicy);

        if (temp == null)
          return null;

        FileInfo current = _parent.File;

        _parent.Close();
        temp.CopyTo(current.FullName, true);

        _parent = new BraneDorPdfReader(current, Password);
      }
      finally
      {
        if (temp != null && temp.Exists)
          temp.Delete();
      }

      return null;
    }

    /// <summary>
    /// Удалить файл в котором находится шаблон
    /// </summary>
    protected override void RemoveSignaturePolicy()
    {
      FileInfo temp = null;
      try
      {
        temp = _parent.RemoveSignaturePolicy();

        if (temp == null)
          return;

        FileInfo current = _parent.File;

        _parent.Close();
        temp.CopyTo(current.FullName, true);

        _parent = new BraneDorPdfReader(current, Password);
      }
      finally
      {
        if (temp != null && temp.Exists)
          temp.Delete();
      }
    }

    /// <summary>
    /// Использовать расположение по умолчанию
    /// </summary>
    /// <returns></returns>
    protected override int GetSignaturePolicyFileCount()
    {
      return 1;
    }

    /// <summary>
    /// Подпись документа
    /// </summary>
    /// <param name="keyParameters">подпись должна соответствовать открытому ключу сертификата</param>
    /// <param name="signer">Запись полей</param>
    /// <param name="commitment">Запись полей</param>
    /// <param name="licenseIndex">Work with license</param>
    /// <param name="clearLabel">Если истина, то надпись удаляется.</param>
    /// <param name="backGroundImage">фоновый рисунок</param>
    /// <param name="comment">Комментарий к подписи</param>
    /// <param name="goodLicense">Reset license</param>
    /// <param name="paralel">Признак параллельной подписи</param>
    /// <returns>результат операции</returns>
    public override bool Sign(ICryptoKeyParameters keyParameters, ISigner signer, ICommitment commitment, ref int licenseIndex, bool clearLabel, byte[] backGroundImage = null, string comment = null, ReceiveGoodLicenseDelegate goodLicense = null, bool paralel = false)
    {
        SigningEvent(new SignatureEventArgs(signer, null));

        ICryptoService service = null;
      try
      {
        service = GetCryptoService();

        int count;
        if (!IsSignable(keyParameters, signer, commitment, false, out count))
          return false;

        var signConfig = new BraneDorPdfReader.SignConfig
                           {
                             Certificate = service.GetCertificate(keyParameters).ToBytes(),
                             Comment = comment,
                             SignerId = signer.Id,
                             SignerCount = count,
                             MaxSignerCount = signer.MaxCount,
                             Commitment = commitment.Text,
                             SignTime = DateTime.Now
                           };

        var pdfHash = _parent.GetHash(service, signConfig, 
          signer.LabelCollection.FirstOrDefault(x => x.Type == ESignatureLabelType.Office),
          commitment, ref licenseIndex, SignaturePolicy, 
          clearLabel, 
          backGroundImage, 
          keyParameters, 
          goodLicense);

        var path = _parent.File.FullName;

        _parent.Close();


        System.IO.File.Delete(path);
        System.IO.File.WriteAllBytes(path, signConfig.Body);

        _parent = new BraneDorPdfReader(new FileInfo(path), Password);
        SignatureDictionary = _parent.GetSignatureCollection();
        return true;
      }
      finally
      {
        FreeCryptoService(service);
      }
    }

    /// <summary>
    /// Пересчёт электронной подписи на момент signDate и её добавление в документ
    /// </summary>
    /// <param name="certificate">сертификат, которым подписывается документ</param>
    /// <param name="comment">комментарий</param>
    /// <param name="signatureParameters">параметры подписи</param>
    /// <param name="xmlToSign"></param>
    /// <param name="signXml">signXml</param>
    /// <param name="signDate">Дата подписи документа.</param>
    /// <param name="hash">Hash.</param>
    /// <param name="signer">подписант для которого форировать поля</param>
    /// <param name="commitment">Добавляемый коммитмент</param>
    /// <param name="clearLabel">признак сброса лейблов</param>
    /// <param name="backGroundImage"></param>
    protected override void SignBefore(byte[] certificate, string comment, ISignatureParameters signatureParameters,
      out string xmlToSign, out string signXml, out byte[] hash, out DateTime signDate, ISigner signer, ICommitment commitment, 
        bool clearLabel, byte[] backGroundImage = null)
    {
      ICryptoService service = null;
      try
      {
        service = GetCryptoService();

        int count;

        var certificateInfo = CertificateFactory.NewInstance(certificate);
        if (!IsSignable(certificateInfo, signer, commitment, false, out count))
        {
          xmlToSign = null;
          signXml = null;
          hash = null;
          signDate = DateTime.MinValue;
          return;
        }
        signDate = DateTime.Now;
        var signConfig = new BraneDorPdfReader.SignConfig
        {
          Certificate = certificate,
          Comment = comment,
          SignerId = signer.Id,
          SignerCount = count,
          MaxSignerCount = signer.MaxCount,
          Commitment = commitment.Text,
          SignTime = signDate
        };

        int k = 0;

        hash = _parent.GetHash(service, signConfig, signer.LabelCollection.FirstOrDefault(x => x.Type == ESignatureLabelType.Office),
          commitment, ref k, SignaturePolicy, clearLabel, backGroundImage);

        xmlToSign = null;
        signXml = signConfig.Serialize();
      }
      finally
      {
        FreeCryptoService(service);
      }
      return;
    }

    /// <summary>
    /// Прикладепляем подпись
    /// </summary>
    /// <param name="signXml">Обертка сериализованная</param>
    /// <param name="xmlToSign">Данные сохранены для верификации</param>
    /// <param name="hash">Хеш подписи</param>
    /// <param name="signatureData">Данные подписи</param>
    /// <param name="verifyLicense">Проверка лицензии</param>
    /// <param name="signDate">Дата подписи</param>
    /// <returns>
    /// -1 - Ошибки нет
    /// </returns>
    public override long SignAfter(string signXml, string xmlToSign, byte[] hash, byte[] signatureData, VerifyLicenseDelegate verifyLicense, out DateTime signDate)
    {
      ICryptoService service = null;
      try
      {
        service = GetCryptoService();

        var config = signXml.Deserialize<BraneDorPdfReader.SignConfig>();

        ICertificateInfo cert;
        TimeStamp ts;
        service.VerifyHash(hash, signatureData, out cert, out ts);

        if (!cert.ToBytes().SequenceEqual(config.Certificate))
          throw new Exception("Invalid certificate");

        signDate = ts.Time;

        int licenseIndex = 0;
        if (verifyLicense != null ? verifyLicense(cert, ts) == -2 : !BraneDor.Core.Utilities.Factory<BraneDor.Core.Service.Interface.ILicenseProxy>.Singleton.ValidLicense(cert.Serial, cert.EdrpouCode, cert.DrfoCode, ts.Time, SignaturePolicy, null, ref licenseIndex))
          throw new LicenseException("Valid license not found") { DrfoCode = cert.DrfoCode, EdrpouCode = cert.EdrpouCode, Serial = cert.Serial, TimeStamp = ts.Time };

        BraneDorPdfReader.AddSignature(new FileInfo(config.TempFile), hash, signatureData);

        var path = _parent.File.FullName;
        _parent.Dispose();
        for (var i = 0; i < 3; i++)
        {
          try
          {
            System.IO.File.Copy(config.TempFile, path, true);
            System.IO.File.Delete(config.TempFile);
            break;
          }
          catch (Exception ex)
          {
            if (i == 2)
            {
              Open(path);
              throw;
            }
            
            Logger.WriteFatalException("Magic Loop " + i, ex);

            Thread.Sleep(500 + (500 * i));
          }
        }
        Open(path);
        return -1;
      }
      finally
      {
        FreeCryptoService(service);
      }
    }
      
      public override long SignAfter(string signXml, string xmlToSign, byte[] hash, byte[] signatureData, byte[] backGroundImage, VerifyLicenseDelegate verifyLicense, out DateTime signDate)
      {
         return SignAfter(signXml, xmlToSign, hash, signatureData, verifyLicense, out signDate);
      }

    /// <summary>
    /// Верификация документа.
    /// </summary>
    /// <param name="signer">Ожидаемый подписант.</param>
    /// <returns>Результат верификации документа</returns>
    public override DocumentVerifyResult Validate(ISigner signer)
    {
      var signature = GetSignature(signer);

      var documentVerifyResult = new DocumentVerifyResult
                                                       {
                                                         DocumentStateException = null,
                                                         SignaturePolicy = SignaturePolicy,
                                                         Exception = null,
                                                         DocumentStatus = EDocumentLegalStatus.NoLegal
                                                       };

      ICryptoService service = null;
      var isLegal = false;
      try
      {
        isLegal = ValidateSignatureVersion(signature);

        service = GetCryptoService();

        ICertificateInfo certificate;
        TimeStamp timeStamp;

        _parent.VerifySignature(service, signer, out certificate, out timeStamp);

        if (timeStamp.IsStampAvaliable)
          certificate.TimeStamp = timeStamp.Time;

        // Проверка пройдена
        var signatureVerifyResult = new SignatureVerifyResult(ESignatureStatus.Legal, signature, certificate, DateTime.Now, null);

        documentVerifyResult.SignatureVerifyCollection.Add(signatureVerifyResult);
      }
      catch (Exception ex)
      {
        Logger.WriteError("Validate " + ex);
       
        documentVerifyResult.Exception = ex;
        documentVerifyResult.DocumentStateException = ex.Message;
        documentVerifyResult.DocumentStatus = isLegal ? EDocumentLegalStatus.Illegal : EDocumentLegalStatus.NoLegal;
        var signatureVerifyResult = new SignatureVerifyResult(isLegal ? ESignatureStatus.Illegal : ESignatureStatus.Exception, signature, null, DateTime.Now, ex);

        documentVerifyResult.SignatureVerifyCollection.Add(signatureVerifyResult);
      }
      finally
      {
        FreeCryptoService(service);
      }

      return documentVerifyResult;
    }

    /// <summary>
    /// Добавляет объект ISignature в коллекцию SignatureDictionary.
    /// </summary>
    /// <param name="signature"></param>
    /// <param name="service"></param>
    /// <exception cref="InvalidSignatureTypeException">Ожидался тип объекта PdfSignature</exception>
    protected override void AddSignature(ISignature signature, ICryptoService service)
    {
      if (!(signature is PdfSignature))
        throw new InvalidSignatureTypeException("Expected PdfDocumetSignature type.");
    }

    /// <summary>
    /// Удаляет объект ISignature в коллекции SignatureDictionary.
    /// </summary>
    /// <param name="signature"></param>
    /// <param name="signer"></param>
    protected override void RemoveSignature(ISignature signature, ISigner signer)
    {
      FileInfo temp = null;
      try
      {
        temp = _parent.RemoveSignature(signature);

        if (temp == null)
          return;

        FileInfo current = _parent.File;

        _parent.Close();
        temp.CopyTo(current.FullName, true);

        _parent = new BraneDorPdfReader(current, Password);
      }
      finally
      {
        if (temp != null && temp.Exists)
          temp.Delete();
      }

      SignatureDictionary = _parent.GetSignatureCollection();
      Configuration = _parent.GetConfig() ?? new Config();
    }

    /// <summary>
    /// Очистить коллекцию подписей в документе.
    /// </summary>
    public override void ClearSignatureCollection()
    {
      FileInfo temp = null;
      try
      {
        temp = _parent.ClearSignatureCollection();

        if (temp == null)
          return;

        FileInfo current = _parent.File;

        _parent.Close();
        temp.CopyTo(current.FullName, true);

        _parent = new BraneDorPdfReader(current, Password);
      }
      finally
      {
        if (temp != null && temp.Exists)
          temp.Delete();
      }

      SignatureDictionary = _parent.GetSignatureCollection();
      Configuration = _parent.GetConfig() ?? new Config();
    }

    /// <summary>
    /// Отобразить надписи в документе.
    /// </summary>
    protected override void InsertLabels()
    {
    }

    /// <summary>
    /// Добавление надписей в документ
    /// </summary>
    /// <param name="certificateInfo">сертификат</param>
    /// <param name="signer">Информация о записи</param>
    /// <param name="comment">Комментарий</param>
    /// <param name="commitment">Информация о коммитменте</param>
    /// <param name="backGroundImage"></param>
    protected override void AddLabels(ICertificateInfo certificateInfo, ISigner signer, ICommitment commitment, string comment, byte[] backGroundImage = null)
    {
    }

    /// <summary>
    /// Provider text labels
    /// </summary>
    /// <param name="service"></param>
    /// <returns></returns>
    protected override bool CheckTextLabel(ICryptoService service)
    {
      return true;
    }

    /// <summary>
    /// The signatures xml.
    /// </summary>
    protected override Dictionary<Uri, XmlDocument> GetSignaturesXml()
    {
      return new Dictionary<Uri, XmlDocument>();
    }

    /// <summary>
    /// Get image data for each label from policy.
    /// </summary>
    protected override IEnumerable<Tuple<Uri, string, byte[]>> GetOriginalBackgroundLabelList()
    {
      throw new OperationNotSupportedException();
    }

    /// <summary>
    /// Remove all labels of signature policy
    /// </summary>
    protected override void RemoveLabels(ISignaturePolicy policy)
    {
    }

    #region IEncryptionDocument

    /// <summary>
    /// Gets the encryption.
    /// </summary>
    public override Encryption GetEncryption()
    {
      return _parent.GetEncryption();
    }

    /// <summary>
    /// Документ поддерживает шифрование
    /// </summary>
    /// <value></value>
    public override bool IsProtectable
    {
      get { return true; }
    }

    /// <summary>
    /// Установить пароль
    /// </summary>
    /// <param name="password">The password.</param>
    protected override void Protect(string password)
    {
      FileInfo temp = null;
      try
      {
        temp = _parent.Protect(password);

        if (temp == null)
          return;
        
        FileInfo current = _parent.File;

        _parent.Close();
        temp.CopyTo(current.FullName, true);

        _parent = new BraneDorPdfReader(current, Password);
      }
      finally
      {
        if (temp != null && temp.Exists)
          temp.Delete();
      }
    }

    /// <summary>
    /// Удалить пароль
    /// </summary>
    /// <param name="password">The password.</param>
    /// <returns></returns>
    protected override bool UnProtect(string password)
    {
      FileInfo temp = null;
      try
      {
        try
        {
          temp = _parent.UnProtect();

          if (temp == null)
            return false;

          FileInfo current = _parent.File;

          _parent.Close();
          temp.CopyTo(current.FullName, true);

          _parent = new BraneDorPdfReader(current, Password);
        }
        catch
        {
          return false;
        }
      }
      finally
      {
        if (temp != null && temp.Exists)
          temp.Delete();
      }
      return true;
    }

    /// <summary>
    /// Документ зашифрован
    /// </summary>
    /// <value></value>
    protected override bool IsProtect()
    {
      return false;
    }
    #endregion
  }
}
