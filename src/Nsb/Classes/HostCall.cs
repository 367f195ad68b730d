using System;
using System.Serialization;
using Awaiter;

namespace Nsb.Classes {
    /// <summary>
    /// Server calls to the host's app scripts (Dirt.AppUrl): jQuery ajax POST of one form field Data
    /// holding the request as JSON.
    /// </summary>
    internal static class HostCall {
        /// <summary>
        /// Success ends awp's step with the answer (parsed when dataType is "json"); failure raises
        /// "Ajax Load Error" on awp. done, when given, is called first either way.
        /// </summary>
        internal static void PostAw(Await awp, string script, object request, string dataType, Action done = null) {
            Script.Literal("jQuery.ajax({0})", new Dictionary(
                "url", Uri.Join(Dirt.AppUrl, script),
                "type", "POST",
                "dataType", dataType,
                "data", new Dictionary("Data", Json.Stringify(request)),
                "success", new Action<object>(delegate(object answer) {
                    if (done != null) done();
                    awp.Done(answer);
                }),
                "error", new Action(delegate {
                    if (done != null) done();
                    awp.Throw("Ajax Load Error");
                })
            ));
        }
    }
}
