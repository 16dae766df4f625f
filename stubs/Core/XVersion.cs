// Stand-in for the outside library's version type (Xmas12.Core).
using System.Text.RegularExpressions;

namespace Xmas12.Core;

/// <summary>A version with a category, written "CATEGORY V1.2.3" ("V1.2.3" when the category is empty).</summary>
public class XVersion
{
    private static readonly Regex s_Text = new Regex(@"^\s*(?:(.*?)\s+)?[Vv](\d{1,9})\.(\d{1,9})\.(\d{1,9})\s*$");

    /// <summary>Empty category, 0.0.0.</summary>
    public static XVersion Default { get; } = new XVersion("", 0, 0, 0);

    public XVersion(string category, int major, int minor, int build)
    {
        Category = category?.Trim() ?? "";
        Major = major; Minor = minor; Build = build;
    }

    public string Category { get; }
    public int Major { get; }
    public int Minor { get; }
    public int Build { get; }

    /// <summary>Reads the text form; throws FormatException when it does not match.</summary>
    public static XVersion Parse(string text) =>
        TryParse(text, out XVersion v) ? v : throw new FormatException($"Not a version: '{text}'");

    /// <summary>Reads the text form; false (and null) when it does not match.</summary>
    public static bool TryParse(string text, out XVersion version)
    {
        Match m = text == null ? Match.Empty : s_Text.Match(text);
        version = m.Success ? new XVersion(m.Groups[1].Value, int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value)) : null;
        return m.Success;
    }

    public override string ToString() => (Category.Length > 0 ? Category + " " : "") + $"V{Major}.{Minor}.{Build}";
}
