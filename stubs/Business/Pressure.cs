// Stand-in for the outside library's pressure modules, channels and functional items
// (Xmas12.Business.*): plain data that the project's board classes fill from the board.
using Xmas12.Business.Config;
using Xmas12.Business.Pressure;
using Xmas12.Core;

namespace Xmas12.Business.PressureModule
{
    /// <summary>A pressure sensor module of the board.</summary>
    public class PressureModule
    {
        public PressureModule(int id, string name, bool isInnerModule, PressureType pType, params (double lrv, double urv)[] ranges_kPa)
        {
            Id = id; Name = name; IsInnerModule = isInnerModule;
            Channel = new PressureChannel(this, pType, ranges_kPa);
        }

        public int Id { get; }
        public string Name { get; }
        public bool IsInnerModule { get; }
        public bool IsOnline { get; set; }
        public PressureChannel Channel { get; }
        public PMCommands PMCommands { get; } = new PMCommands();
    }

    /// <summary>A module of the board's own make.</summary>
    public class TelveriaPressureModule : PressureModule
    {
        public TelveriaPressureModule(int id, string name, bool isInnerModule, PressureType pType, params (double lrv, double urv)[] ranges_kPa)
            : base(id, name, isInnerModule, pType, ranges_kPa) { }
    }

    /// <summary>Commands to one module; the board keeps Temperature current.</summary>
    public class PMCommands
    {
        public float? Temperature { get; set; }

        /// <summary>False when the module has not reported a temperature.</summary>
        public bool ReadTemperature(out float temperature)
        {
            temperature = Temperature ?? float.NaN;
            return Temperature.HasValue;
        }
    }

    /// <summary>The measuring channel of a module with its ranges.</summary>
    public class PressureChannel
    {
        public PressureChannel(PressureModule module, PressureType pType, (double lrv, double urv)[] ranges_kPa)
        {
            Module = module; PType = pType;
            foreach (var r in ranges_kPa) FunctionalItems.Add(new PressureFunctionalItem(this, r.lrv, r.urv));
            if (ranges_kPa.Length > 1) FunctionalItems.Add(new PressureFunctionalItem_AutoRange(this, ranges_kPa.Min(r => r.lrv), ranges_kPa.Max(r => r.urv)));
            SelectedPressureFunctionalItem = FunctionalItems.FirstOrDefault();
        }

        public PressureModule Module { get; }
        public PressureType PType { get; set; }
        public PressureUnit PUnit { get; set; } = PressureUnit.kPa;
        public IList<PressureFunctionalItem> FunctionalItems { get; } = new List<PressureFunctionalItem>();
        public IList<PressureFunctionalItem> PressureFunctionalItems => FunctionalItems;
        public PressureFunctionalItem SelectedPressureFunctionalItem { get; set; }
        /// <summary>Range of the whole channel, in Pa.</summary>
        public PressureRange Range => new PressureRange(FunctionalItems.Min(o => o.InnerRange.LRV_kPa) * 1e3, FunctionalItems.Max(o => o.InnerRange.URV_kPa) * 1e3);
        public bool IsAutoRangeEnabled { get; private set; }

        /// <summary>With auto range on, the auto-range item is selected; off, the first fixed one.</summary>
        public void SetIsAutoRangeEnabled(bool enable)
        {
            IsAutoRangeEnabled = enable;
            var auto = FunctionalItems.FirstOrDefault(o => o is PressureFunctionalItem_AutoRange);
            if (enable && auto != null) SelectedPressureFunctionalItem = auto;
            else if (!enable && SelectedPressureFunctionalItem is PressureFunctionalItem_AutoRange) SelectedPressureFunctionalItem = FunctionalItems[0];
        }
    }
}

namespace Xmas12.Business.Pressure
{
    using Xmas12.Business.PressureModule;
    using Xmas12.Business.ProcessFunctions;

    /// <summary>Lower and upper range values.</summary>
    public class PressureRange
    {
        public PressureRange(double lrv, double urv) { LRV = lrv; URV = urv; }
        public double LRV { get; }
        public double URV { get; }
        public double Span => URV - LRV;
    }

    /// <summary>The range in kPa.</summary>
    public class InnerRange
    {
        public double LRV_kPa { get; set; }
        public double URV_kPa { get; set; }
    }

    /// <summary>One measuring/control range of a channel.</summary>
    public class PressureFunctionalItem
    {
        public PressureFunctionalItem(PressureChannel channel, double lrv_kPa, double urv_kPa)
        {
            Channel = channel;
            InnerRange = new InnerRange { LRV_kPa = lrv_kPa, URV_kPa = urv_kPa };
        }

        public int LogicalId { get; set; }
        public PressureChannel Channel { get; }
        public InnerRange InnerRange { get; }
        public PressureUnit PUnit { get; set; } = PressureUnit.kPa;
        /// <summary>The range in PUnit.</summary>
        public PressureRange Range => new PressureRange(PressureUnit.ConvertFromKPa(InnerRange.LRV_kPa, PUnit), PressureUnit.ConvertFromKPa(InnerRange.URV_kPa, PUnit));
        public VarMgr VarMgr { get; } = new VarMgr();
        public FuncMgr FuncMgr { get; } = new FuncMgr();
    }

    /// <summary>The item that switches between the channel's ranges by itself.</summary>
    public class PressureFunctionalItem_AutoRange : PressureFunctionalItem
    {
        public PressureFunctionalItem_AutoRange(PressureChannel channel, double lrv_kPa, double urv_kPa) : base(channel, lrv_kPa, urv_kPa) { }
    }

    /// <summary>A pressure reading.</summary>
    public class TPressureVar
    {
        public TPressureVar(double value_kPa) { Value_kPa = value_kPa; }
        public double Value_kPa { get; }
    }

    /// <summary>The item's variables; Ref.PV is the present value (a TPressureVar once read).</summary>
    public class VarMgr
    {
        public VarRef Ref { get; } = new VarRef();
    }

    public class VarRef
    {
        public object PV { get; set; }
    }

    /// <summary>The item's process functions (tare, filter) and their settings.</summary>
    public class FuncMgr
    {
        private readonly List<object> _Functions = new List<object> { new Tare() };

        public FilterConfigHelper configHelper { get; } = new FilterConfigHelper();

        public T GetProcessFunction<T>() => _Functions.OfType<T>().FirstOrDefault();
    }

    /// <summary>Keeps the item's filter settings.</summary>
    public class FilterConfigHelper
    {
        private FilterConfig _Filter = new FilterConfig { Enable = true, MaxDelta = 1, MaxDeltaUnit = PressureUnit.kPa };

        /// <summary>A copy, so changes count only through SetFilterConfig.</summary>
        public FilterConfig GetFilterConfig() => new FilterConfig { Enable = _Filter.Enable, MaxDelta = _Filter.MaxDelta, MaxDeltaUnit = _Filter.MaxDeltaUnit };

        public void SetFilterConfig(FilterConfig config) => _Filter = config ?? throw new ArgumentNullException(nameof(config));
    }
}

namespace Xmas12.Business.Config
{
    /// <summary>Filter of a functional item: readings jumping more than MaxDelta are smoothed.</summary>
    public class FilterConfig
    {
        public bool Enable { get; set; }
        public double MaxDelta { get; set; }
        public PressureUnit MaxDeltaUnit { get; set; }
    }
}

namespace Xmas12.Business.ProcessFunctions
{
    /// <summary>The tare of a functional item: a value taken off every reading while enabled.</summary>
    public class Tare
    {
        public bool Enable { get; set; }
        public double Value_kPa { get; set; }
    }
}
