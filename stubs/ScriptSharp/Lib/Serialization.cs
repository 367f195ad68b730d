// Stand-in for Script#'s System.Serialization: the browser's JSON object.
using System.Runtime.CompilerServices;

namespace System.Serialization
{
    [ScriptName("JSON")]
    public static partial class Json
    {
        public static extern string Stringify(object value);
    }
}
