/*
 * Describes one language choice from a culture name: the name itself, its CultureInfo, and a
 * display name that ToString returns.
 */
using System;
using System.Globalization;


namespace Utility
{
    public class Languagedata
    {
        public string name;
        public string displayname;
        public CultureInfo cultinfo;

        public Languagedata(string filename)
        {
            name = filename;
            // An unknown culture name throws here.
            cultinfo = CultureInfo.GetCultureInfo(filename);

            if (filename == "zh-CN")
            {
                
                displayname = "簡體中文";
                return;
            }

            if (filename == "zh-TW")
            {
                displayname = "繁體中文";
                return;
            }
            // Other cultures cut the native name at its bracket and title-case it: "español
            // (España)" gives "Español ", with the space kept.
            int bracketindex = cultinfo.NativeName.IndexOf('(');
            var nativeName = bracketindex >= 0 ? cultinfo.NativeName.Substring(0, bracketindex) : cultinfo.NativeName;
            TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
            displayname = textInfo.ToTitleCase(nativeName);
        }

        public override string ToString()
        {
            return displayname;
        }


    }
}
