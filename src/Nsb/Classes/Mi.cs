using System.Runtime.CompilerServices;
using jQueryApi;

namespace Nsb.Classes {
    /// <summary>
    /// Plug-in view of a jQueryObject: Minionize makes its element a minion of a MiManager.
    /// </summary>
    [Imported]
    public class Mi : jQueryObject {
        [InlineCode("Nsb.Classes.MiManager.Minionize({this}, {mgr})")]
        public extern jQueryObject Minionize(MiManager mgr);
    }
}
