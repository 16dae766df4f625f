// Stand-in for the outside library's OS helpers (Xmas12.OS, Xmas12.OS.Native, Xmas12.OS.Threading).
using System.Diagnostics;
using Xmas12.Log;

namespace Xmas12.OS
{
    public static class Helper
    {
        /// <summary>True only on a Windows host whose environment sets IXVOTRA_IPC=1 (the product's panel PC).</summary>
        public static bool IsIPCMachine =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.GetEnvironmentVariable("IXVOTRA_IPC") == "1";
    }
}

namespace Xmas12.OS.Native
{
    public static class NativeMethods
    {
        /// <summary>Whether a process of this name runs here (names compared without ".exe", ignoring case).</summary>
        public static bool IsProcessRunning(string exeName)
        {
            string name = Bare(exeName);
            if (name.Length == 0) return false;
            try
            {
                foreach (Process p in Process.GetProcesses())
                    using (p)
                    {
                        try { if (string.Equals(Bare(p.ProcessName), name, StringComparison.OrdinalIgnoreCase)) return true; }
                        catch (InvalidOperationException) { } // exited meanwhile
                    }
            }
            catch (Exception ex) { LogHelper.Error(ex); }
            return false;
        }

        private static string Bare(string name)
        {
            name = name?.Trim() ?? "";
            return name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        }
    }
}

// GasControllerMainForm imports this namespace and calls nothing of it; a type keeps the namespace in the assembly.
namespace Xmas12.OS.Threading
{
    public static class ThreadHelper
    {
    }
}
