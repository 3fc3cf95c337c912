namespace Launcher.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Not specified")]
        public string GameFolder
        {
            get { return ((string)(this["GameFolder"])); }
            set { this["GameFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Login
        {
            get { return ((string)(this["Login"])); }
            set { this["Login"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password
        {
            get { return ((string)(this["Password"])); }
            set { this["Password"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAutoLogin
        {
            get { return ((bool)(this["IsAutoLogin"])); }
            set { this["IsAutoLogin"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ProgressBarType
        {
            get { return ((int)(this["ProgressBarType"])); }
            set { this["ProgressBarType"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long DownloadSpeedLimit
        {
            get { return ((long)(this["DownloadSpeedLimit"])); }
            set { this["DownloadSpeedLimit"] = value; }
        }
    }
}
