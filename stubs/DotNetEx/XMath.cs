// Stand-in for the outside library's numeric helpers (Xmas12.DotNetEx).
using System.Globalization;

namespace Xmas12.DotNetEx;

/// <summary>Floating-point comparisons with a tolerance of 1e-9 (absolute below 1, relative above).</summary>
public static class XMath
{
    private const double Tolerance = 1e-9;

    public static bool IsEqual(double a, double b) =>
        a == b || (!double.IsInfinity(a) && !double.IsInfinity(b) && Math.Abs(a - b) <= Tolerance * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b))));

    public static bool IsLessEqual(double a, double b) => a < b || IsEqual(a, b);

    public static bool IsGreater(double a, double b) => a > b && !IsEqual(a, b);
}

public static class XConvert
{
    /// <summary>Invariant text with <paramref name="digits"/> decimals; <paramref name="fixedDecimals"/> false trims trailing zeros.</summary>
    public static string ToString(double value, int digits, bool fixedDecimals)
    {
        digits = Math.Max(0, Math.Min(15, digits));
        string format = fixedDecimals ? "F" + digits : digits == 0 ? "0" : "0." + new string('#', digits);
        return value.ToString(format, CultureInfo.InvariantCulture);
    }
}
