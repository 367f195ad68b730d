using System;

namespace Nsb {
    public static class Rx {
        /// <summary>
        /// JSON text indented by four spaces.
        /// </summary>
        public static string PrettyJson(object value) {
            return (string)Script.Literal("JSON.stringify({0}, null, 4)", value);
        }
    }
}
