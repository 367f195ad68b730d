using System;

namespace Nsb {
    public static class Transform {
        /// <summary>
        /// Text as HTML: &amp; &lt; &gt; and " escaped, line breaks as &lt;br&gt;.
        /// </summary>
        public static string Htmlize(string text) {
            return text.ReplaceRegex((RegularExpression)Script.Literal("/&/g"), "&amp;")
                .ReplaceRegex((RegularExpression)Script.Literal("/</g"), "&lt;")
                .ReplaceRegex((RegularExpression)Script.Literal("/>/g"), "&gt;")
                .ReplaceRegex((RegularExpression)Script.Literal("/\"/g"), "&quot;")
                .ReplaceRegex((RegularExpression)Script.Literal(@"/\r\n|\r|\n/g"), "<br>");
        }
    }
}
