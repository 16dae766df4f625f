// Stand-in for the outside library's diagnosis log levels (Xmas12.Diagnosis).
namespace Xmas12.Diagnosis;

/// <summary>How an exception entry is kept: tracked live, recorded only, or ignored.</summary>
public enum ExceptionLogLevel { Tracking, Recording, Ignored }
