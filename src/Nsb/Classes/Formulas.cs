using System;

namespace Nsb.Classes {
    public static class Formulas {
        static int _count;

        /// <summary>
        /// A fresh id on every read, unique also across page loads (it holds the time), usable as an
        /// element id.
        /// </summary>
        public static string NewId {
            get { return "nx" + (string)Script.Literal("Date.now().toString(36)") + "_" + (++_count); }
        }
    }
}
