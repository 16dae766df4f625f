using IXVOTRA.BLL.Controller.Board;
using IXVOTRA.ConfigCenter;
using Xmas12.Business.Config;
using Xmas12.Business.PressureModule;
using Xmas12.Core;
using Xmas12.Log;

namespace IXVOTRA.BLL.NngService.ConfigHelper
{
    /// <summary>Applies the stored per-module settings when a pressure module is loaded.</summary>
    public static class ModuleConfigHelper
    {
        /// <summary>Sets the filter of each function item of the module from the module's stored entry; without one the module keeps its own.</summary>
        public static void PressureModuleConfigLoading(PressureModule module, ControlBoard board)
        {
            try
            {
                var stored = UserConfigManager.GetModuleFilterConfig().FirstOrDefault(o => o.ModuleId == module?.Id);
                if (stored == null) return;
                foreach (var item in module.Channel.FunctionalItems)
                {
                    FilterConfig filter = item.FuncMgr.configHelper.GetFilterConfig() ?? new FilterConfig();
                    filter.Enable = stored.FilterEnable;
                    filter.MaxDelta = stored.FilterMaxDelta_kPa;
                    filter.MaxDeltaUnit = PressureUnit.kPa;
                    item.FuncMgr.configHelper.SetFilterConfig(filter);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }
}
