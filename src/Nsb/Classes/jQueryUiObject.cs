using System.Runtime.CompilerServices;
using jQueryApi;

namespace Nsb.Classes {
    /// <summary>
    /// The ui argument of jQuery UI's drag and drop callbacks.
    /// </summary>
    [Imported]
    public class jQueryUiObject : jQueryObject {
        public jQueryObject draggable;
    }
}
