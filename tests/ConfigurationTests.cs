/*
 * Exercises the configuration helpers: key-based encryption and SHA-1 hashing, JSON round trips,
 * the system settings read from a JSON file, the upgrade description string, and saving and
 * loading user settings at a path the test redirects. xUnit builds a new instance for every test,
 * so the constructor rewrites the system file before each one. Because SystemConfig reads that
 * file only once, every test sees the same content whichever test runs first. The user settings
 * test puts its file in a temporary folder and restores the static path afterwards, so it leaves
 * no state behind.
 */
using System.Text.RegularExpressions;
using Configuration;

namespace IXVOTRA.Tests
{
    /// <summary>The plain-.NET jobs of Configuration. One class, so its tests run one at a time.</summary>
    public class ConfigurationTests
    {
        // SystemConfig reads this file once, on first use; every test writes it first.
        private static readonly string s_SystemJson = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\resources\ui", "SystemConfig.json");

        /// <summary>
        /// Writes one German culture, "de" as default culture and three passwords.
        /// SystemConfigReadsItsJson and the defaults that UserConfig.Load falls back to both rely
        /// on these values.
        /// </summary>
        public ConfigurationTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_SystemJson));
            File.WriteAllText(s_SystemJson, "{\"ProductID\":\"IXVOTRA\",\"DefaultCulture\":\"de\",\"DefaultLogLever\":\"Info\"," +
                "\"Cultures\":[{\"SystemCode\":\"de\",\"Name\":\"Deutsch\",\"FontCode\":\"Font.De\",\"FontSize\":\"FontSize.De\"}]," +
                "\"UserPassword\":\"u\",\"ManufacturerPassword\":\"m\",\"EngineerPassword\":\"e\"}");
        }

        [Fact]
        public void EncryptDecryptRoundTripAndHash()
        {
            // The text mixes ASCII, a slash and CJK characters, so the round trip also covers
            // non-ASCII text.
            const string plain = "Druck 100 kPa / 压力";
            string cipher = EncryptHelper.Encrypt(plain);
            Assert.NotEqual(plain, cipher);
            // The same input gives the same cipher twice, so encryption with the default key is
            // expected to be deterministic.
            Assert.Equal(cipher, EncryptHelper.Encrypt(plain));
            Assert.Equal(plain, EncryptHelper.Decrypt(cipher));
            Assert.Equal(plain, EncryptHelper.Decrypt(EncryptHelper.Encrypt(plain, "k2"), "k2"));
            // A wrong key must not recover the text; this assert passes whether Decrypt returns
            // garbled text or null.
            Assert.NotEqual(plain, EncryptHelper.Decrypt(cipher, "other key"));
            // Input that is not valid Base64 yields null instead of an exception.
            Assert.Null(EncryptHelper.Decrypt("not base64!"));
            // The hash of "abc" is compared with a fixed Base64 digest, while empty input gives an
            // empty string rather than the hash of nothing.
            Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", EncryptHelper.SHA1Encrypt("abc"));
            Assert.Equal(string.Empty, EncryptHelper.SHA1Encrypt(""));
        }

        [Fact]
        public void JsonSerializeDeserializeRoundTrip()
        {
            var info = new ExCultureInfo { SystemCode = "ko", Name = "한국어", FontCode = "Font.Ko", FontSize = "FontSize.Ko" };
            var back = JsonSerializerHelper.Deserialize<ExCultureInfo>(JsonSerializerHelper.Serialize(info));
            Assert.Equal(new[] { "ko", "한국어", "Font.Ko", "FontSize.Ko" }, new[] { back.SystemCode, back.Name, back.FontCode, back.FontSize });
            Assert.Equal("ko", JsonSerializerHelper.Deserialize<ExCultureInfo>(JsonSerializerHelper.SerializeToString(info)).SystemCode);
            // Both Deserialize overloads return null for null input instead of throwing.
            Assert.Null(JsonSerializerHelper.Deserialize<ExCultureInfo>((byte[])null));
            Assert.Null(JsonSerializerHelper.Deserialize<ExCultureInfo>((string)null));
        }

        [Fact]
        public void SystemConfigReadsItsJson()
        {
            var config = SystemConfig.Instance;
            Assert.Equal("de", config.DefaultCulture);
            Assert.Equal("Info", config.DefaultLogLever);
            Assert.Equal("Font.De", config.Cultures.Single().FontCode);
            // Passwords lists the user, manufacturer and engineer passwords in that order.
            Assert.Equal(new[] { "u", "m", "e" }, config.Passwords);
        }

        [Fact]
        public void UpgradeConfigDescribesTheInstallation()
        {
            var upgrade = UpgradeConfig.Instance;
            // ToString joins Key=Value pairs, each ending in ';'. DeployRoot only needs to be
            // non-empty, and the three module fields are empty by default.
            Assert.Matches("^DeployRoot=.+;HostApp=V1\\.0\\.0\\.0;ControllerHardware=V0\\.0\\.1;Controller=1\\.0\\.0\\.1;Theme=Light;" +
                "Language=zh-Hans;IsLiquidControl=true;ModuleVersion=;ModuleType=;ModuleSN=;$", upgrade.ToString());
            // The instance is shared by the whole run, so the serial number is reset in finally.
            upgrade.ModuleSN = "SN42";
            try { Assert.EndsWith("ModuleType=;ModuleSN=SN42;", upgrade.ToString()); }
            finally { upgrade.ModuleSN = string.Empty; }
        }

        [Fact]
        public void UserConfigSavesAndLoads()
        {
            // FilePath is static, so its old value is kept and restored; the GUID gives each run
            // its own folder.
            string old = UserConfig.FilePath;
            string dir = Path.Combine(Path.GetTempPath(), "ixvotra-user-" + Guid.NewGuid().ToString("N"));
            UserConfig.FilePath = Path.Combine(dir, "ui", "UserConfig.json");
            try
            {
                var config = UserConfig.Load();
                // The tones default to enabled.
                Assert.Equal("de", config.CurrentCulture); // no file: the system's default culture
                Assert.True(config.IsEnableButtonTone && config.IsEnablePromptTone);

                config.CurrentCulture = "xx";
                config.IsCustomCulture = true;
                config.IsEnablePromptTone = false;
                config.ExCultureInfos.Add(new ExCultureInfo { SystemCode = "xx", FontCode = "Font.Xx" });
                Assert.True(config.Save());

                var loaded = UserConfig.Load();
                Assert.Equal("xx", loaded.CurrentCulture);
                Assert.True(loaded.IsCustomCulture);
                Assert.False(loaded.IsEnablePromptTone);
                Assert.Equal("Font.Xx", loaded.ExCultureInfos.Single().FontCode);

                // Unreadable JSON makes Load fall back to the defaults instead of throwing.
                File.WriteAllText(UserConfig.FilePath, "{ broken");
                Assert.Equal("de", UserConfig.Load().CurrentCulture);

                // A plain file named "file" sits where the save folder would have to be, so Save
                // cannot write and returns false instead of throwing.
                File.WriteAllText(Path.Combine(dir, "file"), "");
                UserConfig.FilePath = Path.Combine(dir, "file", "UserConfig.json");
                Assert.False(config.Save());
            }
            finally
            {
                UserConfig.FilePath = old;
                // The recursive delete also removes the nested ui folder.
                Directory.Delete(dir, true);
            }
        }
    }
}
