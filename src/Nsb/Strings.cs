using System;

namespace Nsb {
    public static class Strings {
        /// <summary>
        /// First letter upper case, the rest lower case: "aNN" gives "Ann".
        /// </summary>
        public static string ParaCase(string s) {
            return (string)Script.Literal("{0}.charAt(0).toUpperCase() + {0}.substr(1).toLowerCase()", s);
        }
    }
}
