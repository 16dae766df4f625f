using Xmas12.Log;
using System;
using System.Collections.Generic;
using System.IO;

namespace Configuration
{
    /// <summary>
    /// The user's UI settings (culture, custom cultures, tones), kept as JSON in UserConfig.json
    /// beside the custom languages and fonts (..\..\..\config\ui). A missing or unreadable file
    /// gives the defaults: the system's default culture and both tones on.
    /// </summary>
    public class UserConfig
    {
        private static UserConfig _Instance;
        internal static string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\config\ui", "UserConfig.json");

        public static UserConfig Instance
        {
            get { return _Instance ?? (_Instance = Load()); }
        }

        private UserConfig()
        {
        }

        internal static UserConfig Load()
        {
            UserConfig config = null;
            try
            {
                if (File.Exists(FilePath))
                    config = JsonSerializerHelper.Deserialize<UserConfig>(File.ReadAllText(FilePath));
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.Message);
            }
            config = config ?? new UserConfig();
            if (string.IsNullOrEmpty(config.CurrentCulture))
                config.CurrentCulture = SystemConfig.Instance.DefaultCulture;
            return config;
        }

        /// <summary>Writes the settings to the file; false (and logged) when it cannot be written.</summary>
        public bool Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializerHelper.SerializeToString(this));
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.Message);
                return false;
            }
        }

        /// <summary>SystemCode of the current culture, e.g. "en".</summary>
        public string CurrentCulture { get; set; }
        /// <summary>True when CurrentCulture is one of ExCultureInfos rather than of SystemConfig.Cultures.</summary>
        public bool IsCustomCulture { get; set; }
        /// <summary>The cultures the user added (dictionaries under ..\..\..\config\ui).</summary>
        public List<ExCultureInfo> ExCultureInfos { get; set; } = new List<ExCultureInfo>();
        public bool IsEnableButtonTone { get; set; } = true;
        public bool IsEnablePromptTone { get; set; } = true;
    }
}
