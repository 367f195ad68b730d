using jQueryApi;

namespace Nsb.Classes {
    /// <summary>
    /// A view class working on one element.
    /// </summary>
    public class Actor {
        public jQueryObject Element { get; set; }
    }
}
