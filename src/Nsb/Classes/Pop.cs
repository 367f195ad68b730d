using System;
using System.Collections.Generic;
using System.Html;
using Awaiter;
using jQueryApi;
using Nsb;

namespace Nsb.Classes {
    /// <summary>
    /// Options of a Pop, set before Configure.
    /// </summary>
    public class PopOpt {
        /// <summary>
        /// Width in px; 0 leaves it to the content.
        /// </summary>
        public int Width;
        /// <summary>
        /// Top in px; below 0 places the popup near the scroll top.
        /// </summary>
        public int Top = -1;
        /// <summary>
        /// The message HTML.
        /// </summary>
        public string Msg;
        /// <summary>
        /// Shows the close image.
        /// </summary>
        public bool Closer;
        /// <summary>
        /// Hides the page under a veil while the popup is open.
        /// </summary>
        public bool Hider;
        public bool Draggable;
        /// <summary>
        /// Extra classes of the popup and its splash.
        /// </summary>
        public string Classes;
        /// <summary>
        /// Fade-in time in ms.
        /// </summary>
        public int Fade = 200;
    }

    /// <summary>
    /// A popup: a div.PnxPop placed over the page, centred horizontally.
    /// </summary>
    public class Pop {
        public const string ClassCss = @"
div.PnxPop {
    position: absolute;
    z-index: 9991;
    min-width: 200px;
    padding: 8px;
    background: #FFF;
    border: 1px solid #888;
    border-radius: 5px;
    box-shadow: 3px 3px 18px rgba(50,50,50,.6);
    text-align: center;
}
div.PnxPop img.Closer {
    position: absolute;
    top: 2px;
    right: 2px;
    width: 14px;
    height: 14px;
    cursor: pointer;
}
div.PnxPop div.PnxPopBtns {
    margin-top: 10px;
    text-align: center;
}
div.PnxPop div.PnxPopBtns button {
    min-width: 80px;
    margin: 0 5px;
}
div.PnxPopSplash {
    position: absolute;
    z-index: 9991;
    pointer-events: none;
}
div.PnxPopSplash div.PnxPop {
    pointer-events: auto;
}
div.PnxPopHider {
    position: fixed;
    top: 0;
    left: 0;
    width: 100%;
    height: 100%;
    z-index: 9990;
    background: rgba(0,0,0,.25);
}
";
        const string OkBtn = "<button class='PopOk'>OK</button>";
        const string CancelBtn = "<button class='PopCancel'>Cancel</button>";

        static readonly List<Pop> Opened = new List<Pop>();

        public readonly PopOpt Opt = new PopOpt();
        public readonly string Id = Formulas.NewId;
        public jQueryObject Element;
        public bool Closed;

        jQueryObject _hider;
        jQueryObject _splash;
        Action _onClose;

        /// <summary>
        /// Builds the popup from Opt and shows it.
        /// </summary>
        public void Configure() {
            Css.AddStyleOnce(typeof(Pop).FullName, ClassCss);
            if (Opt.Hider)
                _hider = jQuery.FromHtml("<div class='PnxPopHider'/>").AppendTo(Document.Body);
            Element = jQuery.FromHtml("<div class='PnxPop'/>").AddClass(Opt.Classes ?? "")
                .Attribute("id", Id).AppendTo(Document.Body);
            jQuery.FromHtml("<div class='NsbPopMsg'/>").AppendTo(Element).Html(Opt.Msg ?? "");
            if (Opt.Closer)
                jQuery.FromHtml("<img class='Closer'/>").AppendTo(Element)
                    .Attribute("src", Uri.Join(Dirt.NsbPluginUrl, "images/close.png"))
                    .Click(e => { Close(); });
            if (Opt.Width > 0)
                Element.Width(Opt.Width);
            Element.CSS(new Dictionary(
                "top", Opt.Top >= 0 ? Opt.Top : jQuery.Document.GetScrollTop() + 60,
                "left", Math.Max(0, (Window.Self.InnerWidth - Element.GetOuterWidth()) / 2)
            ));
            if (Opt.Draggable)
                Script.Literal("{0}.draggable()", Element);
            if (Opt.Fade > 0)
                Element.Hide().FadeIn(Opt.Fade);
            Opened.Add(this);
        }

