using System;
using System.Runtime.CompilerServices;
using jQueryApi;

namespace Nsb.Classes {
    /// <summary>
    /// Timers, polling and document-level events.
    /// </summary>
    public static class DomElement {
        /// <summary>
        /// The jQuery event of the browser event being handled (or handled last). While a jQuery
        /// handler runs, its CurrentTarget is the element that handler is bound to, also for code it
        /// calls through Trigger (e.g. the double-clicked cell that led to a popup).
        /// </summary>
        public static jQueryEvent LastEvent;

        /// <summary>
        /// Records every event jQuery builds from a browser event (not the ones made by trigger).
        /// </summary>
        static DomElement() {
            Script.Literal(@"(function (jq, keep) {{
                if (!jq || !jq.event) return;
                var fix = jq.event.fix;
                jq.event.fix = function (e) {{
                    var ev = fix.apply(this, arguments);
                    if (!e[jq.expando]) keep(ev);
                    return ev;
                }};
            }})(window.jQuery, {0})", new Action<jQueryEvent>(delegate(jQueryEvent ev) { LastEvent = ev; }));
        }

        /// <summary>
        /// Calls fn later: after ms milliseconds, or after the current script when ms is left out.
        /// </summary>
        public static void Defer(Action fn, int ms = 0) {
            Script.Literal("setTimeout({0}, {1})", fn, ms);
        }

        [AlternateSignature]
        public static extern void Bind(string name, Action<jQueryEvent, object> handler);

        /// <summary>
        /// Binds handler to the named event on the document; a handler of (event, arg) gets the arg
        /// given to Trigger.
        /// </summary>
        public static void Bind(string name, jQueryEventHandler handler) {
            Script.Literal("jQuery(document).bind({0}, {1})", name, handler);
        }

        /// <summary>
        /// Triggers the named event on the document; arg reaches the handlers whole, as their
        /// second parameter (a list stays one argument).
        /// </summary>
        public static void Trigger(string name, object arg = null) {
            Script.Literal("jQuery(document).trigger({0}, [{1}])", name, arg);
        }

        /// <summary>
        /// Stops the event's default action and its propagation.
        /// </summary>
        public static void CancelEvent(jQueryEvent e) {
            Script.Literal("{0}.preventDefault()", e);
            Script.Literal("{0}.stopPropagation()", e);
        }

        /// <summary>
        /// Calls fn once test() is true, testing now and then every 100 ms. With ms, gives up (without
        /// calling fn) after that many milliseconds.
        /// </summary>
        public static void WaitOn(Action fn, Func<bool> test, int ms = 0) {
            if (test()) {
                fn();
                return;
            }
            int waited = 0;
            int timer = 0;
            timer = (int)Script.Literal("setInterval({0}, 100)", new Action(delegate {
                waited += 100;
                if (test()) {
                    Script.Literal("clearInterval({0})", timer);
                    fn();
                }
                else if (ms > 0 && waited >= ms) {
                    Script.Literal("clearInterval({0})", timer);
                    Inform.Warn("WaitOn gave up after " + ms + " ms");
                }
            }));
        }
    }
}
