// Stand-in for Script#'s jQueryApi: the jQuery 1.8 calls the code makes.
using System;
using System.Html;
using System.Runtime.CompilerServices;

namespace jQueryApi
{
    public delegate void jQueryEventHandler(jQueryEvent e);

    public delegate void ElementIterationCallback(int index, Element element);

    public static partial class jQuery
    {
        [InlineCode("jQuery(document)")]
        public static extern jQueryObject Document { get; }

        [InlineCode("jQuery({0})")]
        public static extern jQueryObject Select(string selector);

        [InlineCode("jQuery({0}, {1})")]
        public static extern jQueryObject Select(string selector, jQueryObject context);

        [InlineCode("jQuery({0})")]
        public static extern jQueryObject FromHtml(string html);

        [InlineCode("jQuery({0})")]
        public static extern jQueryObject FromElement(Element element);
    }

    public partial class jQueryObject
    {
        public extern Element this[int index] { get; }

        public extern int Length { get; }

        public extern jQueryObject AddClass(string className);
        public extern jQueryObject After(string html);
        public extern jQueryObject Append(string html);
        public extern jQueryObject AppendTo(jQueryObject target);
        public extern jQueryObject AppendTo(Element target);
        [ScriptName("attr")]
        public extern jQueryObject Attribute(string name, string value);
        public extern jQueryObject Bind(string eventName, jQueryEventHandler handler);
        [ScriptName("css")]
        public extern jQueryObject CSS(string name, string value);
        [ScriptName("css")]
        public extern jQueryObject CSS(Dictionary nameValueMap);
        public extern jQueryObject Children(string selector);
        public extern jQueryObject Click(jQueryEventHandler handler);
        public extern jQueryObject Clone(bool withDataAndEvents, bool deepWithDataAndEvents);
        public extern jQueryObject Closest(string selector);
        public extern jQueryObject Contents();
        public extern jQueryObject Data(string key, object value);
        public extern jQueryObject Detach();
        public extern jQueryObject Die(string eventName);
        [ScriptName("dblclick")]
        public extern jQueryObject DoubleClick(jQueryEventHandler handler);
        public extern jQueryObject Each(ElementIterationCallback callback);
        public extern jQueryObject Empty();
        public extern jQueryObject FadeOut(int duration);
        public extern jQueryObject Find(string selector);
        public extern jQueryObject First();
        public extern jQueryObject Focus();
        public extern jQueryObject Focus(jQueryEventHandler handler);
        [ScriptName("attr")]
        public extern string GetAttribute(string name);
        [ScriptName("css")]
        public extern string GetCSS(string name);
        [ScriptName("data")]
        public extern object GetDataValue(string key);
        [ScriptName("height")]
        public extern int GetHeight();
        [ScriptName("html")]
        public extern string GetHtml();
        [ScriptName("offset")]
        public extern jQueryPosition GetOffset();
        [ScriptName("scrollTop")]
        public extern int GetScrollTop();
        [ScriptName("text")]
        public extern string GetText();
        [ScriptName("val")]
        public extern string GetValue();
        [ScriptName("width")]
        public extern int GetWidth();
        public extern jQueryObject Height(int height);
        public extern jQueryObject Html(string html);
        public extern jQueryObject InsertAfter(jQueryObject target);
        public extern jQueryObject InsertBefore(jQueryObject target);
        public extern jQueryObject Live(string eventName, jQueryEventHandler handler);
        [ScriptName("mousedown")]
        public extern jQueryObject MouseDown(jQueryEventHandler handler);
        [ScriptName("mouseenter")]
        public extern jQueryObject MouseEnter(jQueryEventHandler handler);
        [ScriptName("mouseleave")]
        public extern jQueryObject MouseLeave(jQueryEventHandler handler);
        public extern jQueryObject NextAll(string selector);
        public extern jQueryObject Parent();
        // A plug-in view of the same object (declaration-only types that derive from jQueryObject).
        [InlineCode("{this}")]
        public extern T Plugin<T>() where T : jQueryObject;
        public extern jQueryObject PrependTo(jQueryObject target);
        public extern jQueryObject Prev(string selector);
        public extern jQueryObject PrevAll(string selector);
        public extern jQueryObject Remove();
        public extern jQueryObject ReplaceWith(string html);
        public extern jQueryObject ReplaceWith(jQueryObject content);
        public extern jQueryObject Show();
        public extern jQueryObject Text(string text);
        public extern jQueryObject Trigger(string eventName);
        public extern jQueryObject Unbind(string eventName);
        [ScriptName("val")]
        public extern jQueryObject Value(string value);
        public extern jQueryObject Width(int width);
        public extern jQueryObject Wrap(jQueryObject wrapper);
    }

    public partial class jQueryEvent
    {
        public extern Element CurrentTarget { get; }
        public extern Element Target { get; }
        public extern int PageX { get; }
        public extern int PageY { get; }
        public extern bool ShiftKey { get; }
    }

    public partial class jQueryPosition
    {
        public extern int Top { get; }
        public extern int Left { get; }
    }
}
