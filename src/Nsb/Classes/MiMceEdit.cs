namespace Nsb.Classes {
    /// <summary>
    /// TinyMCE's url converter, called by its dotted name: hands the call to the open MiManager.
    /// </summary>
    public static class MiMceEdit {
        public static string StaticUrlFilter(string url, string node, bool onSave) {
            return MiManager.Current == null ? url : MiManager.Current.UrlFilter(url, node, onSave);
        }
    }
}
