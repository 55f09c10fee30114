namespace ElleTor.Properties
{
    using System.Configuration;
    using System.Diagnostics;

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(SettingsBase.Synchronized(new Settings())));

        public Settings()
        {
        }

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [ApplicationScopedSettingAttribute(), 
         DebuggerNonUserCode(), 
         DefaultSettingValueAttribute("http://monitor-host.example:8100/OblanexWS.asmx"), 
         SpecialSettingAttribute(System.Configuration.SpecialSetting.WebServiceUrl)]
        public string OblaNexMonitor_OblanexWS_Oblanex
        {
            get
            {
                return ((string)(this["OblaNexMonitor_OblanexWS_Oblanex"]));
            }
        }
    }
}
