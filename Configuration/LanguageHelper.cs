/*
 * Switches the WPF application's UI language at runtime by swapping merged resource dictionaries,
 * and gives code-behind access to the active strings. SetCurrentLanguage saves the chosen culture
 * and removes the old language, font and font-size dictionaries. It then adds new ones, loaded
 * from a XAML file on disk when one exists and from a packed assembly resource otherwise, and
 * calls GetCurrentLanguageResource to rebuild the cached LanguageResource. Later lookups find a
 * dictionary by regex-matching its Source against a name, so every added dictionary needs a
 * Source. Culture lists come from SystemConfig, or from UserConfig for custom cultures.
 */
using Xmas12.Log;
using IXVOTRA.NngClient.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Text.RegularExpressions;
using System.IO;

namespace Configuration
{
    public static class LanguageHelper
    {
        /// <summary>
        /// Stays null until GetCurrentLanguageResource first runs, so LanguageResource must not be
        /// read before then.
        /// </summary>
        static LanguageResource _LanguageResource;

        public static LanguageResource LanguageResource
        {
            get { return _LanguageResource; }
        }

        public static void GetCurrentLanguageResource()
        { 
            var name = GetCurrentLanguageName(UserConfig.Instance.CurrentCulture);
            // The file name serves as a regex pattern, so its dots match any character. More than
            // one match makes SingleOrDefault throw. No match gives a LanguageResource over null,
            // whose indexer returns empty strings.
            var dict = Application.Current.Resources.MergedDictionaries
                  .Where(x => x.Source != null)
                  .SingleOrDefault(x => Regex.Match(x.Source.OriginalString, name).Success);
            _LanguageResource = new LanguageResource(dict);
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        /// <param name="language"></param>
        public static void SetCurrentLanguage(string language,bool isCustom)
        { 
            // Invoke runs the swap synchronously on the UI thread, which owns the application
            // resources, and the caller waits until the switch ends.
            Application.Current.Dispatcher.Invoke(() => { 
                var oldName = GetCurrentLanguageName(UserConfig.Instance.CurrentCulture);
                bool oldIsCustom = UserConfig.Instance.IsCustomCulture;
                // A culture missing from the configured list takes the fonts of the default culture.
                var oldCultureInfo = (oldIsCustom ? GetCurrentCustomCultureInfo(UserConfig.Instance.CurrentCulture) : GetCurrentCultureInfo(UserConfig.Instance.CurrentCulture))
                    ?? GetCurrentCultureInfo(SystemConfig.Instance.DefaultCulture);

                var name = GetCurrentLanguageName(language);
                var cultureInfo = (isCustom ? GetCurrentCustomCultureInfo(language) : GetCurrentCultureInfo(language))
                    ?? GetCurrentCultureInfo(SystemConfig.Instance.DefaultCulture);
                var resources = Application.Current.Resources;
                // Looked up by the old culture's file name, so the dictionary added on the
                // previous switch must still carry its Source.
                var dict = Application.Current.Resources.MergedDictionaries.Where(x => x.Source != null)
                  .SingleOrDefault(x => Regex.Match(x.Source.OriginalString, oldName).Success);
                if (dict == null)
                    throw new ApplicationException("Unable to find language in Application resources.");
                // Saved only once the old dictionary is found, so a failed switch changes nothing.
                UserConfig.Instance.CurrentCulture = language;
                UserConfig.Instance.IsCustomCulture = isCustom;
                UserConfig.Instance.Save();
                SystemAPI.SetLanguage(language, false);
                // Old dictionaries are removed before new ones are added, so later lookups by file
                // name find one match rather than two.
                resources.MergedDictionaries.Remove(dict);

                // Font and font-size dictionaries are matched by the old culture's FontCode and
                // FontSize, and are removed only if present.
                var fontCode = Application.Current.Resources.MergedDictionaries.Where(x => x.Source != null)
                   .SingleOrDefault(x => Regex.Match(x.Source.OriginalString, oldCultureInfo.FontCode).Success);
                if (fontCode != null)
                {
                    resources.MergedDictionaries.Remove(fontCode);
                }

                var fontSize = Application.Current.Resources.MergedDictionaries.Where(x => x.Source != null)
                .SingleOrDefault(x => Regex.Match(x.Source.OriginalString, oldCultureInfo.FontSize).Success);
                if (fontSize != null)
                {
                    resources.MergedDictionaries.Remove(fontSize);
                }
                string languagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, isCustom ? @"..\..\..\config\ui\languages" : @"resources\languages", name);
                string fontCodePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, isCustom ? @"..\..\..\config\ui\fonts" : @"resources\fonts", cultureInfo.FontCode + ".xaml");
                string fontSizePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, isCustom ? @"..\..\..\config\ui\fonts" : @"resources\fonts", cultureInfo.FontSize + ".xaml");

                // When no file exists, the dictionary comes from the packed Localizations assembly
                // instead.
                if (!File.Exists(languagePath))
                {
                    ResourceDictionary rd = new ResourceDictionary();
                    rd.Source = new Uri("pack://application:,,,/Localizations;component/Language/" + name);
                    resources.MergedDictionaries.Add(rd);
                }
                else
                {
                    try
                    {
                        using (var fs = new FileStream(languagePath, FileMode.Open))
                        {
                            // If the XAML root is not a ResourceDictionary, rd is null and the
                            // next line throws, which lands in the catch and uses the packed copy.
                            ResourceDictionary rd = XamlReader.Load(fs) as ResourceDictionary;
                            // Source is set so the Where(x => x.Source != null) lookups can find
                            // and remove this dictionary on the next switch; without it, that
                            // switch would throw.
                            rd.Source = new Uri(languagePath);
                            resources.MergedDictionaries.Add(rd);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A load error is logged and the built-in dictionary is used in place of
                        // the bad file.
                        LogHelper.Error(ex);
                        ResourceDictionary rd = new ResourceDictionary();
                        rd.Source = new Uri("pack://application:,,,/Localizations;component/Language/" + name);
                        resources.MergedDictionaries.Add(rd);
                    }
                }

                // Fonts follow the same rule, a file first and then a packed resource, named by
                // the new culture's FontCode; the packed path is in the Localization assembly's
                // Font folder.
                if (!File.Exists(fontCodePath))
                {
                    ResourceDictionary rd = new ResourceDictionary();
                    rd.Source = new Uri("pack://application:,,,/Localization;component/Font/" + cultureInfo.FontCode + ".xaml");
                    resources.MergedDictionaries.Add(rd);
                }
                else
                {
                    try
                    {
                        using (var fs = new FileStream(fontCodePath, FileMode.Open))
                        {
                            ResourceDictionary rd = XamlReader.Load(fs) as ResourceDictionary;
                            rd.Source = new Uri(fontCodePath);
                            resources.MergedDictionaries.Add(rd);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        ResourceDictionary rd = new ResourceDictionary();
                        rd.Source = new Uri("pack://application:,,,/Localization;component/Font/" + cultureInfo.FontCode + ".xaml");
                        resources.MergedDictionaries.Add(rd);
                    }
                }

                // On disk, font sizes come from the same fonts folder as font codes; among packed
                // resources, they come from a separate FontSize folder.
                if (!File.Exists(fontSizePath))
                {
                    ResourceDictionary rd = new ResourceDictionary();
                    rd.Source = new Uri("pack://application:,,,/Localization;component/FontSize/" + cultureInfo.FontSize + ".xaml");
                    resources.MergedDictionaries.Add(rd);
                }
                else
                {
                    try
                    {
                        using (var fs = new FileStream(fontSizePath, FileMode.Open))
                        {

                            ResourceDictionary rd = XamlReader.Load(fs) as ResourceDictionary;
                            rd.Source = new Uri(fontSizePath);
                            resources.MergedDictionaries.Add(rd);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        ResourceDictionary rd = new ResourceDictionary();
                        rd.Source = new Uri("pack://application:,,,/Localization;component/FontSize/" + cultureInfo.FontSize + ".xaml");
                        resources.MergedDictionaries.Add(rd);
                    }
                }

                // Rebuilds the cached LanguageResource from the dictionary just added, which is
                // found by the new culture name now stored in UserConfig.
                GetCurrentLanguageResource();
            });
        }

        /// <summary>
        /// Maps a culture code to its dictionary file name. Listed codes map as given, so zh-Hans
        /// becomes zh-CN.xaml. Any other code gets .xaml appended, so fr becomes fr.xaml, and null
        /// gives just .xaml.
        /// </summary>
        public static string GetCurrentLanguageName(string cultureName)
        {
            var name = "en-US.xaml";
            switch (cultureName)
            {
                case "zh-Hans":
                    name = "zh-CN.xaml"; break;
                case "zh-Hant":
                    name = "zh-TW.xaml"; break;
                case "en":
                    name = "en-US.xaml"; break;
                case "ja-JP":
                    name = "ja-JP.xaml"; break;
                case "ko":
                    name = "ko.xaml"; break;
                case "zh-wyw":
                    name = "zh-wyw.xaml"; break;
                case "el":
                    name = "el.xaml"; break;
                case "de":
                    name = "de.xaml"; break;
                default:
                    name = cultureName + ".xaml"; break;
            }

            return name;
        }

        /// <summary>
        /// Returns the first configured culture whose SystemCode matches exactly and
        /// case-sensitively. When only one culture is configured, the lookup is forced to en, so a
        /// single non-en entry yields null; callers replace null with the default culture.
        /// </summary>
        public static ExCultureInfo GetCurrentCultureInfo(string languageName)
        {
            if (SystemConfig.Instance.Cultures.Count == 1)
                languageName = "en";
            return SystemConfig.Instance.Cultures.Where(o => string.Equals(o.SystemCode, languageName)).FirstOrDefault();
        }
        /// <summary>
        /// Same lookup, over the user's custom culture list.
        /// </summary>
        public static ExCultureInfo GetCurrentCustomCultureInfo(string languageName)
        {
            if (UserConfig.Instance.ExCultureInfos.Count == 1)
                languageName = "en";
            return UserConfig.Instance.ExCultureInfos.Where(o => string.Equals(o.SystemCode, languageName)).FirstOrDefault();
        }
        /// <summary>
        /// 多语言组合
        /// </summary>
        /// <param name="values">需要组合的字段集合</param>
        /// <returns></returns>
        public static string CombineMultiLanguage(List<string> values)
        {
            // Joins the values with a space, or with nothing under zh-Hans, zh-Hant and ja-JP.
            // Example: Save and File give Save File, or SaveFile under ja-JP. Null entries add
            // nothing, and a null or empty list gives an empty string.
            if (values != null && values.Count > 0)
            {
                var result = string.Empty;
                var interval = " ";
                switch (UserConfig.Instance.CurrentCulture)
                {
                    case "zh-Hans":
                    case "zh-Hant":
                    case "ja-JP":
                        interval = string.Empty;
                        break;
                }
                for (int i = 0; i < values.Count; i++)
                {
                    if (i == 0)
                    {
                        result += values[i];
                    }
                    else
                    {
                        result += $"{interval}" + values[i];
                    }
                }
                return result;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Read-only wrapper over one resource dictionary that returns a string resource by key.
    /// </summary>
    public class LanguageResource
    {
        private ResourceDictionary _LanguageResource { set; get; }

        /// <summary>
        /// 访问语言资源字符串。KEY=key
        /// </summary>
        /// <param name="key">资源 Key</param>
        /// <returns>资源字符串</returns>
        public string this[string key]
        {
            get
            {
                // Returns an empty string when no dictionary was found, when the key is missing,
                // or when its value is not a string.
                if (_LanguageResource != null && _LanguageResource.Contains(key))
                {
                    if (_LanguageResource[key] is string str)
                        return str;
                }

                return string.Empty;
            }
        }

        public LanguageResource(ResourceDictionary rd)
        {
            _LanguageResource = rd;
        }
    }
}
