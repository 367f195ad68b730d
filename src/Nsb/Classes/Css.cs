using System.Collections.Generic;
using jQueryApi;

namespace Nsb.Classes {
    public static class Css {
        static readonly Dictionary<string, bool> Added = new Dictionary<string, bool>();

        /// <summary>
        /// Adds a style element with css to the page head, once per key.
        /// </summary>
        public static void AddStyleOnce(string key, string css) {
            if (Added[key])
                return;
            Added[key] = true;
            jQuery.FromHtml("<style type='text/css'></style>").Text(css).AppendTo(jQuery.Select("head"));
        }

        /// <summary>
        /// Links the stylesheet at url into the page head.
        /// </summary>
        public static void AddStyleTag(string url) {
            jQuery.FromHtml("<link rel='stylesheet' type='text/css'/>").Attribute("href", url)
                .AppendTo(jQuery.Select("head"));
        }

        /// <summary>
        /// The selector of the element with this id.
        /// </summary>
        public static string TrueId(string id) {
            return "#" + id;
        }
    }
}
