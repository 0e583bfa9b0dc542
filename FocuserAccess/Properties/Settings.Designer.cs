namespace FocuserAccess.Properties
{
    using System.CodeDom.Compiler;
    using System.Configuration;
    using System.Diagnostics;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings) SettingsBase.Synchronized(new Settings()));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool Backlash
        {
            get
            {
                return (bool) this["Backlash"];
            }
            set
            {
                this["Backlash"] = value;
            }
        }

        [DefaultSettingValue("0"), DebuggerNonUserCode, UserScopedSetting]
        public int BacklashSteps
        {
            get
            {
                return (int) this["BacklashSteps"];
            }
            set
            {
                this["BacklashSteps"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue(""), DebuggerNonUserCode]
        public string FocuserName
        {
            get
            {
                return (string) this["FocuserName"];
            }
            set
            {
                this["FocuserName"] = value;
            }
        }
    }
}
