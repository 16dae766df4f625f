using Xmas12.Log;
using System;
using System.Collections.Generic;
using System.IO;

namespace Configuration
{
    public class SystemConfig
    {
        private static SystemConfig _Instance;
        private static TargetHost _TargetHost = TargetHost.PC;
        private List<ExCultureInfo> _Cultures;
        private string _DefaultCulture;
        private List<ExDateFormatInfo> _DateFormats;
        private List<ExSeparatorInfo> _DateSeparators;

        private List<ExHandWriteCultureInfo> _HandWriteCultures;
        private List<ExTimeZoneInfo> _TimeZoneList;
        private string _defaultLogLever;
        public const string UpgradePackageSuffixName = "*.mpcupdate";
        /// <summary>
        /// The static constructor runs before this getter and leaves _Instance set on every path,
        /// so the null check normally finds an instance.
        /// </summary>
        public static SystemConfig Instance
        {
            get
            {             
                if (_Instance == null)
                    _Instance = new SystemConfig();
                return _Instance;
            }
        }
        static SystemConfig()
        { 
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\resources\ui", @"SystemConfig.json");
            string json = string.Empty;
            try
            {
                json = File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.Message);
                json = string.Empty;
            }
            if (string.IsNullOrEmpty(json))
            {
                LoadDefaultSystemConfig();
            }
            else
            {
                try
                {
                    // The file is read a second time here, so an error on this read goes to the
                    // catch and to the defaults.
                    _Instance = JsonSerializerHelper.Deserialize<SystemConfig>(File.ReadAllText(path));
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex.Message);
                    //出现异常，写入默认配置
                    LoadDefaultSystemConfig();
                }

                if (_Instance == null)
                {
                    //反序列化为空，则使用默认配置
                    LoadDefaultSystemConfig();
                }
            }            
        }
        List<string> _Passwords =null;

        bool _IsUpgrading = false;
        private SystemConfig()
        {
        }
        /// <summary>
        /// The defaults are one English culture, which is also the default culture, one yyyyMMdd
        /// date format with a / separator, English handwriting, one time zone and log level Trace.
        /// Passwords stay null.
        /// </summary>
        private static void LoadDefaultSystemConfig()
        {
            _Instance = new SystemConfig();
            _Instance.ProductID = "IXVOTRA";
            _Instance.Cultures = new List<ExCultureInfo>() { new ExCultureInfo() {
                SystemCode = "en",
                Name = "English",
                FontCode = "Font.En",
                FontSize="FontSize.En"
            } };
            _Instance.DefaultCulture = "en";
            _Instance.DateFormats = new List<ExDateFormatInfo>() { new ExDateFormatInfo() { 
                Code="yyyyMMdd",
                First="yyyy",
                Second="MM",
                Third="dd",
                IsCurrent=true
            } };
            _Instance.DateSeparators = new List<ExSeparatorInfo>() { new ExSeparatorInfo() { 
                Separator="/",
                IsCurrent=true
            } };
            _Instance.HandWriteCultures = new List<ExHandWriteCultureInfo>() { new ExHandWriteCultureInfo() { 
                CultureCode="en",
                CultureName="English",
                IsEnable=true
            } };
            _Instance.TimeZoneList = new List<ExTimeZoneInfo>() { new ExTimeZoneInfo() { 
                Code = "China Standard Time",
                Key = "ChinaStandardTime",
                UTC = "(UTC+08:00)"
            } };
            _Instance.DefaultLogLever = "Trace";
        }
        /// <summary>
        /// 产品ID
        /// </summary>
        public string ProductID { get; set; }
        /// <summary>
        /// Fixed at PC; no member of this class changes it.
        /// </summary>
        public static TargetHost TargetHost
        {
            get { return _TargetHost; }
        }
        public List<ExCultureInfo> Cultures
        {
            get { return _Cultures; }
            set { _Cultures = value; }
        }
        public string DefaultCulture
        {
            get { return _DefaultCulture; }
            set { _DefaultCulture = value; }
        }
        public List<ExDateFormatInfo> DateFormats
        {
            get { return _DateFormats; }
            set { _DateFormats = value; }
        }
        public List<ExSeparatorInfo> DateSeparators
        {
            get { return _DateSeparators; }
            set { _DateSeparators = value; }
        }

        public string UserPassword { get; set; }
        public string ManufacturerPassword { get; set; }
        public string EngineerPassword { get; set; }

        /// <summary>
        /// Built once from UserPassword, ManufacturerPassword and EngineerPassword on first read,
        /// then cached. Later changes to those three are not reflected, and a null password becomes
        /// a null entry.
        /// </summary>
        public List<string> Passwords { get {
                if (_Passwords == null)
                    _Passwords = new List<string>() { UserPassword, ManufacturerPassword, EngineerPassword };
                return _Passwords; } }
        public List<ExHandWriteCultureInfo> HandWriteCultures
        {
            get { return _HandWriteCultures; }
            set { _HandWriteCultures = value; }
        }
        public List<ExTimeZoneInfo> TimeZoneList
        {
            get { return _TimeZoneList; }
            set { _TimeZoneList = value; }
        }
        public string DefaultLogLever
        {
            get { return _defaultLogLever; }
            set { _defaultLogLever = value; }
        }        
        /// <summary>
        /// Unlike the other paths, this one is not anchored at the base directory, so it resolves
        /// against the process working directory.
        /// </summary>
        public string NTPServerJson { get { return Path.Combine(@"..\..\..\resources\ui", "NTPServerList.json"); } }
        /// <summary>
        /// Each read resolves update\Tem\UpgradePackage three levels above the base directory and
        /// creates the folder if it is missing, so even reading this property can write to disk.
        /// </summary>
        public string UserUpgradePackage{
            get {
                DirectoryInfo userAppRootDirectory = new DirectoryInfo($"{AppDomain.CurrentDomain.BaseDirectory}{@"..\..\..\"}");
                var tmpPackagePath = Path.Combine(userAppRootDirectory.FullName, @"update\Tem\UpgradePackage");
                if (!Directory.Exists(tmpPackagePath))
                {
                    Directory.CreateDirectory(tmpPackagePath);
                }
                return tmpPackagePath;
            }
        }
        public bool IsUpgrading { get => _IsUpgrading; set => _IsUpgrading = value; }
    }
}
