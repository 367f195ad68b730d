using System;
using Awaiter;

namespace Nsb.Classes {
    /// <summary>
    /// The WordPress page store.
    /// </summary>
    public static class Wp {
        /// <summary>
        /// Loads the named page; Result is a WpPostResult.
        /// </summary>
        public static void GetPageAw(Await awp, string page) {
            HostCall.PostAw(awp, "WpPost.php", new Dictionary("get", page), "json");
        }

        /// <summary>
        /// Stores content as the named page; done (when given) is called when the put has finished.
        /// </summary>
        public static void PutPageAw(Await awp, string page, string content, Action done = null) {
            HostCall.PostAw(awp, "WpPost.php", new Dictionary("put", page, "content", content), "json", done);
        }
    }

    public class WpPostResult {
        public string content;
    }
}
