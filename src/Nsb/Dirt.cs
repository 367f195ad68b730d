namespace Nsb {
    /// <summary>
    /// Site paths (relative to the host) and the back-office flag.
    /// </summary>
    public static class Dirt {
        public static string FrontUrl = "/";
        public static string PluginUrl = "/wp-content/plugins/nsb/";
        public static string AppUrl = "/wp-content/plugins/nsb/app/";
        public static string NsbPluginUrl = "/wp-content/plugins/nsb/";
        public static bool BackOffice;
    }
}
