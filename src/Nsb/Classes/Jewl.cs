using System.Runtime.CompilerServices;
using jQueryApi;

namespace Nsb.Classes {
    /// <summary>
    /// jQuery UI plug-in view of a jQueryObject.
    /// </summary>
    [Imported]
    public class Jewl : jQueryObject {
        [ScriptName("draggable")]
        public extern jQueryObject Draggable(Dictionary options);

        /// <summary>
        /// jQuery UI droppable; its drop handler runs once the drag has ended (JqExtensions.DropAfterDrag).
        /// </summary>
        [InlineCode("{this}.droppable(Nsb.Classes.JqExtensions.DropAfterDrag({options}))")]
        public extern jQueryObject Droppable(Dictionary options);
    }
}
