using System;
using System.Html;
using Awaiter;
using jQueryApi;

namespace Nsb.Classes {
    /// <summary>
    /// Edits an element's HTML in place (the element itself becomes contenteditable). Return (when
    /// FinishOnReturn), a click on the glass or, without glass, leaving the element finishes; Escape
    /// cancels. Finishing ends awp's step.
    /// </summary>
    public class EditHtmlExAw {
        public const string ClassCss = @"
div.NsbEditGlass {
    position: fixed;
    top: 0;
    left: 0;
    width: 100%;
    height: 100%;
    z-index: 9980;
    background: transparent;
}
";
        /// <summary>
        /// Covers the page with a transparent div under the editor; a click on it finishes.
        /// </summary>
        public bool UseGlass;
        /// <summary>
        /// True: Return finishes; false: Return adds a line break.
        /// </summary>
        public bool FinishOnReturn = true;
        /// <summary>
        /// Css applied to the element while it is edited.
        /// </summary>
        public Dictionary InlineStyle;
        /// <summary>
        /// Called with the edited text when finishing changed the element.
        /// </summary>
        public Action<string, EditHtmlExAw> OnChange;
        public jQueryObject Element;

        readonly Await _awp;
        string _original;
        string _style;
        jQueryObject _glass;
        bool _done;

        public EditHtmlExAw(Await awp, jQueryObject el, Action<EditHtmlExAw> cfg) {
            _awp = awp;
            Element = el;
            // An element already being edited keeps its editor.
            if (el.Closest("[contenteditable=true]").Length > 0) {
                awp.Done();
                return;
            }
            cfg(this);
            _original = el.GetHtml();
            _style = el.GetAttribute("style");
            if (InlineStyle != null)
                el.CSS(InlineStyle);
            if (UseGlass) {
                Css.AddStyleOnce(typeof(EditHtmlExAw).FullName, ClassCss);
                _glass = jQuery.FromHtml("<div class='NsbEditGlass'/>").AppendTo(Document.Body)
                    .Click(e => { Finish(true); });
                // The element stays above the glass so it can still be clicked into.
                if (el.GetCSS("position") == "static")
                    el.CSS("position", "relative");
                el.CSS("z-index", "9981");
            }
            else {
                el.Bind("blur.nsbedit", e => { Finish(true); });
            }
            el.Attribute("contenteditable", "true")
                .Bind("keydown.nsbedit", KeyDown)
                .Focus();
            // Caret at the end of the text.
            Script.Literal("(function (n) {{ var r = document.createRange(); r.selectNodeContents(n); r.collapse(false); var s = window.getSelection(); s.removeAllRanges(); s.addRange(r); }})({0})", el[0]);
        }

        /// <summary>
        /// A handler that opens an editor, configured by cfg, on the event's target.
        /// </summary>
        public static jQueryEventHandler EditTextEv(Action<EditHtmlExAw> cfg) {
            return e => { new EditHtmlExAw(Await.AsyncAw, jQuery.FromElement(e.Target), cfg); };
        }

        void KeyDown(jQueryEvent e) {
            if (e.Which == 27) {
                e.PreventDefault();
                Finish(false);
            }
            else if (e.Which == 13) {
                e.PreventDefault();
                if (FinishOnReturn)
                    Finish(true);
                else
                    Script.Literal("document.execCommand('insertLineBreak')");
            }
        }

        void Finish(bool keep) {
            if (_done)
                return;
            _done = true;
            Element.Unbind(".nsbedit").RemoveAttr("contenteditable");
            if (_style == null)
                Element.RemoveAttr("style");
            else
                Element.Attribute("style", _style);
            if (_glass != null)
                _glass.Remove();
            var changed = Element.GetHtml() != _original;
            if (changed && !keep)
                Element.Html(_original);
            else if (changed && OnChange != null)
                OnChange(Element.GetText(), this);
            _awp.Done();
        }
    }
}