        public void Close() {
            if (Closed)
                return;
            Closed = true;
            for (var i = 0; i < Opened.Count; i++) {
                if (Opened[i] == this) {
                    Opened.RemoveAt(i);
                    break;
                }
            }
            Element.Remove();
            if (_splash != null)
                _splash.Remove();
            if (_hider != null)
                _hider.Remove();
            if (_onClose != null)
                _onClose();
        }

        /// <summary>
        /// Closes every other open popup.
        /// </summary>
        public void CloseOthers() {
            CloseAllBut(this);
        }

        /// <summary>
        /// Closes every open popup; usable as a jQuery event handler.
        /// </summary>
        public static void CloseAll(jQueryEvent e = null) {
            CloseAllBut(null);
        }

        static void CloseAllBut(Pop keep) {
            var all = new List<Pop>();
            foreach (var p in Opened)
                all.Add(p);
            foreach (var p in all)
                if (p != keep)
                    p.Close();
        }

        /// <summary>
        /// Puts a div.PnxPopSplash around the popup, wider by the given margins, and moves the popup
        /// into it. The splash itself takes no mouse events (what it covers stays clickable), so its
        /// mouseleave fires when the mouse leaves the popup.
        /// </summary>
        public jQueryObject AddSplash(int top, int right, int bottom, int left) {
            var off = Element.GetOffset();
            var width = Element.GetWidth();
            _splash = jQuery.FromHtml("<div class='PnxPopSplash'/>").AddClass(Opt.Classes ?? "")
                .AppendTo(Document.Body)
                .CSS(new Dictionary(
                    "top", off.Top - top,
                    "left", off.Left - left,
                    "width", Element.GetOuterWidth() + left + right,
                    "height", Element.GetOuterHeight() + top + bottom
                ));
            Element.AppendTo(_splash).CSS(new Dictionary(
                "top", top,
                "left", left,
                "right", "",
                "width", width
            ));
            return _splash;
        }

        static Pop Show(Action<PopOpt> cfg, string buttons) {
            var pop = new Pop();
            cfg(pop.Opt);
            pop.Opt.Msg = (pop.Opt.Msg ?? "") + buttons;
            pop.Configure();
            return pop;
        }

        /// <summary>
        /// Shows a popup built from cfg; awp's step ends when it closes.
        /// </summary>
        public static void Aw(Await awp, Action<PopOpt> cfg) {
            var pop = Show(cfg, "");
            pop._onClose = delegate { awp.Done(); };
        }

        /// <summary>
        /// Shows a popup built from cfg with an OK button; awp's step ends when it closes.
        /// </summary>
        public static void OkAw(Await awp, Action<PopOpt> cfg) {
            var pop = Show(cfg, "<div class='PnxPopBtns'>" + OkBtn + "</div>");
            pop._onClose = delegate { awp.Done(); };
            pop.Element.Find("button.PopOk").Click(e => { pop.Close(); });
        }

        public static void Ok(string msg) {
            OkAw(Await.AsyncAw, opt => { opt.Msg = msg; });
        }

        /// <summary>
        /// Asks with OK and Cancel; awp's step ends with Result true for OK, else false.
        /// </summary>
        public static void OkCancelAw(Await awp, string msg) {
            var ok = false;
            var pop = Show(opt => {
                opt.Msg = msg;
                opt.Hider = true;
            }, "<div class='PnxPopBtns'>" + OkBtn + CancelBtn + "</div>");
            pop._onClose = delegate { awp.Done(ok); };
            pop.Element.Find("button.PopOk").Click(e => {
                ok = true;
                pop.Close();
            });
            pop.Element.Find("button.PopCancel").Click(e => { pop.Close(); });
        }
    }
}
