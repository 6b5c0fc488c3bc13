namespace BraneDor.Core.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс был автоматически создан средством StronglyTypedResourceBuilder
    // класс с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BraneDor.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на О программе....
        /// </summary>
        public static string btnAbout_label {
            get {
                return ResourceManager.GetString("btnAbout_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на О программе....
        /// </summary>
        public static string btnAbout_screentip {
            get {
                return ResourceManager.GetString("btnAbout_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отображает информацию о программе и о разработчике..
        /// </summary>
        public static string btnAbout_supertip {
            get {
                return ResourceManager.GetString("btnAbout_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на BraneDor.
        /// </summary>
        public static string btnBraneDor_label {
            get {
                return ResourceManager.GetString("btnBraneDor_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие функции BraneDor.
        /// </summary>
        public static string btnBraneDor_screentip {
            get {
                return ResourceManager.GetString("btnBraneDor_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на доступ к настройкам приложения, функции проверки подписей, проверки целостности документа, справки.
        /// </summary>
        public static string btnBraneDor_supertip {
            get {
                return ResourceManager.GetString("btnBraneDor_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры....
        /// </summary>
        public static string btnBraneDorSettings_label {
            get {
                return ResourceManager.GetString("btnBraneDorSettings_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры....
        /// </summary>
        public static string btnBraneDorSettings_screentip {
            get {
                return ResourceManager.GetString("btnBraneDorSettings_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры электронной подписи, шифрования..
        /// </summary>
        public static string btnBraneDorSettings_supertip {
            get {
                return ResourceManager.GetString("btnBraneDorSettings_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверка документа....
        /// </summary>
        public static string btnCheckDocValidity_label {
            get {
                return ResourceManager.GetString("btnCheckDocValidity_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверка подписей и политики безопасности....
        /// </summary>
        public static string btnCheckDocValidity_screentip {
            get {
                return ResourceManager.GetString("btnCheckDocValidity_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверяет подпись, а так же видимые подписи на печать.
        ///Или проверяет целостность, если подпись невизуальная..
        /// </summary>
        public static string btnCheckDocValidity_supertip {
            get {
                return ResourceManager.GetString("btnCheckDocValidity_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка шифрования....
        /// </summary>
        public static string btnCryptConfig_label {
            get {
                return ResourceManager.GetString("btnCryptConfig_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка шифрования....
        /// </summary>
        public static string btnCryptConfig_screentip {
            get {
                return ResourceManager.GetString("btnCryptConfig_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка шифрования Word документов  с  выборочным разграничением уровня безопасности доступа к тексту..
        /// </summary>
        public static string btnCryptConfig_supertip {
            get {
                return ResourceManager.GetString("btnCryptConfig_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Криптографические средства....
        /// </summary>
        public static string btnCryptoServices_label {
            get {
                return ResourceManager.GetString("btnCryptoServices_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Криптографические средства....
        /// </summary>
        public static string btnCryptoServices_screentip {
            get {
                return ResourceManager.GetString("btnCryptoServices_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установить службы шифрования и электронной подписи.
        ///Просмотреть информацию о сертификатах установленных службах шифрования..
        /// </summary>
        public static string btnCryptoServices_supertip {
            get {
                return ResourceManager.GetString("btnCryptoServices_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разшифровать....
        /// </summary>
        public static string btnDecrypt_label {
            get {
                return ResourceManager.GetString("btnDecrypt_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать и расшифровать видимые шифрованные фрагменты документа,
        ///для которых Вы являетесь получателем..
        /// </summary>
        public static string btnDecrypt_supertip {
            get {
                return ResourceManager.GetString("btnDecrypt_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить политику....
        /// </summary>
        public static string btnDeletePolicy_label {
            get {
                return ResourceManager.GetString("btnDeletePolicy_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очистит политику безопасности с документа..
        /// </summary>
        public static string btnDeletePolicy_supertip {
            get {
                return ResourceManager.GetString("btnDeletePolicy_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим директора....
        /// </summary>
        public static string btnDirectorMode_label {
            get {
                return ResourceManager.GetString("btnDirectorMode_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим подписания от лица....
        /// </summary>
        public static string btnDirectorMode_screentip {
            get {
                return ResourceManager.GetString("btnDirectorMode_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Шифрование....
        /// </summary>
        public static string btnEncrypt_label {
            get {
                return ResourceManager.GetString("btnEncrypt_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать часть документа и выбрать сертификат для шифрования..
        /// </summary>
        public static string btnEncrypt_supertip {
            get {
                return ResourceManager.GetString("btnEncrypt_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обратная связь....
        /// </summary>
        public static string btnFeedBack_label {
            get {
                return ResourceManager.GetString("btnFeedBack_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обратная связь с разработчиком....
        /// </summary>
        public static string btnFeedBack_screentip {
            get {
                return ResourceManager.GetString("btnFeedBack_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправить отзыв разработчику или найти ошибку..
        /// </summary>
        public static string btnFeedBack_supertip {
            get {
                return ResourceManager.GetString("btnFeedBack_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профиль пользователя....
        /// </summary>
        public static string btnHelp_label {
            get {
                return ResourceManager.GetString("btnHelp_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Справка....
        /// </summary>
        public static string btnHelp_screentip {
            get {
                return ResourceManager.GetString("btnHelp_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть справку по продукту на портале техподдержки..
        /// </summary>
        public static string btnHelp_supertip {
            get {
                return ResourceManager.GetString("btnHelp_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Менеджер изображений....
        /// </summary>
        public static string btnImageManager_label {
            get {
                return ResourceManager.GetString("btnImageManager_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Менеджер изображений....
        /// </summary>
        public static string btnImageManager_screentip {
            get {
                return ResourceManager.GetString("btnImageManager_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Менеджер шаблонов изображений для печати подписей..
        /// </summary>
        public static string btnImageManager_supertip {
            get {
                return ResourceManager.GetString("btnImageManager_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Множество политик....
        /// </summary>
        public static string btnManyPolicy_label {
            get {
                return ResourceManager.GetString("btnManyPolicy_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление множественными политиками в документе..
        /// </summary>
        public static string btnManyPolicy_supertip {
            get {
                return ResourceManager.GetString("btnManyPolicy_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим набора подписи....
        /// </summary>
        public static string btnManySignMode_label {
            get {
                return ResourceManager.GetString("btnManySignMode_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим набора нескольких подписей в документе..
        /// </summary>
        public static string btnManySignMode_screentip {
            get {
                return ResourceManager.GetString("btnManySignMode_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление политиками безопасности....
        /// </summary>
        public static string btnPolicyManager_label {
            get {
                return ResourceManager.GetString("btnPolicyManager_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление политиками безопасности....
        /// </summary>
        public static string btnPolicyManager_screentip {
            get {
                return ResourceManager.GetString("btnPolicyManager_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавление и конфигурирование состояний и переходов политики безопасности .
        ///настройка и создание шаблонов ролей исполнителей..
        /// </summary>
        public static string btnPolicyManager_supertip {
            get {
                return ResourceManager.GetString("btnPolicyManager_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать подписей....
        /// </summary>
        public static string btnPrintSigns_label {
            get {
                return ResourceManager.GetString("btnPrintSigns_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать подписей....
        /// </summary>
        public static string btnPrintSigns_screentip {
            get {
                return ResourceManager.GetString("btnPrintSigns_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправить письмо....
        /// </summary>
        public static string btnSendEmail_label {
            get {
                return ResourceManager.GetString("btnSendEmail_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправить письмо с вложением документов с электронной подписью.
        ///BraneDor обеспечит однократное создание вложений.
        ///Любое письмо, с конвертированным в PDF, вложенным только с первой попытки отправки,
        ///остальные попытки отправки не будут генерировать дублирующие вложения..
        /// </summary>
        public static string btnSendEmail_supertip {
            get {
                return ResourceManager.GetString("btnSendEmail_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установить политику....
        /// </summary>
        public static string btnSetPolicy_label {
            get {
                return ResourceManager.GetString("btnSetPolicy_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Устанавливает выбранную политику безопасности в документ.
        ///Если в документе есть подписи и она отличается от выбранной, их необходимо очистить..
        /// </summary>
        public static string btnSetPolicy_supertip {
            get {
                return ResourceManager.GetString("btnSetPolicy_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление панелью....
        /// </summary>
        public static string btnShowPanel_description {
            get {
                return ResourceManager.GetString("btnShowPanel_description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Панель....
        /// </summary>
        public static string btnShowPanel_label {
            get {
                return ResourceManager.GetString("btnShowPanel_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление панелью....
        /// </summary>
        public static string btnShowPanel_screentip {
            get {
                return ResourceManager.GetString("btnShowPanel_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление панелью, открытием панелей, модулей функциональности..
        /// </summary>
        public static string btnShowPanel_supertip {
            get {
                return ResourceManager.GetString("btnShowPanel_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расшифровка....
        /// </summary>
        public static string btnUnProtect_label {
            get {
                return ResourceManager.GetString("btnUnProtect_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расшифровка документа....
        /// </summary>
        public static string btnUnProtect_supertip {
            get {
                return ResourceManager.GetString("btnUnProtect_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверка лицензии....
        /// </summary>
        public static string btnVerifyLicence_label {
            get {
                return ResourceManager.GetString("btnVerifyLicence_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверка лицензии....
        /// </summary>
        public static string btnVerifyLicence_screentip {
            get {
                return ResourceManager.GetString("btnVerifyLicence_screentip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключает лицензию BraneDor к средству лицензирования,
        ///проверяет количество пользователей. В случае если все Ок.  .
        /// </summary>
        public static string btnVerifyLicence_supertip {
            get {
                return ResourceManager.GetString("btnVerifyLicence_supertip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Непредвиденная ошибка.
        /// </summary>
        public static string Deployment_CheckForUpdateFailed {
            get {
                return ResourceManager.GetString("Deployment_CheckForUpdateFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Приложение не установлено из сети.
        /// </summary>
        public static string Deployment_NotNetworkDeployed {
            get {
                return ResourceManager.GetString("Deployment_NotNetworkDeployed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На сервере нет новых файлов.
        /// </summary>
        public static string Deployment_NoUpdateAvailable {
            get {
                return ResourceManager.GetString("Deployment_NoUpdateAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление успешно завершено..
        /// </summary>
        public static string Deployment_Success {
            get {
                return ResourceManager.GetString("Deployment_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибки при обновлении, повторите запуск..
        /// </summary>
        public static string Deployment_UpdateFailed {
            get {
                return ResourceManager.GetString("Deployment_UpdateFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Организация....
        /// </summary>
        public static string grp_abb_label {
            get {
                return ResourceManager.GetString("grp_abb_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Шифрование....
        /// </summary>
        public static string grp_crypt_label {
            get {
                return ResourceManager.GetString("grp_crypt_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ключи....
        /// </summary>
        public static string grp_key_label {
            get {
                return ResourceManager.GetString("grp_key_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Информация о лицензии....
        /// </summary>
        public static string grp_license_label {
            get {
                return ResourceManager.GetString("grp_license_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление политиками безопасности....
        /// </summary>
        public static string grp_policy_label {
            get {
                return ResourceManager.GetString("grp_policy_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Безопасность....
        /// </summary>
        public static string grp_security_label {
            get {
                return ResourceManager.GetString("grp_security_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры....
        /// </summary>
        public static string menu_Setting_label {
            get {
                return ResourceManager.GetString("menu_Setting_label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на BraneDor.
        /// </summary>
        public static string TabBraneDor_label {
            get {
                return ResourceManager.GetString("TabBraneDor_label", resourceCulture);
            }
        }
    }
}
