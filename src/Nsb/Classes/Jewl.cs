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

        [ScriptName("droppable")]
        public extern jQueryObject Droppable(Dictionary options);
    }
}
