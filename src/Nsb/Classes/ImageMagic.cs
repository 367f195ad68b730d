using Awaiter;

namespace Nsb.Classes {
    public static class ImageMagic {
        /// <summary>
        /// Result: the image at url as a data URL "data:&lt;type&gt;;base64,...".
        /// </summary>
        public static void GetDataUrlAw(Await awp, string url, string type) {
            HostCall.PostAw(awp, "DataUrl.php", new Dictionary("url", url, "type", type), "text");
        }
    }
}
