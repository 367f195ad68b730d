using System;
using System.Collections.Generic;
using System.Html;
using Awaiter;
using jQueryApi;

namespace Nsb.Classes {
    /// <summary>
    /// Keeps a page loaded into Frame/Element and edits it in place: its p, h1, h2, h4 and h6 elements
    /// are minions; the one under the mouse shows the cursor outline, a click edits it, a right-click
    /// opens the ContextMenuItems menu.
    /// </summary>
    public class MiManager {
        /// <summary>
        /// The manager most recently framed or clicked; MiMceEdit hands url filtering to it.
        /// </summary>
        public static MiManager Current;

        public jQueryObject Frame;
        public jQueryObject Element;
        public bool NoSave;
        public string PageRowKey;
        public string BorderColor;
        public bool ForceRichText;
        public bool NoProperties, NoSize, NoDrag, NoRotate;
        public bool CursorHold;
        public jQueryObject CurrentCursor;

        bool _loaded;
        bool _dead;
        bool _editing;
        jQueryObject _cursor;

        /// <summary>
        /// Stores the frame and loads PageRowKey's page into it, then runs AfterMinionLoad.
        /// </summary>
        public void SetFrame(jQueryObject frame) {
            Frame = frame;
            Current = this;
            ConfigEditorProperties();
            new Await()
                .AddAw(LoadMinionsAw)
                .AddDx(aw => AfterMinionLoad())
                .Commit();
        }

        /// <summary>
        /// Setting puts the HTML into Element and makes its p, h1, h2, h4 and h6 elements minions;
        /// getting gives Element's current HTML.
        /// </summary>
        protected virtual string MiHtml {
            get { return Element == null ? null : Element.GetHtml(); }
            set {
                Element.Html(value);
                _loaded = true;
                jQuery.Select("p,h1,h2,h4,h6", Element).Each((i, domEl) => {
                    Minionize(jQuery.FromElement(domEl), this);
                });
                // Leaving the page hides the cursor; coming back wakes a cursor that CursorDie stopped.
                Element.Unbind(".mi")
                    .Bind("mouseleave.mi", e => { if (!CursorHold) HideCursor(); })
                    .Bind("mouseenter.mi", e => { _dead = false; });
            }
        }

        /// <summary>
        /// The current HTML of the loaded page; null before a load.
        /// </summary>
        public string LastLoadedHtml {
            get { return _loaded ? Element.GetHtml() : null; }
        }

        protected virtual void LoadMinionsAw(Await awp) {
            awp.Done();
        }

        protected virtual void SaveMinionsAw(Await awp) {
            awp.Done();
        }

        protected virtual void AfterMinionLoad() {
        }

        protected virtual void ConfigEditorProperties() {
        }

        /// <summary>
        /// Label to handler of the right-click menu; null gives the browser's own menu.
        /// </summary>
        protected virtual Dictionary ContextMenuItems {
            get { return null; }
        }

        public virtual string UrlFilter(string url, string node, bool onSave) {
            return url;
        }

        protected virtual void PostEditFilter(jQueryObject filterEl) {
        }

        protected virtual void EditMinion(jQueryObject el, string tag) {
            EditRichText(el);
        }

        protected virtual void CursorExtra(jQueryObject el) {
        }

        /// <summary>
        /// Edits el in place as rich text; a change is url filtered, passed through PostEditFilter
        /// and saved.
        /// </summary>
        protected void EditRichText(jQueryObject el) {
            _editing = true;
            HideCursor();
            bool changed = false;
            new Await()
                .AddDl(aw => {
                    new EditHtmlExAw(aw, el, cfg => {
                        cfg.UseGlass = true;
                        cfg.FinishOnReturn = false;
                        cfg.OnChange = (txt, ed) => { changed = true; };
                    });
                })
                .AddDx(aw => {
                    _editing = false;
                    if (!changed)
                        return;
                    FilterUrls(el, "a[href]", "href");
                    FilterUrls(el, "img[src]", "src");
                    PostEditFilter(el);
                    SaveMinionsAw(Await.AsyncAw);
                })
                .Commit();
        }

