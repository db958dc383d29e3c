namespace Lantavel.EpicSnapr.Properties
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Diagnostics;
    using System.Security.Cryptography;
    using System.Text;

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
                return Unprotect((string)(this["Password"]));
            }
            set
            {
                this["Password"] = Protect(value);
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

        #region Methods

        /// <summary>
        /// Encrypts the password for the current Windows user, so the settings file never holds
        /// it as plain text.
        /// </summary>
        private static string Protect(string password)
        {
            return Convert.ToBase64String(
                ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Decrypts the stored password. The empty default, and a password saved before it was
        /// encrypted, are no protected data and are read as they stand.
        /// </summary>
        private static string Unprotect(string stored)
        {
            try
            {
                return Encoding.UTF8.GetString(
                    ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return stored;
            }
        }

        #endregion
    }
}
