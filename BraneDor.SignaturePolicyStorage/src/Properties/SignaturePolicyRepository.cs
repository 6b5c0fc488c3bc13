namespace BraneDor.SignaturePolicyStorage.Properties {
    /// <summary>
    ///   Класса ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class SignaturePolicyRepository {
        
        /// <summary>
        /// Filled on first use of ResourceManager and reused for every later lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null unless Culture is set, and each lookup then uses the thread's current UI
        /// culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SignaturePolicyRepository() {
        }

        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The null check is not locked, so two threads can each build a manager at once.
                // Only one is kept, and both load the same resources.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // This name must match the embedded .resx resource in the same assembly, or
                    // every string property below returns null.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BraneDor.SignaturePolicyStorage.Properties.SignaturePolicyRepository", typeof(SignaturePolicyRepository).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // Changing this affects every later lookup through this class, across all threads,
            // because the field is static.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки с наименованием издателя политики.
        /// </summary>
        public static string NorriRo_Name {
            get {
                // Returns null when the key is absent from both the chosen culture and the neutral
                // resources.
                return ResourceManager.GetString("NorriRo_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Політика «Демо Підпис».
        /// </summary>
        public static string DemoSignature {
            get {
                return ResourceManager.GetString("DemoSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Політика «Демо Підпис».
        /// </summary>
        public static string DemoSignature_Info {
            get {
                return ResourceManager.GetString("DemoSignature_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Будь-який фізична або юридична особа, підприємство, установа, організація з правами юридичної особи.
        /// </summary>
        public static string PrivateLetters_Info {
            get {
                return ResourceManager.GetString("PrivateLetters_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Авторство контента даних та його схвалення. Підписування означає, що підписувач є автором документа або його розділу, який підготовлений в рамках певного бізнес-процесу.
        /// </summary>
        public static string PrivateSignature_Info {
            get {
                return ResourceManager.GetString("PrivateSignature_Info", resourceCulture);
            }
        }
    }
}
