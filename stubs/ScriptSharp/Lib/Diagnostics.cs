// Stand-in for Script#'s System.Diagnostics.
using System.Runtime.CompilerServices;

namespace System.Diagnostics
{
    public static partial class Debug
    {
        /// <summary>
        /// Only the two-argument Assert exists, unlike .NET's Debug, which also has Assert(bool).
        /// </summary>
        [InlineCode("ss.assert({0}, {1})")]
        public static extern void Assert(bool condition, string message);
    }
}
