using IXVOTRA.BLL.Controller.Liquid;
using IXVOTRA.BLL.Controller.Liquid.Board;
using IXVOTRA.BLL.NngService;
using IXVOTRA.Common.Enum;
using IXVOTRA.ConfigCenter;
using Xmas12.Business.PressureModule;
using Xmas12.Core;

namespace IXVOTRA.BLL
{
    /// <summary>
    /// 软件监察配置保存器
    /// </summary>
    public class ControllerWatcher
    {
    }
}
