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

        /// <summary>
        /// The droppable options with drop deferred: jQuery UI calls drop before the draggable's own
        /// stop, and a drop handler that redraws the list would remove the dragged element first.
        /// </summary>
        public static Dictionary DropAfterDrag(Dictionary options) {
            Action<jQueryEvent, object> drop = (Action<jQueryEvent, object>)options["drop"];
            options["drop"] = new Action<jQueryEvent, object>(delegate(jQueryEvent e, object ui) {
                DomElement.Defer(delegate { drop(e, ui); });
            });
            return options;
        }
    }
}
