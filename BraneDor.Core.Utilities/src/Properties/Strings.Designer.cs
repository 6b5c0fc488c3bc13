#pragma warning disable 1591

namespace BraneDor.Core.Utilities.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BraneDor.Core.Utilities.Properties.Strings", typeof(Strings).Assembly);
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

        public static string Active1 {
            get {
                return ResourceManager.GetString("Active1", resourceCulture);
            }
        }

        public static string BeOver {
            get {
                return ResourceManager.GetString("BeOver", resourceCulture);
            }
        }

        public static string Early {
            get {
                return ResourceManager.GetString("Early", resourceCulture);
            }
        }

        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        public static string LicenseAllPolitics {
            get {
                return ResourceManager.GetString("LicenseAllPolitics", resourceCulture);
            }
        }

        public static string LicenseExpired {
            get {
                return ResourceManager.GetString("LicenseExpired", resourceCulture);
            }
        }

        public static string LicenseHelper_BadLicense {
            get {
                return ResourceManager.GetString("LicenseHelper_BadLicense", resourceCulture);
            }
        }

        public static string NotCertificate {
            get {
                return ResourceManager.GetString("NotCertificate", resourceCulture);
            }
        }

        public static string WaitOperation {
            get {
                return ResourceManager.GetString("WaitOperation", resourceCulture);
            }
        }
    }
}
