using System;

namespace Nsb {
    /// <summary>
    /// Console messages. Debug, Trace and Event print only while Tracing is on; Warn always prints.
    /// Formats take {0}, {1} ... like string.Format.
    /// </summary>
    public static class Inform {
        public static bool Tracing;

        public static void Debug(string format, params object[] args) {
            if (Tracing)
                Script.Literal("console.log({0})", Fill(format, args));
        }

        public static void Trace(string format, params object[] args) {
            if (Tracing)
                Script.Literal("console.log({0})", Fill(format, args));
        }

        public static void Warn(string message) {
            Script.Literal("console.warn({0})", message);
        }

        /// <summary>
        /// args is the caller's JavaScript arguments object, logged beside the message.
        /// </summary>
        public static void Event(object args, string message) {
            if (Tracing)
                Script.Literal("console.log({0}, {1})", message, args);
        }

        static string Fill(string format, object[] args) {
            for (int i = 0; i < args.Length; i++)
                format = format.Replace("{" + i + "}", "" + args[i]);
            return format;
        }
    }
}
