/*
 * Applies the saved culture to threads and WPF elements at startup, saves a culture change and
 * then shuts the application down, and reports the current culture code.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace Configuration
{
    public class LocalizationService
    {
        public static void SetDefaultCulture()
        {
            try
            {
                // The user's saved culture overrides the system default whenever it is non-empty.
                var culture = SystemConfig.Instance.DefaultCulture;
                if (!string.IsNullOrEmpty(UserConfig.Instance.CurrentCulture))
                    culture = UserConfig.Instance.CurrentCulture;

                var cultureInfo = new CultureInfo(culture);
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                // OverrideMetadata can run only once per type, so a second call throws. That
                // exception and an unknown culture name are both swallowed by the empty catch,
                // which leaves any settings already applied in place.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.IetfLanguageTag)));
            }
            catch { }
        }

        public static void SetCulture(string culture, Func<bool> saveFunc)
        {
            // The culture stays changed in memory even if saving fails; the application shuts down
            // only when saveFunc returns true.
            UserConfig.Instance.CurrentCulture = culture;
            if (saveFunc.Invoke())
            {
                Application.Current.Shutdown();
            }
        }

        public static string GetCurrentCultureCode()
        {
            var culture = UserConfig.Instance.CurrentCulture;
            var cultureInfo = UserConfig.Instance.IsCustomCulture ? UserConfig.Instance.ExCultureInfos.Where(x => x.SystemCode == culture)?.FirstOrDefault() : SystemConfig.Instance.Cultures.Where(x => x.SystemCode == culture)?.FirstOrDefault();
            if (cultureInfo != null)
            {
                return cultureInfo.SystemCode;
            }
            else
            {
                return culture;
            }
        }
    }
}
