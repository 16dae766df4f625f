namespace IXVOTRA.BLL
{
    internal static class ApplicationConfiguration
    {
        /// <summary>
        /// Must run before any window is created. SetCompatibleTextRenderingDefault throws once the
        /// first window exists.
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
#if NETCOREAPP
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        }
    }
}
