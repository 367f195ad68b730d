using System;
using jQueryApi;

namespace Nsb.Classes {
    public static class JqExtensions {
        /// <summary>
        /// The computed css value as a whole number ("12px" gives 12); 0 when it is not a number.
        /// </summary>
        public static int Pint(this jQueryObject el, string cssProperty) {
            return (int)Script.Literal("(parseInt({0}, 10) || 0)", el.GetCSS(cssProperty));
        }
    }
}
