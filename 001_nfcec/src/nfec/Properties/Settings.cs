/*
 * Holds one application-scoped web service address read from configuration, with a built-in
 * default, behind a single shared settings instance.
 */
namespace nfec.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized; it is
        /// built once, when the class is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://hom.nfce.sefaz.ms.gov.br/ws/NFeStatusServico4")]
        public string nfec_StatusServMS_NFeStatusServico4 {
            // The value is looked up by key, so the key must match the property name; it comes
            // from the configuration file or, if absent there, from the default attribute.
            get {
                return ((string)(this["nfec_StatusServMS_NFeStatusServico4"]));
            }
        }
    }
}
