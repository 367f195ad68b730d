namespace PnxDollops {
    public static class Grass {
        /// <summary>
        /// Path of the dollops plug-in (set by the site at load).
        /// </summary>
        public static string PnxDollopsUrl;
    }
}
