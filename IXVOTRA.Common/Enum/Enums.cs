namespace IXVOTRA.Common.Enum
{
    /// <summary>State of the whole system, kept in XEnvironment.</summary>
    public enum SystemStatus { Initializing, SelfTesting, Ok, ReciprocationControlExecuting }

    /// <summary>What raised a diagnosis entry.</summary>
    public enum TriggerType { Online, MachineState, Tracking }

    /// <summary>What the controller is doing.</summary>
    public enum ControllerRunningStatus { Measure, Venting, Running, Exhausting, ProcessDiagnostic }

    /// <summary>How the auto-step points are made.</summary>
    public enum StepMode { Custom, PointCount, PercentSpan, StepValueKPa, UpAndDown }

    /// <summary>How the auto-step output travels between points.</summary>
    public enum TravelMode { Linear }

    /// <summary>Range selection of the controlling module.</summary>
    public enum RangeSelectionMode { Auto, Manual }
}

namespace IXVOTRA.Common.Enum
{
    /// <summary>A process diagnostic of the controller; the byte value is its wire code.</summary>
    public enum ControllerProcessTestType : byte
    {
        Other, SensorZeroDetection, MotorBackOutTest, BoosterCylinderMotorSpeedTest, AccumulatorChargingPressureTest,
        BoosterPumpBodyTest, FirstInspectionOfComponents, CapacitanceDeletionRulerMeasurement, BigPumpTest,
        LowPressureModulePressureLeakAndDrainTest, HighPressureModulePressureLeakAndDrainTest, HydraulicPlateSelfDiagnosis,
        BigPressureRunningInOfPistonSealingParts, PressureTest
    }

    /// <summary>Kind of an extra real-time reading in the live data.</summary>
    public enum ExtendInfoType { AcPressureFromSensor }
}
