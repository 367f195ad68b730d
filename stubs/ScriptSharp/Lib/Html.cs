// Stand-in for Script#'s System.Html: the browser's window, document and DOM elements.
using System.Runtime.CompilerServices;

namespace System.Html
{
    [ScriptName("window")]
    public static partial class Window
    {
        public static extern WindowInstance Self { get; }
        public static extern int SetInterval(Action callback, int milliseconds);
        public static extern WindowInstance Open(string url, string targetName);
    }

    public partial class WindowInstance
    {
        public extern int InnerWidth { get; }
    }

    [ScriptName("document")]
    public static partial class Document
    {
        public static extern Element Body { get; }
    }

    public partial class Element
    {
        /// <summary>
        /// Element declares only these read-only members; the browser element also has
        /// GetAttribute, Style and more.
        /// </summary>
        [ScriptName("id")]
        public extern string ID { get; }
        public extern string TagName { get; }
        public extern ElementType NodeType { get; }
        public extern int OffsetWidth { get; }
        public extern int OffsetHeight { get; }
    }

    public enum ElementType
    {
        Element = 1,
        Text = 3
    }
}
