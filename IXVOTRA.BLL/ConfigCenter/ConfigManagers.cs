/*
 * Loads the user and manufacturer settings from JSON files in the settings folder under
 * ConfigDefine.CurrentPath, each on first use, and caches the result in a static field until its
 * Load method runs again. SettingsFile does every file read, write and backup copy under one
 * shared lock. A missing or unreadable file gives the type's defaults instead of an error.
 */
using IXVOTRA.BLL.Product;
using IXVOTRA.Common;
using IXVOTRA.Common.CConf;
using IXVOTRA.Common.Constants;
using IXVOTRA.ConfigCenter.Config;
using Newtonsoft.Json;
using Xmas12.Log;

namespace IXVOTRA.ConfigCenter
{
    /// <summary>The user settings, read from settings/user.json (defaults when it is missing).</summary>
    public static class UserConfigManager
    {
        private static UserConfig s_Config;

        private static UserConfig Current
        {
            get
            {
                if (s_Config == null) LoadConfig();
                return s_Config;
            }
        }

        /// <summary>
        /// This replaces the cached settings, and section objects handed out earlier keep pointing
        /// at the old ones.
        /// </summary>
        public static void LoadConfig()
        {
            s_Config = SettingsFile.Read<UserConfig>(SettingsFileNames.User);
        }

        /// <summary>
        /// This returns the live section object, so a caller's changes show in later calls. Only
        /// GetAutoStepConfig hands out a copy.
        /// </summary>
        public static CustomPressureUnitConfig GetCustomPressureUnitConfig() => Current.CustomPressureUnit;

        /// <summary>A fresh copy on each call, so the caller may change it.</summary>
        public static AutoStepConfig GetAutoStepConfig() => SettingsFile.Clone(Current.AutoStep);

        public static GPIBConfig GetGPIBConfig() => Current.GPIB;

        public static PersonalizationConfig GetPersonalizationConfig() => Current.Personalization;

        public static WLANConfig GetWLANConfig() => Current.WLAN;

        public static List<ModuleFilterConfig> GetModuleFilterConfig() => Current.ModuleFilters;

        public static ExtInterfaceConfig GetExtInterfaceConfig() => Current.ExtInterface;
    }

    /// <summary>The manufacturer settings, read from settings/product.json (defaults when it is missing).</summary>
    public static class MfrConfigManager
    {
        private static ProductConfig s_Config;

        private static ProductConfig Current
        {
            get
            {
                if (s_Config == null) LoadProduct();
                return s_Config;
            }
        }

        public static void LoadProduct()
        {
            s_Config = SettingsFile.Read<ProductConfig>(SettingsFileNames.Product);
            // Read never returns null, and null JSON values are skipped, so the default Product
            // stays in place when the file leaves it out or sets it to null.
            LogHelper.Info("Product {0} ({1})", s_Config.Product.ModelName, s_Config.Product.Category);
        }

        public static CommonBoardFeatureConfig GetCommonBoardFeatureConfig() => Current.CommonBoardFeature;
    }

    /// <summary>Keeps a copy of the settings that last started well.</summary>
    public static class ConfigBackupHelper
    {
        /// <summary>Copies the settings folder's json files to its "last" subfolder, replacing older copies; errors are logged.</summary>
        public static void BackupToLast()
        {
            try
            {
                // The backup holds the file lock so that a Write cannot be copied half-written.
                lock (SettingsFile.SyncRoot)
                {
                    if (!Directory.Exists(SettingsFile.Folder)) return;
                    string last = Path.Combine(SettingsFile.Folder, SettingsFileNames.LastFolder);
                    Directory.CreateDirectory(last);
                    foreach (string file in Directory.GetFiles(SettingsFile.Folder, "*.json"))
                    {
                        // Only the top-level json files are copied, overwriting copies of the same
                        // name. A failure partway leaves the files already copied in place.
                        File.Copy(file, Path.Combine(last, Path.GetFileName(file)), true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }

    /// <summary>Reads and writes the JSON files of the settings folder beside the exe.</summary>
    internal static class SettingsFile
    {
        /// <summary>
        /// Ignore skips null JSON values so the defaults remain. Replace builds new lists and
        /// nested objects instead of adding to the default ones.
        /// </summary>
        private static readonly JsonSerializerSettings s_Json = new() { NullValueHandling = NullValueHandling.Ignore, ObjectCreationHandling = ObjectCreationHandling.Replace };

        internal static readonly object SyncRoot = new object();

        internal static string Folder => Path.Combine(ConfigDefine.CurrentPath, SettingsFileNames.Folder);

        /// <summary>A missing or unreadable file gives a new T (the error is logged).</summary>
        internal static T Read<T>(string name) where T : new()
        {
            string path = Path.Combine(Folder, name);
            try
            {
                lock (SyncRoot)
                {
                    // A file that holds just null also gives a new T.
                    if (File.Exists(path)) return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), s_Json) ?? new T();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            return new T();
        }

        /// <summary>
        /// Unlike Read, Write does not catch errors, so they reach the caller.
        /// </summary>
        internal static void Write(string name, object value)
        {
            lock (SyncRoot)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, name), JsonConvert.SerializeObject(value, Formatting.Indented));
            }
        }

        /// <summary>
        /// This makes a deep copy by a JSON round trip, which covers only what Json.NET serializes.
        /// </summary>
        internal static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value), s_Json);
    }
}
