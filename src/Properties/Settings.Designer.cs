namespace RalveLix.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        [global::System.Configuration.UserScopedSetting()]
        public int ThreadWaitTime {
            get {
                return ((int)(this["ThreadWaitTime"]));
            }
            set {
                this["ThreadWaitTime"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        [global::System.Configuration.UserScopedSetting()]
        public int FileCountTrigger {
            get {
                return ((int)(this["FileCountTrigger"]));
            }
            set {
                this["FileCountTrigger"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CREW_ID")]
        [global::System.Configuration.UserScopedSetting()]
        public string CrewID {
            get {
                return ((string)(this["CrewID"]));
            }
            set {
                this["CrewID"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Silver@somewhere.example")]
        [global::System.Configuration.UserScopedSetting()]
        public string EmailHash {
            get {
                return ((string)(this["EmailHash"]));
            }
            set {
                this["EmailHash"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        [global::System.Configuration.UserScopedSetting()]
        public int ResizeEdgeSize {
            get {
                return ((int)(this["ResizeEdgeSize"]));
            }
            set {
                this["ResizeEdgeSize"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        [global::System.Configuration.UserScopedSetting()]
        public byte ResizeQuality {
            get {
                return ((byte)(this["ResizeQuality"]));
            }
            set {
                this["ResizeQuality"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CUSTOMER_ID_SILVER")]
        [global::System.Configuration.UserScopedSetting()]
        public string CustomerID {
            get {
                return ((string)(this["CustomerID"]));
            }
            set {
                this["CustomerID"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\test\\photos\\inter")]
        [global::System.Configuration.UserScopedSetting()]
        public string IntermediateFolder {
            get {
                return ((string)(this["IntermediateFolder"]));
            }
            set {
                this["IntermediateFolder"] = value;
            }
        }
    }
}
