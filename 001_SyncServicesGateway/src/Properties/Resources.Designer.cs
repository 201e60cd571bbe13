namespace SyncServicesGateway.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SyncServicesGateway.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string IDS_TITLE {
            get {
                return ResourceManager.GetString("IDS_TITLE", resourceCulture);
            }
        }
        
        internal static string IDS_APPLY {
            get {
                return ResourceManager.GetString("IDS_APPLY", resourceCulture);
            }
        }
        
        internal static string IDS_CANCEL {
            get {
                return ResourceManager.GetString("IDS_CANCEL", resourceCulture);
            }
        }
        
        internal static string IDS_OK {
            get {
                return ResourceManager.GetString("IDS_OK", resourceCulture);
            }
        }
        
        internal static string IDS_ERR_ONLYONEINSTANCE {
            get {
                return ResourceManager.GetString("IDS_ERR_ONLYONEINSTANCE", resourceCulture);
            }
        }
        
        internal static string IDS_HELP_SLIDA_GW {
            get {
                return ResourceManager.GetString("IDS_HELP_SLIDA_GW", resourceCulture);
            }
        }
        
        internal static string IDS_HELP_STANDARD_GW {
            get {
                return ResourceManager.GetString("IDS_HELP_STANDARD_GW", resourceCulture);
            }
        }
        
        internal static string IDS_DESCRIPTION_FOR {
            get {
                return ResourceManager.GetString("IDS_DESCRIPTION_FOR", resourceCulture);
            }
        }
        
        internal static string IDS_ERR_WRANG_GW_DATA {
            get {
                return ResourceManager.GetString("IDS_ERR_WRANG_GW_DATA", resourceCulture);
            }
        }
        
        internal static string IDS_DIAG_STARTGW {
            get {
                return ResourceManager.GetString("IDS_DIAG_STARTGW", resourceCulture);
            }
        }
        
        internal static string IDS_DIAG_WARNING_MAILSLOT_EMPTY {
            get {
                return ResourceManager.GetString("IDS_DIAG_WARNING_MAILSLOT_EMPTY", resourceCulture);
            }
        }
        
        internal static string IDS_ERR_INPUT_MAILSLOT_LOCKED {
            get {
                return ResourceManager.GetString("IDS_ERR_INPUT_MAILSLOT_LOCKED", resourceCulture);
            }
        }
        
        internal static string IDS_ERR_NGDBMAN {
            get {
                return ResourceManager.GetString("IDS_ERR_NGDBMAN", resourceCulture);
            }
        }
        
        internal static string IMS_ERR_GETNEXTTOKEN {
            get {
                return ResourceManager.GetString("IMS_ERR_GETNEXTTOKEN", resourceCulture);
            }
        }
        
        internal static string IDS_ERR_INVALID_LICFILE {
            get {
                return ResourceManager.GetString("IDS_ERR_INVALID_LICFILE", resourceCulture);
            }
        }
        
        internal static string IDS_ERR_LIC_UPDATE_REQUIRED {
            get {
                return ResourceManager.GetString("IDS_ERR_LIC_UPDATE_REQUIRED", resourceCulture);
            }
        }
        
        internal static string IDS_ERR_NO_LIC {
            get {
                return ResourceManager.GetString("IDS_ERR_NO_LIC", resourceCulture);
            }
        }
        
        internal static string IDS_MSG_DEMO_LIC {
            get {
                return ResourceManager.GetString("IDS_MSG_DEMO_LIC", resourceCulture);
            }
        }
        
        internal static string IDS_MSG_VALID_LIC {
            get {
                return ResourceManager.GetString("IDS_MSG_VALID_LIC", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap Gateway_SLIDA_48 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Gateway_SLIDA_48", resourceCulture)));
            }
        }
        
        internal static System.Drawing.Bitmap go_down1 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("go_down1", resourceCulture)));
            }
        }
        
        internal static System.Drawing.Bitmap valid {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("valid", resourceCulture)));
            }
        }
    }
}
