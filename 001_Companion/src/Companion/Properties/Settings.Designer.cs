namespace Companion.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Globalization.CultureInfo Language {
            get {
                return ((global::System.Globalization.CultureInfo)(this["Language"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int HIDDefaultRequestTimeout {
            get {
                return ((int)(this["HIDDefaultRequestTimeout"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int SmartCardRequestTimeout {
            get {
                return ((int)(this["SmartCardRequestTimeout"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int SerialPortDefaultRequestTimeout {
            get {
                return ((int)(this["SerialPortDefaultRequestTimeout"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string UseSerialPort {
            get {
                return ((string)(this["UseSerialPort"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://downloads.example/software/downloads.aspx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ApplicationDownloadURL {
            get {
                return ((string)(this["ApplicationDownloadURL"]));
            }
        }
    }
}
