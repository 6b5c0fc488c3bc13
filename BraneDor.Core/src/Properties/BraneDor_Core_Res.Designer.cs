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
    public class BraneDor_Core_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal BraneDor_Core_Res() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BraneDor.Core.Properties.BraneDor_Core_Res", typeof(BraneDor_Core_Res).Assembly);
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
        ///   Ищет локализованную строку, похожую на Недопустимо количество политик.
        /// </summary>
        public static string BadPolicyCount {
            get {
                return ResourceManager.GetString("BadPolicyCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Недопустимо количество подписей.
        /// </summary>
        public static string BadSignatureCount {
            get {
                return ResourceManager.GetString("BadSignatureCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Недопустимый файл с подписью.
        /// </summary>
        public static string BadSignatureFile {
            get {
                return ResourceManager.GetString("BadSignatureFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Недопустимый список подписателей.
        /// </summary>
        public static string BadSignerListFile {
            get {
                return ResourceManager.GetString("BadSignerListFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (Выберите один из пунктов).
        /// </summary>
        public static string ChooseValue {
            get {
                return ResourceManager.GetString("ChooseValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удается получить доступ к &lt;0&gt;, т.к. он связан со скрытым или удаленным элементом визуализации..
        /// </summary>
        public static string err_CallMethodVizualElement {
            get {
                return ResourceManager.GetString("err_CallMethodVizualElement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не найдено изображение для элемента &lt;{0}&gt;.
        /// </summary>
        public static string err_NotFindImageForType {
            get {
                return ResourceManager.GetString("err_NotFindImageForType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фабрика уже был инициализован.
        /// </summary>
        public static string FactoryAlreadyInitialized {
            get {
                return ResourceManager.GetString("FactoryAlreadyInitialized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Список зарегистрированных IRibbonViewMode должен содержать 2 элемента.
        /// </summary>
        public static string NotHaveTwoRegisteredViewModels {
            get {
                return ResourceManager.GetString("NotHaveTwoRegisteredViewModels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешается открытие только одной фабрики.
        /// </summary>
        public static string OpenOnlyOneFactory {
            get {
                return ResourceManager.GetString("OpenOnlyOneFactory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Документ с таким именем уже существует.
        ///Заменить существующий документ?.
        /// </summary>
        public static string SaveAs_ReplaceDoc {
            get {
                return ResourceManager.GetString("SaveAs_ReplaceDoc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подтверждение замены.
        /// </summary>
        public static string SaveAs_Title {
            get {
                return ResourceManager.GetString("SaveAs_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить как....
        /// </summary>
        public static string SaveAsCaption {
            get {
                return ResourceManager.GetString("SaveAsCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подпись:.
        /// </summary>
        public static string Signature1 {
            get {
                return ResourceManager.GetString("Signature1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Организация подписателя: .
        /// </summary>
        public static string Signature2 {
            get {
                return ResourceManager.GetString("Signature2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сертификат организации:.
        /// </summary>
        public static string Signature3 {
            get {
                return ResourceManager.GetString("Signature3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Документ подписан и санкционирован от лица {0} в присутствии {1} согласно документу.
        /// </summary>
        public static string Signature4 {
            get {
                return ResourceManager.GetString("Signature4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Устройства личности - {0} в присутствии {1} согласно документу.
        /// </summary>
        public static string SignatureVer4_1 {
            get {
                return ResourceManager.GetString("SignatureVer4_1", resourceCulture);
            }
        }
        
        public static string str_Ribbon_XML {
            get {
                return ResourceManager.GetString("str_Ribbon_XML", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IRibbonControl control.
        /// </summary>
        public static string str_IRibbonControl_control {
            get {
                return ResourceManager.GetString("str_IRibbonControl_control", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IRibbonControl control.
        /// </summary>
        public static string str_IRibbonControl_control1 {
            get {
                return ResourceManager.GetString("str_IRibbonControl_control1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IRibbonViewModel RibbonViewModel.
        /// </summary>
        public static string str_IRibbonViewModel_RibbonViewModel {
            get {
                return ResourceManager.GetString("str_IRibbonViewModel_RibbonViewModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ribbon.
        /// </summary>
        public static string str_TRibbonTypes {
            get {
                return ResourceManager.GetString("str_TRibbonTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на public partial struct Ribbon.
        /// </summary>
        public static string str_xml {
            get {
                return ResourceManager.GetString("str_xml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ribbon.
        /// </summary>
        public static string str_XML1 {
            get {
                return ResourceManager.GetString("str_XML1", resourceCulture);
            }
        }
    }
}
