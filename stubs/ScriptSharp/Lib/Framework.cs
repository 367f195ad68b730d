// Stand-in for Script#'s platform declarations: the extra members the author's framework (src/Nsb,
// src/Awaiter, src/PnxDollops) calls, beside those of the plug-in's own files. Declarations only.
using System;
using System.Html;
using System.Runtime.CompilerServices;

namespace jQueryApi
{
    public partial class jQueryObject
    {
        public extern jQueryObject FadeIn(int duration);
        [ScriptName("outerHeight")]
        public extern int GetOuterHeight();
        [ScriptName("outerWidth")]
        public extern int GetOuterWidth();
        public extern jQueryObject Hide();
        public extern jQueryObject RemoveAttr(string name);
    }

    public partial class jQueryEvent
    {
        public extern int Which { get; }
        public extern void PreventDefault();
    }
}
