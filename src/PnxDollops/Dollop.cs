namespace PnxDollops {
    /// <summary>
    /// Base of a site's settings class; passes on the dollops plug-in path.
    /// </summary>
    public class Dollop {
        public static string PnxDollopsUrl {
            get { return Grass.PnxDollopsUrl; }
        }
    }
}
