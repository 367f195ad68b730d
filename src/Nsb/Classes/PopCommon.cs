using System;
using Awaiter;

namespace Nsb.Classes {
    /// <summary>
    /// Popups that several pages ask the same way.
    /// </summary>
    public static class PopCommon {
        /// <summary>
        /// Asks "Delete for sure?" with OK and Cancel; runs yes on OK, no on Cancel.
        /// </summary>
        public static void DeleteForSure(Action yes, Action no) {
            new Await()
                .AddAw(Pop.OkCancelAw, "Delete for sure?")
                .AddDx(aw => {
                    if ((bool)aw.Result)
                        yes();
                    else
                        no();
                })
                .Commit();
        }
    }
}
