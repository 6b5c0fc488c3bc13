#pragma warning disable 1591

namespace BraneDor.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class IBraneDor_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal IBraneDor_Res() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BraneDor.Properties.IBraneDor_Res", typeof(IBraneDor_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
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
        ///   ДРФО
        /// </summary>
        public static string CommitmentItem_Drfo {
            get {
                return ResourceManager.GetString("CommitmentItem_Drfo", resourceCulture);
            }
        }

        /// <summary>
        ///   ЕГРПОУ
        /// </summary>
        public static string CommitmentItem_Edrpou {
            get {
                return ResourceManager.GetString("CommitmentItem_Edrpou", resourceCulture);
            }
        }

        /// <summary>
        ///   Серийный номер сертификата
        /// </summary>
        public static string CommitmentItem_Serial {
            get {
                return ResourceManager.GetString("CommitmentItem_Serial", resourceCulture);
            }
        }

        /// <summary>
        ///   Ключом печати можно подписать только место основной подписи.
        /// </summary>
        public static string Error_CanNotAddStamp {
            get {
                return ResourceManager.GetString("Error_CanNotAddStamp", resourceCulture);
            }
        }

        /// <summary>
        ///   Место основной подписи подписывается только ключом печати.
        /// </summary>
        public static string Error_CanNotAddToStampSlot {
            get {
                return ResourceManager.GetString("Error_CanNotAddToStampSlot", resourceCulture);
            }
        }

        /// <summary>
        ///   Нельзя изменить политику подписи документа, который уже подписан.
        /// </summary>
        public static string Error_CannotDeletePolicyWithSigns {
            get {
                return ResourceManager.GetString("Error_CannotDeletePolicyWithSigns", resourceCulture);
            }
        }

        /// <summary>
        ///   Обязательство {0} не найдено в политике подписи.
        /// </summary>
        public static string Error_Commitment_Not_Found {
            get {
                return ResourceManager.GetString("Error_Commitment_Not_Found", resourceCulture);
            }
        }

        /// <summary>
        ///   Документ открыт в режиме совместимости. Сохраните его в текущем формате.
        /// </summary>
        public static string Error_CompatibilityMode {
            get {
                return ResourceManager.GetString("Error_CompatibilityMode", resourceCulture);
            }
        }

        /// <summary>
        ///   Версия подписи не поддерживается.
        /// </summary>
        public static string Error_CurrSignature_Version {
            get {
                return ResourceManager.GetString("Error_CurrSignature_Version", resourceCulture);
            }
        }

        /// <summary>
        ///   Не указан ключ для удаления подписи.
        /// </summary>
        public static string Error_DelSign_Key_NotSet {
            get {
                return ResourceManager.GetString("Error_DelSign_Key_NotSet", resourceCulture);
            }
        }

        /// <summary>
        ///   Подпись подписанта {0} отсутствует.
        /// </summary>
        public static string Error_DelSign_NotSignForSigner {
            get {
                return ResourceManager.GetString("Error_DelSign_NotSignForSigner", resourceCulture);
            }
        }

        /// <summary>
        ///   Удалить подпись может только ее автор.
        /// </summary>
        public static string Error_Delete_Only_Author {
            get {
                return ResourceManager.GetString("Error_Delete_Only_Author", resourceCulture);
            }
        }

        /// <summary>
        ///   Это место подписи уже подписано.
        /// </summary>
        public static string Error_Document_Already_Sign_By_Slot {
            get {
                return ResourceManager.GetString("Error_Document_Already_Sign_By_Slot", resourceCulture);
            }
        }

        /// <summary>
        ///   Документ уже подписан сертификатом {0} ({1}).
        /// </summary>
        public static string Error_Document_Already_Sign_By_User {
            get {
                return ResourceManager.GetString("Error_Document_Already_Sign_By_User", resourceCulture);
            }
        }

        /// <summary>
        ///   Превышено допустимое время после предыдущей подписи.
        /// </summary>
        public static string Error_MaxDeltaExceeded {
            get {
                return ResourceManager.GetString("Error_MaxDeltaExceeded", resourceCulture);
            }
        }

        /// <summary>
        ///   Политика не позволяет подписать обязательство {0}. {1}
        /// </summary>
        public static string Error_Not_Add_By_Policy {
            get {
                return ResourceManager.GetString("Error_Not_Add_By_Policy", resourceCulture);
            }
        }

        /// <summary>
        ///   Политика не позволяет подписать обязательство {0}.
        /// </summary>
        public static string Error_Not_Add_By_Policy_Short {
            get {
                return ResourceManager.GetString("Error_Not_Add_By_Policy_Short", resourceCulture);
            }
        }

        /// <summary>
        ///   Обязательство {0} подписывается после обязательства {1}.
        /// </summary>
        public static string Error_Not_All_Relative {
            get {
                return ResourceManager.GetString("Error_Not_All_Relative", resourceCulture);
            }
        }

        /// <summary>
        ///   Подписать можно не ранее {0}.
        /// </summary>
        public static string Error_Not_From {
            get {
                return ResourceManager.GetString("Error_Not_From", resourceCulture);
            }
        }

        /// <summary>
        ///   Подписать можно не позднее {0}.
        /// </summary>
        public static string Error_Not_To {
            get {
                return ResourceManager.GetString("Error_Not_To", resourceCulture);
            }
        }

        /// <summary>
        ///   Политика запрещает удалять эту подпись.
        /// </summary>
        public static string Error_Sign_Not_Delete {
            get {
                return ResourceManager.GetString("Error_Sign_Not_Delete", resourceCulture);
            }
        }

        /// <summary>
        ///   Отсутствует подпись подписанта {0}, после которой ставится эта.
        /// </summary>
        public static string Error_Sign_Not_Relative {
            get {
                return ResourceManager.GetString("Error_Sign_Not_Relative", resourceCulture);
            }
        }

        /// <summary>
        ///   Политика подписи не найдена.
        /// </summary>
        public static string Error_SignaturePolicy_Not_Found {
            get {
                return ResourceManager.GetString("Error_SignaturePolicy_Not_Found", resourceCulture);
            }
        }

        /// <summary>
        ///   Документ подписан подписью другой версии.
        /// </summary>
        public static string Error_Signature_Version {
            get {
                return ResourceManager.GetString("Error_Signature_Version", resourceCulture);
            }
        }

        /// <summary>
        ///   Политика не позволяет подписывать ключом ФЛП.
        /// </summary>
        public static string Error_UsingFop {
            get {
                return ResourceManager.GetString("Error_UsingFop", resourceCulture);
            }
        }

        /// <summary>
        ///   Политика не позволяет подписывать ключом физического лица.
        /// </summary>
        public static string Error_UsingIndividual {
            get {
                return ResourceManager.GetString("Error_UsingIndividual", resourceCulture);
            }
        }

        /// <summary>
        ///   Политика не позволяет подписывать ключом юридического лица.
        /// </summary>
        public static string Error_UsingLegal {
            get {
                return ResourceManager.GetString("Error_UsingLegal", resourceCulture);
            }
        }

        /// <summary>
        ///   Отсутствует обязательная подпись {0}.
        /// </summary>
        public static string Error_Validate_MandatorySignNotExist {
            get {
                return ResourceManager.GetString("Error_Validate_MandatorySignNotExist", resourceCulture);
            }
        }

        /// <summary>
        ///   Подпись охватывает не все части документа.
        /// </summary>
        public static string Error_Validate_SignManifest_NotAllElements {
            get {
                return ResourceManager.GetString("Error_Validate_SignManifest_NotAllElements", resourceCulture);
            }
        }

        /// <summary>
        ///   Часть документа {0} не подписана.
        /// </summary>
        public static string Error_Validate_SignManifest_NotElement {
            get {
                return ResourceManager.GetString("Error_Validate_SignManifest_NotElement", resourceCulture);
            }
        }

        /// <summary>
        ///   В политике {0} нет подписанта {1}.
        /// </summary>
        public static string Error_Validate_SignaturePolicy_SignerNotExist {
            get {
                return ResourceManager.GetString("Error_Validate_SignaturePolicy_SignerNotExist", resourceCulture);
            }
        }

        /// <summary>
        ///   Хеш части {0} не совпадает с подписанным.
        /// </summary>
        public static string Error_Validate_ValidateHash {
            get {
                return ResourceManager.GetString("Error_Validate_ValidateHash", resourceCulture);
            }
        }
    }
}
