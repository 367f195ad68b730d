using System;

namespace Nsb {
    public static class Uri {
        /// <summary>
        /// This page's origin, e.g. "http://127.0.0.1:8080".
        /// </summary>
        public static string Host {
            get { return (string)Script.Literal("window.location.protocol + '//' + window.location.host"); }
        }

        /// <summary>
        /// Joins the parts with exactly one slash between each two of them.
        /// </summary>
        public static string Join(params string[] parts) {
            string url = parts[0];
            for (int i = 1; i < parts.Length; i++) {
                url = url.ReplaceRegex((RegularExpression)Script.Literal(@"/\/+$/"), "") + "/"
                    + parts[i].ReplaceRegex((RegularExpression)Script.Literal(@"/^\/+/"), "");
            }
            return url;
        }

        /// <summary>
        /// Adds the query pair name=value (both URL-encoded) to url.
        /// </summary>
        public static string AddPair(string url, string name, string value) {
            return (string)Script.Literal("{0} + ({0}.indexOf('?') < 0 ? '?' : '&') + encodeURIComponent({1}) + '=' + encodeURIComponent({2})",
                url, name, value);
        }

        /// <summary>
        /// The text after the last "/" (a URL's file name); without a "/", the text after the last
        /// "." (a file name's extension).
        /// </summary>
        public static string End(string s) {
            string sep = (bool)Script.Literal("{0}.indexOf('/') >= 0", s) ? "/" : ".";
            return (string)Script.Literal("{0}.substr({0}.lastIndexOf({1}) + 1)", s, sep);
        }
    }
}
