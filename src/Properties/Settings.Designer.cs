namespace Lantavel.EpicSnapr.Properties
{
    using System.CodeDom.Compiler;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Diagnostics;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        #region Static Fields

        private static Settings defaultInstance =
            ((Settings)(SettingsBase.Synchronized(new Settings())));

        #endregion

        #region Public Properties

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("PNG")]
        public string ImageType
        {
            get
            {
                return ((string)(this["ImageType"]));
            }
            set
            {
                this["ImageType"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("F1")]
        public string HotkeyC
        {
            get
            {
                return ((string)(this["HotkeyC"]));
            }
            set
            {
                this["HotkeyC"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("")]
        public string Username
        {
            get
            {
                return ((string)(this["Username"]));
            }
            set
            {
                this["Username"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("")]
        public string Password
        {
            get
            {
                return ((string)(this["Password"]));
            }
            set
            {
                this["Password"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("Control")]
        public string HotkeyM
        {
            get
            {
                return ((string)(this["HotkeyM"]));
            }
            set
            {
                this["HotkeyM"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public StringCollection History
        {
            get
            {
                return ((StringCollection)(this["History"]));
            }
            set
            {
                this["History"] = value;
            }
        }

        #endregion

        #region Properties

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool PlaySoundOnUpload
        {
            get
            {
                return ((bool)(this["PlaySoundOnUpload"]));
            }
            set
            {
                this["PlaySoundOnUpload"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool StartOnStartup
        {
            get
            {
                return ((bool)(this["StartOnStartup"]));
            }
            set
            {
                this["StartOnStartup"] = value;
            }
        }

        #endregion
    }
}
