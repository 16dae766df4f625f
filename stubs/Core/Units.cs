// Stand-in for the outside library's units and unit conversion (Xmas12.Core).
using Xmas12.Log;

namespace Xmas12.Core;

public enum PressureType { Gauge, Absolute, Positive }

/// <summary>A unit of measure.</summary>
public class Unit
{
    protected Unit(int id, string name) { Id = id; Name = name ?? ""; }

    public int Id { get; }
    public string Name { get; }

    public override string ToString() => Name;

    /// <summary>Converts between two pressure units (through kPa); NaN when either is null or not a pressure unit.</summary>
    public static double Convert(double value, Unit from, Unit to)
    {
        if (!(from is PressureUnit f) || !(to is PressureUnit t)) return double.NaN;
        return ReferenceEquals(f, t) ? value : PressureUnit.ConvertFromKPa(PressureUnit.ConverttoKPa(value, f), t);
    }
}

/// <summary>A pressure unit, defined by how many kPa one unit is.</summary>
public class PressureUnit : Unit
{
    public static readonly PressureUnit kPa = new PressureUnit(1, "kPa", 1);

    private static readonly PressureUnit[] s_BuiltIn =
    {
        kPa, new PressureUnit(2, "Pa", 0.001), new PressureUnit(3, "MPa", 1000), new PressureUnit(4, "bar", 100),
        new PressureUnit(5, "mbar", 0.1), new PressureUnit(6, "psi", 6.894757293168361), new PressureUnit(7, "mmHg", 0.133322387415),
        new PressureUnit(8, "inHg", 3.386388640341), new PressureUnit(9, "mmH2O", 0.00980665), new PressureUnit(10, "inH2O", 0.24908891),
        new PressureUnit(11, "kgf/cm2", 98.0665), new PressureUnit(12, "atm", 101.325),
    };
    private static volatile PressureUnit[] s_Custom = new PressureUnit[0];

    private readonly double _kPaPerUnit;

    private PressureUnit(int id, string name, double kPaPerUnit) : base(id, name) { _kPaPerUnit = kPaPerUnit; }

    /// <summary>A unit where one unit equals <paramref name="factor"/> of the built-in unit named <paramref name="refUnit"/>.</summary>
    public PressureUnit(int id, string name, string refUnit, double factor) : base(id, name)
    {
        PressureUnit r = Find(s_BuiltIn, refUnit);
        if (r == null) LogHelper.Error($"Pressure unit '{name}': unknown reference unit '{refUnit}'");
        _kPaPerUnit = r == null ? double.NaN : factor * r._kPaPerUnit;
    }

    public bool IsCustomized { get; set; }

    /// <summary>Replaces the registered custom units.</summary>
    public static void RegisterCustomUnits(PressureUnit[] units) => s_Custom = units?.Where(u => u != null).ToArray() ?? new PressureUnit[0];

    private static PressureUnit Find(PressureUnit[] units, string name) =>
        units.FirstOrDefault(u => u.Name == name) ?? units.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

    public static double ConvertFromKPa(double value_kPa, PressureUnit to) => to == null ? double.NaN : value_kPa / to._kPaPerUnit;

    public static double ConverttoKPa(double value, PressureUnit from) => from == null ? double.NaN : value * from._kPaPerUnit;
}
