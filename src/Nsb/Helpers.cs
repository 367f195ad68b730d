using System;
using System.Collections.Generic;

namespace Nsb {
    public static class Helpers {
        /// <summary>
        /// Copies source's own fields onto target and returns target. Where both hold an object
        /// under the same name, source's fields go into target's object, which is kept (so a typed
        /// member object keeps its methods); everything else is replaced.
        /// </summary>
        public static object ClassExtend(object target, object source) {
            Dictionary<string, object> t = (Dictionary<string, object>)target;
            foreach (KeyValuePair<string, object> p in (Dictionary<string, object>)source) {
                object tv = t[p.Key];
                if (IsObject(tv) && IsObject(p.Value))
                    ClassExtend(tv, p.Value);
                else
                    t[p.Key] = p.Value;
            }
            return target;
        }

        static bool IsObject(object v) {
            return (bool)Script.Literal("({0} !== null && typeof {0} === 'object' && !Array.isArray({0}))", v);
        }
    }
}
