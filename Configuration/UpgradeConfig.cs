/*
 * Keeps upgrade-related version and deployment values as a lazily created singleton and renders
 * them as one semicolon-separated Key=value string. Setters store raw values, while getters return
 * a Key=value; fragment. ToString concatenates these fragments in a fixed order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Configuration
{
    public class UpgradeConfig
    {
        private static UpgradeConfig _Instance;
        /// <summary>
        /// Double-checked locking: the lock is taken only while _Instance is null, and the second
        /// check stops two racing threads from both constructing an instance. The static locker
        /// field is initialized before its first use.
        /// </summary>
        public static UpgradeConfig Instance{
            get {
                if (_Instance == null)
                {
                    lock (locker){ 
                        if(_Instance == null)
                            _Instance = new UpgradeConfig();
                    }
                }
                return _Instance;
            }
        }

        private string _DeployRoot;
        private string _HostApp;
        private string _ControllerHardware;
        private string _Controller;
        private string _Theme;
        private string _Language;
        private string _IsLiquidControl;

        public string DeployRoot { get => "DeployRoot="+_DeployRoot+";"; set => _DeployRoot = value; }
        public string HostApp { get => "HostApp=" + _HostApp + ";"; set => _HostApp = value; }
        public string ControllerHardware { get => "ControllerHardware=" + _ControllerHardware + ";"; set => _ControllerHardware = value; }
        public string Controller { get => "Controller=" + _Controller + ";"; set => _Controller = value; }
        public string Theme { get => "Theme=" + _Theme + ";"; set => _Theme = value; }
        public string Language { get => "Language=" + _Language + ";"; set => _Language = value; }
        public string IsLiquidControl { get => "IsLiquidControl=" + _IsLiquidControl + ";"; set => _IsLiquidControl = value; }
        public string ModuleVersion { get => "ModuleVersion=" + _ModuleVersion + ";"; set => _ModuleVersion = value; }
        public string ModuleType { get => "ModuleType=" + _ModuleType + ";"; set => _ModuleType = value; }
        public string ModuleSN { get => "ModuleSN=" + _ModuleSN + ";"; set => _ModuleSN = value; }

        /// <summary>
        /// The module fields start empty, so their fragments read ModuleVersion=; and so on until
        /// they are set.
        /// </summary>
        private string _ModuleVersion = string.Empty;
        private string _ModuleType = string.Empty;
        private string _ModuleSN = string.Empty;

        private UpgradeConfig() {
            // DeployRoot is the folder three levels above the base directory, normalized by
            // DirectoryInfo.FullName.
            _DeployRoot = new DirectoryInfo($"{AppDomain.CurrentDomain.BaseDirectory}{@"..\..\..\"}").FullName;
            _HostApp = "V1.0.0.0";
            _ControllerHardware = "V0.0.1";
            _Controller = "1.0.0.1";
            _Theme = "Light";
            _Language = "zh-Hans";
            _IsLiquidControl = "true";
        }
        public override string ToString()
        {
            return new StringBuilder().Append(DeployRoot + HostApp + ControllerHardware + Controller + Theme + Language + IsLiquidControl+ModuleVersion+ ModuleType + ModuleSN).ToString();
        }
        static object locker = new object();
    }
}