        void FilterUrls(jQueryObject el, string selector, string attr) {
            jQuery.Select(selector, el).Each((i, domEl) => {
                var item = jQuery.FromElement(domEl);
                item.Attribute(attr, UrlFilter(item.GetAttribute(attr), attr, true));
            });
        }

        /// <summary>
        /// Height that holds every child of el, measured from el's content top.
        /// </summary>
        protected int GetMaxHeight(jQueryObject el) {
            var top = el.GetOffset().Top + el.Pint("border-top-width") + el.Pint("padding-top");
            var bottom = top;
            el.Children("*").Each((i, domEl) => {
                var child = jQuery.FromElement(domEl);
                bottom = Math.Max(bottom, child.GetOffset().Top + child.GetOuterHeight() + child.Pint("margin-bottom"));
            });
            return bottom - top;
        }

        /// <summary>
        /// Hides the cursor and stops it until CursorLive or until the mouse comes back into the page.
        /// </summary>
        public void CursorDie() {
            _dead = true;
            CursorHold = false;
            CurrentCursor = null;
            HideCursor();
        }

        public void CursorLive() {
            _dead = false;
        }

        void CursorTo(jQueryObject el) {
            CurrentCursor = el;
            CursorExtra(el);
            if (_cursor == null)
                _cursor = jQuery.FromHtml("<div class='MiCursor'/>").AppendTo(Document.Body);
            var off = el.GetOffset();
            _cursor.CSS(new Dictionary(
                "top", off.Top - 2,
                "left", off.Left - 2,
                "width", el.GetOuterWidth(),
                "height", el.GetOuterHeight(),
                "border-color", BorderColor ?? ""
            )).Show();
        }

        void HideCursor() {
            if (_cursor != null)
                _cursor.Hide();
        }

        void OpenMenu(jQueryEvent e, jQueryObject el) {
            Dictionary<string, jQueryEventHandler> items = ContextMenuItems;
            if (items == null || _editing)
                return;
            e.PreventDefault();
            CursorTo(el);
            // The cursor stays on el while the menu is open (the glass would hide it), and after
            // as long as the chosen handler holds it (a confirm).
            CursorHold = true;
            var glass = jQuery.FromHtml("<div class='MiGlass'/>").AppendTo(Document.Body);
            var menu = jQuery.FromHtml("<div class='MiMenu'/>").AppendTo(Document.Body)
                .CSS(new Dictionary("top", e.PageY, "left", e.PageX));
            Action close = delegate {
                glass.Remove();
                menu.Remove();
                CursorHold = false;
            };
            glass.Click(ev => {
                    close();
                    HideCursor();
                })
                .Bind("contextmenu", ev => {
                    ev.PreventDefault();
                    close();
                    HideCursor();
                });
            foreach (KeyValuePair<string, jQueryEventHandler> item in items) {
                var handler = item.Value;
                jQuery.FromHtml("<div class='MiMenuItem'/>").AppendTo(menu).Text(item.Key)
                    .Click(ev => {
                        close();
                        handler(ev);
                        if (!CursorHold)
                            HideCursor();
                    });
            }
        }

        /// <summary>
        /// Makes el a minion of mgr: class Minion, hover moves the cursor, click edits, right-click
        /// opens the menu. Mi.Minionize maps here.
        /// </summary>
        public static jQueryObject Minionize(jQueryObject el, MiManager mgr) {
            return el.AddClass("Minion")
                .MouseEnter(e => {
                    if (mgr.CursorHold || mgr._dead || mgr._editing)
                        return;
                    mgr.CursorTo(jQuery.FromElement(e.CurrentTarget));
                })
                .Click(e => {
                    if (mgr._editing)
                        return;
                    Current = mgr;
                    var m = jQuery.FromElement(e.CurrentTarget);
                    mgr.EditMinion(m, m[0].TagName.ToLowerCase());
                })
                .Bind("contextmenu", e => {
                    mgr.OpenMenu(e, jQuery.FromElement(e.CurrentTarget));
                });
        }
    }
}
