using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using BraneDor.Repository;
using BraneDor.Repository.Database;
using BraneDor.Repository.Database.Model;
using BraneDor.Repository.Factory;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Enum;
using BraneDor.SignaturePolicy.Factory;
using BraneDor.SignaturePolicyStorage.Properties;

namespace BraneDor.SignaturePolicyStorage
{
    /// <summary>
    /// Репозиторий для сущности "Политика подписи".
    /// Предоставляет доступ к хранилищу политик подписей.
    /// </summary>
    public class SignaturePolicyRepository
    {
        private readonly IDatabase _database;
        private List<EntityProperty> _propertyCollection;

        #region Constructors

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SignaturePolicyRepository"/>,
        /// используя настройки строки подключения в конфигурационном файле.
        /// </summary>
        public SignaturePolicyRepository()
        {
            _database = RepositoryFactory.NewInstance();
            FillPropertyCollection();
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса "Репозиторий для сущности Политика подписи".
        /// </summary>
        /// <param name="connectionString">Строка подключения.</param>
        public SignaturePolicyRepository(string connectionString)
        {
            _database = RepositoryFactory.NewInstance(connectionString);
            FillPropertyCollection();
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса "Репозиторий для сущности Политика подписи",
        /// используя переданные значения в качестве
        /// имени типа, имени сборки и строки подключения.
        /// </summary>
        /// <param name="databaseType">Имя типа.</param>
        /// <param name="assembly">Имя сборки.</param>
        /// <param name="connectionString">Строка подключения.</param>
        public SignaturePolicyRepository(string databaseType, string assembly, string connectionString)
        {
            _database = RepositoryFactory.NewInstance(databaseType, assembly, connectionString);
            FillPropertyCollection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Возвращает контекст данных для текущего репозитория 
        /// приведенный Интерфейсу (не для всех случаев).
        /// </summary>
        /// <value>Контекст данных.</value>
        public IDatabase DataContext
        {
            get { return _database; }
        }

        /// <summary>
        /// Коллекция политик подписей в формате словаря, где
        /// ключ - ID политики подписи, а значение - XML представление политики подписи.
        /// </summary>
        /// <value>Коллекция политик подписей.</value>
        public Dictionary<Guid, string> SignaturePolicyCollection
        {
            get
            {
                // ToDictionary throws if two stored records share a SignaturePolicyId, so the ids
                // are expected to be unique.
                return _database.SignaturePolicyRepository.FindAll().ToDictionary(k => k.SignaturePolicyId, v => v.SignaturePolicyXml);
            }
        }

        /// <summary>
        /// Возвращает коллекцию свойств сущности "Политика подписи" (ISignaturePolicyEntity).
        /// </summary>
        /// <value>Коллекция свойств.</value>
        public IEnumerable<EntityProperty> EntityPropertyCollection
        {
            get
            {
                // Исключим часть полей, в которые не нужно сохранять значения.

                if (_propertyCollection == null)
                {
                    return null;
                }

                // Drops the key, name, XML and hash columns, so Edit copies only the extra fields
                // and leaves the identifying values untouched. Both the short and the
                // Signature-prefixed names are excluded, as Add matches both.
                return (_propertyCollection.Where(o => o.Property.Name != "Id" && o.Property.Name != "PolicyId" && o.Property.Name != "Name" && o.Property.Name != "Xml" && o.Property.Name != "Hash"
                    && o.Property.Name != "SignaturePolicyId" && o.Property.Name != "SignaturePolicyName" && o.Property.Name != "SignaturePolicyXml" && o.Property.Name != "SignaturePolicyHash")).ToList();
            }
        }

        #endregion

        #region SignaturePolicy functions

        /// <summary>
        /// Поиск (доступ по индексу).
        /// </summary>
        /// <param name="index">Позиция сущности в таблице репозитория "Политика подписи" (ISignaturePolicyEntity).</param>
        /// <returns>Политика подписи.</returns>
        public ISignaturePolicy Find(int index)
        {
            // ToSignaturePolicy returns null for a missing record or unreadable XML, so callers
            // must check the result for null.
            return _database.SignaturePolicyRepository.Find(index).ToSignaturePolicy();
        }

        /// <summary>
        /// Поиск по ID.
        /// </summary>
        /// <param name="id">ID политики подписи.</param>
        /// <returns>Политика подписи.</returns>
        public ISignaturePolicy Find(Guid id)
        {
            // Gives null when no record has this id, and also when the stored XML cannot be
            // parsed.
            return _database.SignaturePolicyRepository.FirstOrDefault(o => o.SignaturePolicyId == id).ToSignaturePolicy();
        }

        /// <summary>
        /// Выполняет поиск всех сущностей "Политика подписи" (ISignaturePolicyEntity).
        /// </summary>
        /// <returns>Политики подписи.</returns>
        public IEnumerable<ISignaturePolicy> FindAll()
        {
            return _database.SignaturePolicyRepository.FindAll().Select(o => o.ToSignaturePolicy());
        }

        /// <summary>
        /// Выполняет поиск всех объектов, удовлетворяющих заданному предикату.
        /// </summary>
        /// <param name="predicate">Критерий отбора сущностей.</param>
        /// <returns>Политика подписи.</returns>
        public IEnumerable<ISignaturePolicy> FindAll(Expression<Func<ISignaturePolicy, bool>> predicate)
        {
            // Every record is loaded and parsed in memory before the predicate runs, so the filter
            // is never sent to the database. Records whose XML fails to parse show up here as null
            // items.
            return FindAll().AsQueryable().Where(predicate);
        }

        /// <summary>
        /// Выполняет поиск всех объектов, удовлетворяющих заданному предикату.
        /// </summary>
        /// <param name="predicate">Критерий отбора сущностей.</param>
        /// <returns>Политика подписи.</returns>
        public IQueryable<ISignaturePolicy> Where(Expression<Func<ISignaturePolicy, bool>> predicate)
        {
            return FindAll().AsQueryable().Where(predicate);
        }

        /// <summary>
        /// Проверяет, содержит ли коллекция элементы, удовлетворяющие указанному условию.
        /// </summary>
        /// <param name="predicate">Критерий отбора сущностей.</param>
        /// <returns>Признак.</returns>
        public bool Any(Expression<Func<ISignaturePolicy, bool>> predicate)
        {
            return FindAll().AsQueryable().Any(predicate);
        }

        /// <summary>
        /// Проверяет, все ли элементы коллекции удовлетворяют указанному условию.
        /// </summary>
        /// <param name="predicate">Критерий отбора сущностей.</param>
        /// <returns>Признак.</returns>
        public bool All(Expression<Func<ISignaturePolicy, bool>> predicate)
        {
            return FindAll().AsQueryable().All(predicate);
        }

        /// <summary>
        /// Позволяет получить первый объект коллекции.
        /// </summary>
        /// <returns>Политика подписи.</returns>
        public ISignaturePolicy First()
        {
            return _database.SignaturePolicyRepository.First().ToSignaturePolicy();
        }

        /// <summary>
        /// Позволяет получить первый объект коллекции,
        ///  который удовлетворяет указанному предикату.
        /// </summary>
        /// <param name="predicate">Критерий отбора сущностей.</param>
        /// <returns>Политика подписи.</returns>
        public ISignaturePolicy First(Expression<Func<ISignaturePolicy, bool>> predicate)
        {
            return FindAll().AsQueryable().First(predicate);
        }

        /// <summary>
        /// Позволяет получить первый объект коллекции или <see langword="default(ISignaturePolicy)"/>, если объекты коллекции отсутствуют.
        /// </summary>
        /// <returns>Политика подписи.</returns>
        public ISignaturePolicy FirstOrDefault()
        {
            return _database.SignaturePolicyRepository.FirstOrDefault().ToSignaturePolicy();
        }

        /// <summary>
        /// Позволяет получить первый объект коллекции,
        /// который удовлетворяет указанному предикату или
        /// <see langword="default(ISignaturePolicy)"/>, если таких объектов нет.
        /// </summary>
        /// <param name="predicate">Критерий отбора сущностей.</param>
        /// <returns>Политика подписи.</returns>
        public ISignaturePolicy FirstOrDefault(Expression<Func<ISignaturePolicy, bool>> predicate)
        {
            return FindAll().AsQueryable().FirstOrDefault(predicate);
        }

        /// <summary>
        /// Возвращает сохраненный хэш политики подписи.
        /// </summary>
        /// <param name="policy">Политика подписи.</param>
        /// <returns>хэш ЭП.</returns>
        public string SignaturePolicyHash(ISignaturePolicy policy)
        {
            // Both Guids are compared as lower-case strings, so the match ignores letter case in
            // the stored key.
            var search = _database.SignaturePolicyRepository.FirstOrDefault(o => o.SignaturePolicyId.ToString().ToLower() == policy.Id.ToString().ToLower());

            return search == null ? null : search.SignaturePolicyHash;
        }

        /// <summary>
        /// Удаление политики подписи по ID.
        /// </summary>
        /// <param name="id">ID политики подписи.</param>
        public void Remove(int id)
        {
            if (_database == null)
            {
                return;
            }

            _database.SignaturePolicyRepository.Remove(id);
            SaveChanges();
        }

        /// <summary>
        /// Удаление политики подписи.
        /// </summary>
        /// <param name="item">Политика подписи.</param>
        public void Remove(ISignaturePolicy item)
        {
            if (_database == null)
            {
                return;
            }

            // FindAll loads every record before matching, and entity stays null when nothing
            // matches.
            ISignaturePolicyEntity entity = _database.SignaturePolicyRepository.FindAll().FirstOrDefault(o => o.SignaturePolicyId.ToString().ToLower() == item.Id.ToString().ToLower());
            _database.SignaturePolicyRepository.Remove(entity);
            SaveChanges();
        }

        /// <summary>
        /// Удаление политики подписи.
        /// </summary>
        /// <param name="id">Id политики подписи.</param>
        public void Remove(Guid id)
        {
            ISignaturePolicyEntity entity = _database.SignaturePolicyRepository.FirstOrDefault(o => o.SignaturePolicyId == id);
            if (entity != null)
            {
                _database.SignaturePolicyRepository.Remove(entity);
                SaveChanges();
            }
        }

        /// <summary>
        /// Удаление политик подписи.
        /// </summary>
        /// <param name="predicate">Критерий отбора сущностей.</param>
        public void Remove(Expression<Func<ISignaturePolicy, bool>> predicate)
        {
            // The materialised list passes each match to Remove(ISignaturePolicy), which saves
            // after every item.
            FindAll(predicate).ToList().ForEach(Remove);
        }

        /// <summary>
        /// Добавляет элемент в репозиторий.
        /// </summary>
        /// <param name="item">Политика подписи.</param>
        public long Add(ISignaturePolicy item)
        {
            if (_database == null)
            {
                return 0;
            }

            var entityPropertyCollection = new List<EntityProperty>();
            // The stored column list from the last FillPropertyCollection drives which values are
            // written. Columns with no known name keep the value they were read with.
            foreach (var entityProperty in _propertyCollection)
            {
                var propertyName = entityProperty.Property.Name;
                object propertyValue = null;

                switch (propertyName)
                {
                    case "PolicyId":
                    case "SignaturePolicyId":
                        propertyValue = item.Id;
                        break;
                    case "Name":
                    case "SignaturePolicyName":
                        propertyValue = item.Name;
                        break;
                    case "Xml":
                    case "SignaturePolicyXml":
                        propertyValue = item.ToXml();
                        break;
                    case "Hash":
                    case "SignaturePolicyHash":
                        propertyValue = item.GetHash();
                        break;
                    default:
                        propertyValue = entityProperty.Value;
                        break;
                }

                // A fresh EntityProperty is built for each column so the cached collection is not
                // changed by this item's values.
                var tmp = new EntityProperty(entityProperty.Property) {Value = propertyValue};
                entityPropertyCollection.Add(tmp);
            }

            // Create an entity for the current repository.
            var entity = _database.SignaturePolicyRepository.Create(entityPropertyCollection);

            _database.SignaturePolicyRepository.Add(entity);
            SaveChanges();
            // Reloads the column list after saving, because the cached default values may have
            // changed.
            FillPropertyCollection();

            // This is the database key given after SaveChanges, not the policy Guid.
            return entity.Id;
        }

        /// <summary>
        /// Изменяет сущность репозитория.
        /// </summary>
        /// <param name="item">Политика подписи.</param>
        public void Edit(ISignaturePolicy item)
        {
            var entity = _database.SignaturePolicyRepository.FindAll().FirstOrDefault(o => o.SignaturePolicyId == item.Id);
            if (entity == null)
            {
                return;
            }

            // The extra fields come from EntityPropertyCollection; the name, XML and hash from
            // item, as in Set.
            _database.SignaturePolicyRepository.Edit(entity, EntityPropertyCollection);
            entity.SignaturePolicyName = item.Name;
            entity.SignaturePolicyXml = item.ToXml();
            entity.SignaturePolicyHash = item.GetHash();
            SaveChanges();
            FillPropertyCollection();
        }

        /// <summary>
        /// Сохраняет все изменения в контексте базы данных.
        /// </summary>
        public void SaveChanges()
        {
            if (_database == null)
            {
                return;
            }

            _database.SignaturePolicyRepository.SaveChanges();
        }

        /// <summary>
        /// Get default SignaturePolicy
        /// </summary>
        /// <returns></returns>
        public static ISignaturePolicy GetDefaulSignaturePolicy()
        {
            var policy = SignaturePolicyFactory.NewInstance();
            policy.DateOfIssue = new DateTime(2014, 01, 01);
            policy.FieldOfApplication = Properties.SignaturePolicyRepository.PrivateLetters_Info;
            // A fixed Guid, so every call builds a policy with the same Id and Set on a second
            // call reports it as existing.
            policy.Id = new Guid("DEEEE3B0-1199-4607-ABA1-4A1386DD5EE8");
            policy.Uri = "";
            policy.PolicyIssuerName = Properties.SignaturePolicyRepository.NorriRo_Name;
            policy.Description = Properties.SignaturePolicyRepository.DemoSignature_Info;
            policy.Name = Properties.SignaturePolicyRepository.DemoSignature;

            var signatureLabel = SignatureLabelFactory.NewInstance();
            signatureLabel.Id = "13";
            signatureLabel.Name = "labelBottom";
            signatureLabel.Position = ESignatureLabelPosition.Top;
            signatureLabel.Type = ESignatureLabelType.Pdf;
            signatureLabel.Background.Type = ESignatureLabelBackground.Color;
            signatureLabel.Background.Value = "Gainsboro";
            policy.LabelCollection.Add(signatureLabel);

            var labelLine = SignatureLabelLineFactory.NewInstance();
            labelLine.Name = "1";
            labelLine.Alignment = "Center";
            labelLine.Font.Name = "Times New Roman";
            labelLine.Font.Size = "14";
            labelLine.Font.Style = "Bold";
            labelLine.Font.Color = "Blue";
            labelLine.Template = "%%" + SignatureLabelReplace.CommitmentText + "%%";
            signatureLabel.AddLine(labelLine);

            labelLine = SignatureLabelLineFactory.NewInstance();
            labelLine.Name = "2";
            labelLine.Alignment = "Near";
            labelLine.Font.Name = "Arial";
            labelLine.Font.Size = "11";
            labelLine.Font.Style = "Italic";
            labelLine.Font.Color = "MediumBlue";
            labelLine.Template = "Підписано: %%" + SignatureLabelReplace.CertificateCommonName + "%%";
            signatureLabel.AddLine(labelLine);

            labelLine = SignatureLabelLineFactory.NewInstance();
            labelLine.Name = "3";
            labelLine.Alignment = "Near";
            labelLine.Font.Name = "Tahoma";
            labelLine.Font.Size = "9";
            labelLine.Font.Style = "Italic";
            labelLine.Font.Color = "MediumBlue";
            labelLine.Template = "Код ДРФО: %%" + SignatureLabelReplace.CertificateDrfo + "%%";
            signatureLabel.AddLine(labelLine);

            labelLine = SignatureLabelLineFactory.NewInstance();
            labelLine.Name = "4";
            labelLine.Alignment = "Near";
            labelLine.Font.Name = "Tahoma";
            labelLine.Font.Size = "9";
            labelLine.Font.Style = "Italic";
            labelLine.Font.Color = "MediumBlue";
            labelLine.Template = "Код ЕДРПОУ: %%" + SignatureLabelReplace.CertificateEdrpou + "%%";
            signatureLabel.AddLine(labelLine);

            labelLine = SignatureLabelLineFactory.NewInstance();
            labelLine.Name = "5";
            labelLine.Alignment = "Near";
            labelLine.Font.Name = "Arial";
            labelLine.Font.Size = "4";
            labelLine.Font.Style = "Regular";
            labelLine.Font.Color = "Black";
            labelLine.Template = string.Empty;
            signatureLabel.AddLine(labelLine);

            labelLine = SignatureLabelLineFactory.NewInstance();
            labelLine.Name = "6";
            labelLine.Alignment = "Far";
            labelLine.Font.Name = "Arial";
            labelLine.Font.Size = "9";
            labelLine.Font.Style = "Underline";
            labelLine.Font.Color = "Green";
            labelLine.Template = "Час підпису: %%" + SignatureLabelReplace.CertificateDateTime + "%%";
            signatureLabel.AddLine(labelLine);

            // set indentY
            var fillY = 1;
            // The small bitmap is only there to read the vertical DPI used to turn font sizes into
            // label units.
            using (var graphics = Graphics.FromImage(new Bitmap(10, 10)))
            {
                foreach (var commLabelLine in signatureLabel.Lines)
                {
                    commLabelLine.IndentX = 1;
                    commLabelLine.IndentY = fillY;
                    // Converts the font size from points to the label's units. With size 14 and
                    // DpiY 96, 14*2.54/96*10 = 3.70, which rounds to 4.
                    fillY += (int) Math.Round(int.Parse(commLabelLine.Font.Size) * 2.54 / graphics.DpiY * 10);
                    // The first line gets a 7-unit gap and the rest get 3. For six lines at 96
                    // DPI, the sizes 14,11,9,9,4,9 add 4,3,2,2,1,2 and the gaps add 7+3*5=22, so
                    // fillY = 1+14+22 = 37.
                    fillY += signatureLabel.Lines.ToList().IndexOf(commLabelLine)==0?7:3;
                }
            }
            // A 2-unit bottom margin below the last line.
            fillY += 2;

            // location
            signatureLabel.Sheet = ESignatureLabelSheet.Custom;
            signatureLabel.Location.LeftLowX = 7;
            signatureLabel.Location.RightUpperX = 110;
            signatureLabel.Location.LeftLowY = 5;
            // The label height follows the lines. With fillY 39 the top edge is 44, which is 39
            // above the bottom edge at 5.
            signatureLabel.Location.RightUpperY = fillY + 5;

            // set signer
            var signerPolicyProvider = SignerFactory.NewInstance();
            // The signer points back to its policy, and the policy gets the signer only at the
            // end.
            signerPolicyProvider.SignaturePolicy = policy;
            signerPolicyProvider.Mandatory = true;
            signerPolicyProvider.Id = "SignerP1";
            signerPolicyProvider.MaxCount = 1;
            signerPolicyProvider.Role = ESignPolicyRole.PS;
            signerPolicyProvider.SignType = ESignType.Personal;
            signerPolicyProvider.GroupName = Properties.SignaturePolicyRepository.DemoSignature;
            signerPolicyProvider.Deleted = ESignPolicyDeleted.TechAdmin;
            // The signer shares the same label collection instance with the policy, not a copy.
            signerPolicyProvider.LabelCollection = policy.LabelCollection;

            var commitment = CommitmentFactory.NewInstance();
            commitment.Text = Properties.SignaturePolicyRepository.DemoSignature;
            commitment.Semantic = Properties.SignaturePolicyRepository.PrivateSignature_Info;

            signerPolicyProvider.CommitmentCollection.Add(commitment);

            policy.SignerCollection.Add(signerPolicyProvider);

            return policy;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Заполняет коллекцию свойств.
        /// </summary>
        private void FillPropertyCollection()
        {
            _propertyCollection = new List<EntityProperty>();
            _propertyCollection.AddRange(_database.SignaturePolicyRepository.GetEntityProperties().ToList());
        }

        #endregion

        #region Old methods

        /// <summary>
        /// Возвращает все найденные политики подписи из репозитория.
        /// </summary>
        /// <returns>
        /// Collections.Dictionary.
        /// Ключ - Id политики подписи в репозитории;
        /// значение - политика подписи.
        /// </returns>
        public Dictionary<long, ISignaturePolicy> GetAll()
        {
            // The key is the database row Id. ToDictionary throws on duplicate keys, and
            // unparsable rows give null values.
            return _database.SignaturePolicyRepository.FindAll().ToDictionary(k => k.Id, v => v.ToSignaturePolicy());
        }

        /// <summary>
        /// Сохраняет элемент репозитория.
        /// </summary>
        public void Set(ISignaturePolicy value)
        {
            var id = value.Id;
            if (Exists(id))
            {
                // Adding a duplicate is refused, so Load fails for a file whose policy Id is
                // already stored.
                throw new Exception(string.Format("SignaturePolicy {0} alredy exists.", id));
            }

            // Passing null makes an empty entity, and the four identifying columns are then set by
            // hand, unlike in Add.
            var item = _database.SignaturePolicyRepository.Create(null);
            item.SignaturePolicyId = id;
            item.SignaturePolicyName = value.Name;
            item.SignaturePolicyXml = value.ToXml();
            item.SignaturePolicyHash = value.GetHash();

            _database.SignaturePolicyRepository.Add(item);
            _database.SignaturePolicyRepository.SaveChanges();
        }

        /// <summary>
        /// Проверка на существующий элемент репозитория.
        /// </summary>
        public bool Exists(Guid id)
        {
            return _database.SignaturePolicyRepository.Any(o => o.SignaturePolicyId == id);
        }

        /// <summary>
        /// Создает политику подписи с новым ИД.
        /// </summary>
        public ISignaturePolicy Create()
        {
            return Create(Guid.NewGuid());
        }

        /// <summary>
        /// Создает политику подписи с указанным ИД.
        /// </summary>
        public ISignaturePolicy Create(Guid id)
        {
            var item = SignaturePolicyFactory.NewInstance();
            item.Id = id;
            return item;
        }

        /// <summary>
        /// Сохраняет элемент репозитория в указанный файл.
        /// </summary>
        public void Save(FileInfo file, Guid id)
        {
            var item = Find(id);
            if (item == null)
            {
                throw new Exception(string.Format("SignaturePolicy {0} is not found.", id));
            }

            item.Save(file);
        }

        /// <summary>
        /// Загружает политику подписи из файла и добавляет ее в репозиторий.
        /// </summary>
        public ISignaturePolicy Load(FileInfo file)
        {
            // The file is parsed first, so a bad file throws before anything is written.
            var item = SignaturePolicyFactory.NewInstance(file);
            Set(item);
            return item;
        }

        #endregion
    }

    internal static class SignaturePolicyExtensions
    {
        /// <summary>
        /// Преобразует ISignaturePolicyEntity в ISignaturePolicy.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static ISignaturePolicy ToSignaturePolicy(this ISignaturePolicyEntity value)
        {
            // Parse old xml

            if (value != null)
            {
                // A stored value of "1" is a marker that is replaced in memory with a built-in
                // sample policy XML before parsing.
                if (value.SignaturePolicyXml == "1")
                {
                    value.SignaturePolicyXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<SignaturePolicy xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" Version=""1.0"">
  <SignPolicyInfo>
    <DateOfIssue>0001-01-01T00:00:00</DateOfIssue>
    <PolicyIssuerName>ТОВ «Зразок»</PolicyIssuerName>
    <FieldOfApplication>тест галузь</FieldOfApplication>
    <Name>TEST_Рахунок-фактура</Name>
    <Description>Політика «Рахунок-фактура»тест опис</Description>
    <PolicyIdentifier>
      <ObjectIdentifier>2b2c1478-c1c9-4383-9a34-8d5e26fee9e9</ObjectIdentifier>
      <spUri />
    </PolicyIdentifier>
  </SignPolicyInfo>
  <SignPolicyDigest />
  <Signer id=""SignerP1"" deleted=""AuthorOnly"" mandatory=""true"" role=""PS"" groupname=""тест-група Петренко"">
    <SignType>Personal</SignType>
    <Commitment text=""ВИКОНАВЕЦЬ"" semantic=""Авторство контента даних та його схвалення.Підписування означає, що підписувач є автором документа або його розділу, який підготовлений в рамках певного бізнес-процесу "" Email=""qwerty@mail.example"">
      <CommitmentItem serialnumber=""7CF85A114A8661B1040000008CC607007AF40900"">Петренко</CommitmentItem>
    </Commitment>
    <TimingAndSequence />
	<Labels>
	<string>12</string>
	<string>13</string>
	</Labels>
  </Signer>
  <Label id=""12"" name=""labelnameButtom"" position=""Buttom"">
	<Body>Підписано Buttom:
	%%commitmenttext%%
	%%certificatecommonname%%</Body>
  </Label>
  <Label id=""13"" name=""labelnameTop"" position=""Top"">	
  <Body>Підписано Top:	
  %%certificateserial%%	
  %%certificatetimestamp%%</Body>
  </Label>
</SignaturePolicy>";
                }

                try
                {
                    // Any parse failure gives null instead of an exception, so broken records look
                    // the same as missing ones.
                    return value == null ? null : SignaturePolicyFactory.NewInstance(value.SignaturePolicyXml);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }
    }
}
