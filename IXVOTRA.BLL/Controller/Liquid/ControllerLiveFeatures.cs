/*
 * Holds one adjustable live reading, the internal pump's vacuum ability percent, in a plain value
 * type.
 */
using Xmas12.Core;

namespace IXVOTRA.BLL.Controller.Liquid {
    public struct ControllerLiveFeatures {
        private float _InternalPumpVacuumAbilityPercent;
        public float InternalPumpVacuumAbilityPercent {
            get { return _InternalPumpVacuumAbilityPercent; }
            set { _InternalPumpVacuumAbilityPercent = value; }
        }
    }

}
