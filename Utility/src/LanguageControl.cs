/*
 * Manages the WPF UI language: it keeps a fixed list of culture names, merges a XAML string
 * dictionary per language into the application's resources, and can remember the choice under a
 * current-user registry key. The constructor merges en-US first and then the startup language,
 * which comes from the registry or else the OS culture, so the startup language's keys are found
 * before the en-US ones. LoadLanguage later merges another dictionary, saves the name when a
 * registry path was given, swaps CurrentLanguage and raises OnLanguageChanged with the old and new
 * entries. GetString reads any merged string by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Utility
{
    public class LanguageControl
    {
        //It will be invoked when language changed.
        public delegate void LanguageChangedEventMethod(LanguageControl sender, LanguageData oldData, LanguageData newData);
        /// <summary>
        /// Raised only by LoadLanguage, after the new dictionary is merged and CurrentLanguage
        /// already holds the new entry.
        /// </summary>
        public event LanguageChangedEventMethod OnLanguageChanged;

        public LanguageData CurrentLanguage { get; private set; }
        public List<LanguageData> Languages
        {
            get
            {
                return _list;
            }
        }
        private List<LanguageData> _list = new List<LanguageData>();

        /// <summary>
        /// Set only when the constructor is told to load from the registry; LoadLanguage writes the
        /// choice back only when this is non-null.
        /// </summary>
        private string _regPath;
        
        public LanguageControl(bool isLoadReg, string regPath = null)
        {
            InitLanguageList();

            //add the en-US is default.
            AddLanguage("en-US");

            string regLang = null;
            if (isLoadReg)
            {
                _regPath = regPath;
                regLang = GetRegLang();
            }
            if (regLang == null)
                regLang = System.Globalization.CultureInfo.CurrentCulture.Name;

            // An unlisted culture such as de-AT resolves to the en-US entry, so CurrentLanguage is
            // not null here.
            CurrentLanguage = GetLangData(regLang);
            AddLanguage(CurrentLanguage.Name);
        }

        /// <summary>
        /// Load language.
        /// </summary>
        /// <param name="lang"></param>
        public void LoadLanguage(string lang)
        {
            AddLanguage(lang);
            if (_regPath != null)
                SetRegLang(lang);
            LanguageData oldData = CurrentLanguage;
            CurrentLanguage = GetLangData(lang);
            RaiseLanguageChanged(oldData, CurrentLanguage);
        }

        /// <summary>
        /// Get language data by index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public LanguageData GetLangData(Int32 index)
        {
            // Valid indexes run from 0 to Count-1 in InitLanguageList order; any other index
            // returns null instead of throwing.
            if (index < 0 || index >= _list.Count)
                return null;

            return _list[index];
        }

        /// <summary>
        /// Get language data by string.
        /// </summary>
        /// <param name="lang"></param>
        /// <returns></returns>
        public LanguageData GetLangData(String lang)
        {
            LanguageData langData;
            
            // Both sides are upper-cased, so the match ignores case and zh-tw finds the zh-TW
            // entry; lang must not be null.
            langData = _list.Find(f => f.Name.ToUpper() == lang.ToUpper());

            if (langData == null)
            {
                // Falls back to the en-US entry, which InitLanguageList always adds, so the result
                // is non-null.
                lang = "en-us";
                langData = _list.Find(f => f.Name.ToUpper() == lang.ToUpper());
            }

           
            return langData;
        }

        /// <summary>
        /// Get the language count.
        /// </summary>
        /// <returns></returns>
        public int GetLangCount()
        {
            return _list.Count;
        }

        /// <summary>
        /// Get the mapping language string.
        /// </summary>
        /// <param name="resKey"></param>
        /// <returns></returns>
        public static String GetString(String resKey)
        {
            // Searches the application's resources, including every merged language dictionary,
            // and returns null when the key is absent; a non-string resource under that key makes
            // the cast throw.
            var val = (String)System.Windows.Application.Current.TryFindResource(resKey);

            return val;
        }

        private void InitLanguageList()
        {
            _list.Add(new LanguageData("en-US"));
            _list.Add(new LanguageData("zh-TW"));
            _list.Add(new LanguageData("zh-CN"));
            _list.Add(new LanguageData("ja-JP"));
            _list.Add(new LanguageData("tr-TR"));
            _list.Add(new LanguageData("da-DK"));
            _list.Add(new LanguageData("es-ES"));
            _list.Add(new LanguageData("fr-FR"));
            _list.Add(new LanguageData("pl-PL"));
            _list.Add(new LanguageData("fi-FI"));
            _list.Add(new LanguageData("ru-RU"));
            _list.Add(new LanguageData("nb-NO"));
            _list.Add(new LanguageData("cs-CZ"));
            _list.Add(new LanguageData("nl-NL"));
            _list.Add(new LanguageData("sv-SE"));
            _list.Add(new LanguageData("it-IT"));
            _list.Add(new LanguageData("pt-PT"));
            _list.Add(new LanguageData("de-DE"));
            _list.Add(new LanguageData("ko-KR"));
            _list.Add(new LanguageData("hu-HU"));
        }
        
        private void SetRegLang(string str)
        {               
            // CreateSubKey opens the key or creates it, so the first save also works on a fresh
            // profile.
            using (RegistryKey currentUserKey = Registry.CurrentUser.CreateSubKey(_regPath))
            {
                currentUserKey.SetValue("lang", str);
            }
        }

        private string GetRegLang()
        {
            string lang;
            // Because the key is created on read as well, a missing key gives a null value, which
            // the constructor treats as no saved language.
            using (RegistryKey currentUserKey = Registry.CurrentUser.CreateSubKey(_regPath))
            {
                lang = (string)currentUserKey.GetValue("lang");
            }
            return lang;
        }

        private void AddLanguage(string lang)
        {
            System.Windows.ResourceDictionary rd = null;
            // Loads Language\string_<lang>.xaml from the application; if that fails the en-US file
            // is loaded instead, and a failure there propagates to the caller.
            try
            { rd = System.Windows.Application.LoadComponent(new Uri(@"\Language\string_" + lang + ".xaml", UriKind.Relative)) as System.Windows.ResourceDictionary; }
            catch
            {
                lang="en-US";
                rd = System.Windows.Application.LoadComponent(new Uri(@"\Language\string_" + lang + ".xaml", UriKind.Relative)) as System.Windows.ResourceDictionary;
            }
           

            if (rd != null)
            {
                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(rd);
                // Added at the end, so WPF looks its keys up before those of dictionaries merged
                // earlier, while keys it lacks still resolve from them.
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(rd);
            }
        }

        private void RaiseLanguageChanged(LanguageData oldData, LanguageData newData)
        {
            if (OnLanguageChanged != null)
                OnLanguageChanged(this, oldData, newData);
        }

       
    }
}
