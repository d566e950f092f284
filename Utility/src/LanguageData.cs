/*
 * Describes a UI language by its culture name, pairing the CultureInfo with a display name for
 * lists.
 */
using System;
using System.Globalization;

namespace Utility
{
    public class LanguageData
    {
        public LanguageData(string fileName)
        {
            Name = fileName;
            // Throws CultureNotFoundException if the name is not a known culture.
            CultInfo = CultureInfo.GetCultureInfo(fileName);
            // The two Chinese variants get fixed display names. Other cultures use their native
            // name up to any parenthesised region, title-cased with en-US rules.
            if (fileName == "zh-CN")
            {
                DisplayName = "简体中文";
            }
            else if (fileName == "zh-TW")
            {
                DisplayName = "繁體中文";
            }
            else
            {
                var nativeName = "";
                var regionIndex = CultInfo.NativeName.IndexOf('(');
                // For "English (United States)" this keeps "English ", trailing space included.
                nativeName = regionIndex >= 0 ? CultInfo.NativeName.Substring(0, regionIndex) : CultInfo.NativeName;
                var textInfo = new CultureInfo("en-US", false).TextInfo;
                DisplayName = textInfo.ToTitleCase(nativeName);
            }

        }

        /// <summary>
        /// Returns DisplayName, so a list that shows the object shows that name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public CultureInfo CultInfo { get; set; }
    }
}
