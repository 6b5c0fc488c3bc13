#pragma warning disable 1591

namespace BrisaNex.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrisaNex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Київ.
        /// </summary>
        internal static string AA {
            get {
                return ResourceManager.GetString("AA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Вінницька область.
        /// </summary>
        internal static string AB {
            get {
                return ResourceManager.GetString("AB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Волинська область.
        /// </summary>
        internal static string AC {
            get {
                return ResourceManager.GetString("AC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Дніпропетровська область.
        /// </summary>
        internal static string AE {
            get {
                return ResourceManager.GetString("AE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Донецька область.
        /// </summary>
        internal static string AH {
            get {
                return ResourceManager.GetString("AH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Київська область.
        /// </summary>
        internal static string AI {
            get {
                return ResourceManager.GetString("AI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Автономна Республіка Крим.
        /// </summary>
        internal static string AK {
            get {
                return ResourceManager.GetString("AK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Житомирська область.
        /// </summary>
        internal static string AM {
            get {
                return ResourceManager.GetString("AM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Закарпатська область.
        /// </summary>
        internal static string AO {
            get {
                return ResourceManager.GetString("AO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Запорізька область.
        /// </summary>
        internal static string AP {
            get {
                return ResourceManager.GetString("AP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Івано-Франківська область.
        /// </summary>
        internal static string AT {
            get {
                return ResourceManager.GetString("AT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Харківська область.
        /// </summary>
        internal static string AX {
            get {
                return ResourceManager.GetString("AX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Доступ до шляху.
        /// </summary>
        internal static string AccessToPath {
            get {
                return ResourceManager.GetString("AccessToPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Кіровоградська область.
        /// </summary>
        internal static string BA {
            get {
                return ResourceManager.GetString("BA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Луганська область.
        /// </summary>
        internal static string BB {
            get {
                return ResourceManager.GetString("BB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Львівська область.
        /// </summary>
        internal static string BC {
            get {
                return ResourceManager.GetString("BC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Миколаївська область.
        /// </summary>
        internal static string BE {
            get {
                return ResourceManager.GetString("BE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Одеська область.
        /// </summary>
        internal static string BH {
            get {
                return ResourceManager.GetString("BH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Полтавська область.
        /// </summary>
        internal static string BI {
            get {
                return ResourceManager.GetString("BI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Рівненська область.
        /// </summary>
        internal static string BK {
            get {
                return ResourceManager.GetString("BK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сумська область.
        /// </summary>
        internal static string BM {
            get {
                return ResourceManager.GetString("BM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Тернопільська область.
        /// </summary>
        internal static string BO {
            get {
                return ResourceManager.GetString("BO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Херсонська область.
        /// </summary>
        internal static string BT {
            get {
                return ResourceManager.GetString("BT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Хмельницька область.
        /// </summary>
        internal static string BX {
            get {
                return ResourceManager.GetString("BX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невірний ідентифікатор модуля.
        /// </summary>
        internal static string BadModuleID {
            get {
                return ResourceManager.GetString("BadModuleID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OCSP-сервер повідомив, що сертифікат недійсний.
        /// </summary>
        internal static string BadStatusByOCSP {
            get {
                return ResourceManager.GetString("BadStatusByOCSP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to BrisaNex працює в області сповіщень.
        /// </summary>
        internal static string BalloonTipText {
            get {
                return ResourceManager.GetString("BalloonTipText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to біт.
        /// </summary>
        internal static string Bit {
            get {
                return ResourceManager.GetString("Bit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Черкаська область.
        /// </summary>
        internal static string CA {
            get {
                return ResourceManager.GetString("CA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Чернігівська область.
        /// </summary>
        internal static string CB {
            get {
                return ResourceManager.GetString("CB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Чернівецька область.
        /// </summary>
        internal static string CE {
            get {
                return ResourceManager.GetString("CE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Севастополь.
        /// </summary>
        internal static string CH {
            get {
                return ResourceManager.GetString("CH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не вдалося перевірити список відкликаних сертифікатів.
        /// </summary>
        internal static string CRLVerificationFailed {
            get {
                return ResourceManager.GetString("CRLVerificationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Скасовано користувачем..
        /// </summary>
        internal static string CanceledByUser {
            get {
                return ResourceManager.GetString("CanceledByUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Термін дії сертифіката закінчився.
        /// </summary>
        internal static string CerExpired {
            get {
                return ResourceManager.GetString("CerExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікат не знайдено.
        /// </summary>
        internal static string CerNotFound {
            get {
                return ResourceManager.GetString("CerNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікат відкликано.
        /// </summary>
        internal static string CerRevoked {
            get {
                return ResourceManager.GetString("CerRevoked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ланцюжок сертифікатів недійсний.
        /// </summary>
        internal static string CertChainInvalid {
            get {
                return ResourceManager.GetString("CertChainInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OCSP-серверу невідомий цей сертифікат.
        /// </summary>
        internal static string CertNotFoundByOCSP {
            get {
                return ResourceManager.GetString("CertNotFoundByOCSP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Підпис перевірено.
        /// </summary>
        internal static string Checked {
            get {
                return ResourceManager.GetString("Checked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ініціалізація криптографічної бібліотеки....
        /// </summary>
        internal static string CtyptoLibraryInit {
            get {
                return ResourceManager.GetString("CtyptoLibraryInit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ДСТУ 4145-2002.
        /// </summary>
        internal static string DSTU41452002 {
            get {
                return ResourceManager.GetString("DSTU41452002", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to дані операції втрачено.
        /// </summary>
        internal static string DataLeakage {
            get {
                return ResourceManager.GetString("DataLeakage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Розшифровано.
        /// </summary>
        internal static string Decrypted {
            get {
                return ResourceManager.GetString("Decrypted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to заборонено..
        /// </summary>
        internal static string Deny {
            get {
                return ResourceManager.GetString("Deny", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Каталог не знайдено:.
        /// </summary>
        internal static string DirectoryNotFound {
            get {
                return ResourceManager.GetString("DirectoryNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ДРФО.
        /// </summary>
        internal static string Drfo {
            get {
                return ResourceManager.GetString("Drfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ЄДРПОУ.
        /// </summary>
        internal static string Edrpou {
            get {
                return ResourceManager.GetString("Edrpou", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Електронна пошта.
        /// </summary>
        internal static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Зашифровано.
        /// </summary>
        internal static string Encrypted {
            get {
                return ResourceManager.GetString("Encrypted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Підписано та зашифровано.
        /// </summary>
        internal static string EncryptedWithSign {
            get {
                return ResourceManager.GetString("EncryptedWithSign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Англійська.
        /// </summary>
        internal static string English {
            get {
                return ResourceManager.GetString("English", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Помилка.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не знайдено файл даних зовнішнього підпису.
        /// </summary>
        internal static string ExternalSignNotFound {
            get {
                return ResourceManager.GetString("ExternalSignNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ім'я файлу.
        /// </summary>
        internal static string FileName {
            get {
                return ResourceManager.GetString("FileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Геш обчислено.
        /// </summary>
        internal static string GettingHash {
            get {
                return ResourceManager.GetString("GettingHash", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сервер надіслав некоректну відповідь.
        /// </summary>
        internal static string HTTP_BadResponce {
            get {
                return ResourceManager.GetString("HTTP_BadResponce", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не вдалося надіслати запит на сервер.
        /// </summary>
        internal static string HTTP_SendError {
            get {
                return ResourceManager.GetString("HTTP_SendError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Геш (HEX).
        /// </summary>
        internal static string Hash {
            get {
                return ResourceManager.GetString("Hash", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Геш (Base64).
        /// </summary>
        internal static string HashBase64 {
            get {
                return ResourceManager.GetString("HashBase64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обробляється.
        /// </summary>
        internal static string InProgress {
            get {
                return ResourceManager.GetString("InProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невірно заповнено поля.
        /// </summary>
        internal static string IncorrectFields {
            get {
                return ResourceManager.GetString("IncorrectFields", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Виконується криптографічна операція. Нову операцію можна почати лише після її завершення, тому програму буде закрито..
        /// </summary>
        internal static string InfoExecutedOperation {
            get {
                return ResourceManager.GetString("InfoExecutedOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Інформація.
        /// </summary>
        internal static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Внутрішній підпис.
        /// </summary>
        internal static string InnerSign {
            get {
                return ResourceManager.GetString("InnerSign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Файл не містить даних для обробки.
        /// </summary>
        internal static string InvalidArgsFile {
            get {
                return ResourceManager.GetString("InvalidArgsFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to мережеві шляхи (UNC) не підтримуються.
        /// </summary>
        internal static string InvalidPathUNC {
            get {
                return ResourceManager.GetString("InvalidPathUNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Введіть пароль до особистого ключа.
        /// </summary>
        internal static string MSG1 {
            get {
                return ResourceManager.GetString("MSG1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Операцію не виконано. .
        /// </summary>
        internal static string MSG11 {
            get {
                return ResourceManager.GetString("MSG11", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невірний каталог для запису ключів. .
        /// </summary>
        internal static string MSG15 {
            get {
                return ResourceManager.GetString("MSG15", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не вдалося відкрити особистий ключ.
        /// </summary>
        internal static string MSG2 {
            get {
                return ResourceManager.GetString("MSG2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не вказано адресу сервера.
        /// </summary>
        internal static string MSG23 {
            get {
                return ResourceManager.GetString("MSG23", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не знайдено сертифікат центру сертифікації ключів.
        /// </summary>
        internal static string MSG24 {
            get {
                return ResourceManager.GetString("MSG24", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Дані не підписано.
        /// </summary>
        internal static string MSG27 {
            get {
                return ResourceManager.GetString("MSG27", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невірний формат файлу.
        /// </summary>
        internal static string MSG28 {
            get {
                return ResourceManager.GetString("MSG28", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невірний пароль до особистого ключа.
        /// </summary>
        internal static string MSG3 {
            get {
                return ResourceManager.GetString("MSG3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Встановлено останню версію програми.
        /// </summary>
        internal static string MSG34 {
            get {
                return ResourceManager.GetString("MSG34", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Поточну операцію буде перервано. Продовжити?.
        /// </summary>
        internal static string MSG50 {
            get {
                return ResourceManager.GetString("MSG50", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to пароль і його підтвердження не збігаються.
        /// </summary>
        internal static string MSG51 {
            get {
                return ResourceManager.GetString("MSG51", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Файл.
        /// </summary>
        internal static string MSG52_1 {
            get {
                return ResourceManager.GetString("MSG52_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to уже є в каталозі.
        /// </summary>
        internal static string MSG52_2 {
            get {
                return ResourceManager.GetString("MSG52_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Замінити його.
        /// </summary>
        internal static string MSG52_3 {
            get {
                return ResourceManager.GetString("MSG52_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Файл {0} уже є в каталозі {1}. Оберіть інше місце для ключа..
        /// </summary>
        internal static string MSG52_4 {
            get {
                return ResourceManager.GetString("MSG52_4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Особистий ключ записано:.
        /// </summary>
        internal static string MSG54 {
            get {
                return ResourceManager.GetString("MSG54", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Запит на сертифікат шифрування записано:.
        /// </summary>
        internal static string MSG55 {
            get {
                return ResourceManager.GetString("MSG55", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Запит на сертифікат підпису записано:.
        /// </summary>
        internal static string MSG56 {
            get {
                return ResourceManager.GetString("MSG56", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікат не пройшов перевірку.
        /// </summary>
        internal static string MSG7 {
            get {
                return ResourceManager.GetString("MSG7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не вдалося перевірити сертифікат.
        /// </summary>
        internal static string MSG8 {
            get {
                return ResourceManager.GetString("MSG8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Термін дії сертифіката закінчився або ще не настав.
        /// </summary>
        internal static string MSG9 {
            get {
                return ResourceManager.GetString("MSG9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Носій {0} ({1}) недоступний. Вставте носій і повторіть спробу..
        /// </summary>
        internal static string NeedReadablyDrive {
            get {
                return ResourceManager.GetString("NeedReadablyDrive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to не введено пароль.
        /// </summary>
        internal static string NeedWritePass {
            get {
                return ResourceManager.GetString("NeedWritePass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ні.
        /// </summary>
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Оберіть носій, з якого треба видалити ключ.
        /// </summary>
        internal static string NoSelectDeleteKey {
            get {
                return ResourceManager.GetString("NoSelectDeleteKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Оберіть носій для запису ключа.
        /// </summary>
        internal static string NoSelectDiskDrive {
            get {
                return ResourceManager.GetString("NoSelectDiskDrive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Немає чинного списку відкликаних сертифікатів.
        /// </summary>
        internal static string NoValidCRLPresent {
            get {
                return ResourceManager.GetString("NoValidCRLPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Підпис не пройшов перевірку.
        /// </summary>
        internal static string NotChecked {
            get {
                return ResourceManager.GetString("NotChecked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не обрано каталог.
        /// </summary>
        internal static string NotChooseCatalog {
            get {
                return ResourceManager.GetString("NotChooseCatalog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to не обрано.
        /// </summary>
        internal static string NotChose {
            get {
                return ResourceManager.GetString("NotChose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не розшифровано.
        /// </summary>
        internal static string NotDecrypted {
            get {
                return ResourceManager.GetString("NotDecrypted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не зашифровано.
        /// </summary>
        internal static string NotEncrypted {
            get {
                return ResourceManager.GetString("NotEncrypted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Геш не обчислено.
        /// </summary>
        internal static string NotGettingHash {
            get {
                return ResourceManager.GetString("NotGettingHash", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не підписано.
        /// </summary>
        internal static string NotSigned {
            get {
                return ResourceManager.GetString("NotSigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не знайдено сертифікат OCSP-сервера.
        /// </summary>
        internal static string OCSPServerCertNotFound {
            get {
                return ResourceManager.GetString("OCSPServerCertNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Оберіть каталог.
        /// </summary>
        internal static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Операцію виконано успішно.
        /// </summary>
        internal static string OperationSuccess {
            get {
                return ResourceManager.GetString("OperationSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Недостатньо пам'яті для обробки файлу..
        /// </summary>
        internal static string OutOfMemoryException {
            get {
                return ResourceManager.GetString("OutOfMemoryException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Зовнішній підпис.
        /// </summary>
        internal static string OuterSign {
            get {
                return ResourceManager.GetString("OuterSign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Шлях.
        /// </summary>
        internal static string Path {
            get {
                return ResourceManager.GetString("Path", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікати шифрування.
        /// </summary>
        internal static string PreviewCertificatesComboBoxTypeItem1 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxTypeItem1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікати підпису.
        /// </summary>
        internal static string PreviewCertificatesComboBoxTypeItem2 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxTypeItem2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікати ЦСК.
        /// </summary>
        internal static string PreviewCertificatesComboBoxTypeItem3 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxTypeItem3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікати SSL.
        /// </summary>
        internal static string PreviewCertificatesComboBoxTypeItem4 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxTypeItem4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікати підпису ІІТ.
        /// </summary>
        internal static string PreviewCertificatesComboBoxTypeItem5 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxTypeItem5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікати шифрування ІІТ.
        /// </summary>
        internal static string PreviewCertificatesComboBoxTypeItem6 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxTypeItem6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікати підпису сховища ключів.
        /// </summary>
        internal static string PreviewCertificatesComboBoxTypeItem7 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxTypeItem7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сертифікати шифрування сховища ключів.
        /// </summary>
        internal static string PreviewCertificatesComboBoxTypeItem8 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxTypeItem8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не перевірено.
        /// </summary>
        internal static string PreviewCertificatesComboBoxValidityItem1 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxValidityItem1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Чинний.
        /// </summary>
        internal static string PreviewCertificatesComboBoxValidityItem2 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxValidityItem2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Недійсний.
        /// </summary>
        internal static string PreviewCertificatesComboBoxValidityItem3 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxValidityItem3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Термін дії минув.
        /// </summary>
        internal static string PreviewCertificatesComboBoxValidityItem4 {
            get {
                return ResourceManager.GetString("PreviewCertificatesComboBoxValidityItem4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Російська.
        /// </summary>
        internal static string Russian {
            get {
                return ResourceManager.GetString("Russian", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to BrisaNex.
        /// </summary>
        internal static string ShellDisplayName {
            get {
                return ResourceManager.GetString("ShellDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to E (розширений контейнер).
        /// </summary>
        internal static string SignAsice {
            get {
                return ResourceManager.GetString("SignAsice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to S (простий контейнер).
        /// </summary>
        internal static string SignAsics {
            get {
                return ResourceManager.GetString("SignAsics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Підписано.
        /// </summary>
        internal static string Signed {
            get {
                return ResourceManager.GetString("Signed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Вебсайт.
        /// </summary>
        internal static string Site {
            get {
                return ResourceManager.GetString("Site", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Стан.
        /// </summary>
        internal static string State {
            get {
                return ResourceManager.GetString("State", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Системна помилка.
        /// </summary>
        internal static string SystemError {
            get {
                return ResourceManager.GetString("SystemError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Системна помилка, роботу програми буде завершено..
        /// </summary>
        internal static string SystemErrorMsg {
            get {
                return ResourceManager.GetString("SystemErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Українська.
        /// </summary>
        internal static string Ukrainian {
            get {
                return ResourceManager.GetString("Ukrainian", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to немає з'єднання з сервером оновлень.
        /// </summary>
        internal static string UpdateConnectionLoose {
            get {
                return ResourceManager.GetString("UpdateConnectionLoose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Перевірка оновлень....
        /// </summary>
        internal static string UpdaterInit {
            get {
                return ResourceManager.GetString("UpdaterInit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Завантаження оновлення....
        /// </summary>
        internal static string UpdaterStartDownload {
            get {
                return ResourceManager.GetString("UpdaterStartDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Шифрування.
        /// </summary>
        internal static string UsageEncription {
            get {
                return ResourceManager.GetString("UsageEncription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Підпис.
        /// </summary>
        internal static string UsageSignature {
            get {
                return ResourceManager.GetString("UsageSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Підпис і шифрування.
        /// </summary>
        internal static string UsageSignatureAndEncription {
            get {
                return ResourceManager.GetString("UsageSignatureAndEncription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невідоме.
        /// </summary>
        internal static string UsageUnknown {
            get {
                return ResourceManager.GetString("UsageUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Попередження.
        /// </summary>
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Так.
        /// </summary>
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
