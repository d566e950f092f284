namespace EasyConnect.Resource
{
    /// <summary>
    /// Names of the program's resources.
    /// </summary>
    public static class R
    {
        /// <summary>
        /// Keys of the language strings (Language/string_*.xaml) that LanguageControl.GetString looks up.
        /// </summary>
        public static class String
        {
            public const string str_wizard_drive_auto_mount_tip = "str_wizard_drive_auto_mount_tip";
            public const string str_remember_pw = "str_remember_pw";
            public const string str_edit_map_drive = "str_edit_map_drive";
        }
    }
}
