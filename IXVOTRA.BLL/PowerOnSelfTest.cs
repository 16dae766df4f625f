/*
 * Runs the controller's power-on diagnosis while the system status reads self-testing, storing
 * each reported progress value in a static field that Program.GetSystemInfo reads. Status goes
 * back to Ok once the diagnosis call returns normally.
 */
using IXVOTRA.BLL.Controller;
using IXVOTRA.Common;
using IXVOTRA.Common.Enum;

namespace IXVOTRA.BLL
{
    /// <summary>
    /// 开机自检测试
    /// </summary>
    internal class PowerOnSelfTest
    {
        private static int _Progress;
        public static int Progress
        {
            get => _Progress; private set => _Progress = value;
        }

        public static void Start(BaseController controller)
        {
            Progress = 0;
            XEnvironment.SystemStatus = SystemStatus.SelfTesting;        // 自检状态
            controller.StartPowerOnDiagnosis((progress) =>
            {
                Progress = progress;

                return Progress;
            }, Progress, 100, 60000);
            XEnvironment.SystemStatus = SystemStatus.Ok;        //  恢復正常状态状态
        }
    }
}
