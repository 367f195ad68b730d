/*
 * Turns a rendered newsletter block into email-ready HTML and sends it through CloudMail. Parse
 * clones the block into a temporary div beside it, writes each element's computed styles inline,
 * folds margins into padding (wrapping or flanking images as needed) and records inline images as
 * mail parts. Send opens a popup whose buttons reach the object through the static Instance, and
 * SendNow then fetches every image as base64, decides whether the background goes inline, builds
 * Content with cid: references and mails it. Parse must run before SendNow, since Content reads
 * Element and Parts; SetCss may add a stylesheet before either.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;
using Awaiter;
using Nsb;
using Nsb.Classes;
using jQueryApi;

namespace TelteTix {
    public class Emailize : Cluster {
        /// <summary>
        /// Added to the page once, by the static constructor, and styles only the send popup.
        /// </summary>
        public const string ClassCss = @"
#SendPanel button.Primary {
    width: 250px;
    height: 50px;
    text-align: center;
}
#SendPanel img {
    float: right;
}
        ";

        /// <summary>
        /// Popup template whose %didyaknow%, %us% and %list% markers are filled in by Send. The
        /// onclick handlers call through the static Instance, so Send must set it before the popup
        /// opens.
        /// </summary>
        const string SendPanel = @"
<center id='SendPanel'>
<img src='%didyaknow%'>
<button class='Primary' onclick='TelteTix.Emailize.Instance.SendToMe()'>test send only to us<br>%us%</button>
<br><br>
<button class='Primary' onclick='TelteTix.Emailize.Instance.SendToAll()'><b>send now to all<br>%list% reciepients</b></button>
<br><br>
<button onclick='TelteTix.Emailize.Instance.SendCancel()'>cancel</button>
</center>
";
        /// <summary>
        /// Replaces the to address when SendNow sends to a named list; the actual recipients then
        /// come from the list file.
        /// </summary>
        public const string OurEmail = "editor@newsletter.example";
        /// <summary>
        /// Names of recipient lists recognised by SendNow; each one maps to a file under
        /// db/newsletter.
        /// </summary>
        public const string YesPlayLove = "YesPlayLove";
        public const string ArtPlayLove = "ArtPlayLove";
        public const string TestPlayLove = "Test";

        /// <summary>
        /// Fixed background image; Content and Parse use BgCidUrl in its place once SendNow has
        /// inlined the background.
        /// </summary>
        public static string BgUrl = "http://gameportal.example/wp-content/plugins/portal-homepage/gallery/bg3.jpg";
        /// <summary>
        /// Set by Send so that the popup's inline onclick script can reach this object.
        /// </summary>
        [PreserveName, PreserveCase]
        public static Emailize Instance;
        /// <summary>
        /// Properties that CopyStyle copies inline from computed styles, chosen per tag; tags
        /// missing from Styles (such as table, td, p or h3) use the "any" list.
        /// </summary>
        static readonly List<string> TextStyles = new List<string>("color", "background-color", "font-family", "font-size",
                    "font-weight", "font-style", "text-decoration", "line-height", "text-align", "border-style", "border-width",
                    "padding-left", "padding-right", "padding-top", "padding-bottom", "margin-left", "margin-right", "margin-top",
                    "margin-bottom", "width");
        static readonly List<string> BorderStyles = new List<string>("border-style", "border-width",
                    "padding-left", "padding-right", "padding-top", "padding-bottom", "margin-left", "margin-right", "margin-top",
                    "margin-bottom", "width");
        /// <summary>
        /// Keyed by lowercase tag name: div drops the font properties, img adds height, span omits
        /// width, and h1, h2, h4 and h6 share TextStyles.
        /// </summary>
        static readonly Dictionary<string, List<string>> Styles = new Dictionary<string, List<string>>(
                "h1", TextStyles, "h2", TextStyles, "h4", TextStyles, "h6", TextStyles,
                "div", new List<string>("text-align", "border-style", "border-width",
                    "padding-left", "padding-right", "padding-top", "padding-bottom", "margin-left", "margin-right", "margin-top",
                    "margin-bottom", "width"),
                "img", new List<string>("border-style", "border-width",
                    "padding-left", "padding-right", "padding-top", "padding-bottom", "margin-left", "margin-right", "margin-top",
                    "margin-bottom", "width", "height"),
                "span", new List<string>("color", "background-color", "font-family", "font-size",
                    "font-weight", "font-style", "text-decoration", "line-height", "text-align", "border-style", "border-width",
                    "padding-left", "padding-right", "padding-top", "padding-bottom", "margin-left", "margin-right", "margin-top",
                    "margin-bottom"),
                "any", TextStyles
        );
        /// <summary>
        /// Starts with one empty part at index 0, reserved for the background image; SendNow either
        /// fills it or removes it, and ParseTag appends image parts after it.
        /// </summary>
        public readonly List<SendMailPart> Parts = new List<SendMailPart>(CloudMail.NewSendMailPart);
        /// <summary>
        /// Values equal to these defaults are not written inline by FilterStyle; for example,
        /// font-weight "normal" is skipped.
        /// </summary>
        readonly Dictionary<string, string> _exclude = new Dictionary<string, string>("text-decoration", "none", "font-style", "normal", 
            "font-weight", "normal");

        /// <summary>
        /// BgCidUrl stays null until SendNow inlines the background, so until then the plain BgUrl
        /// is used.
        /// </summary>
        public string BgCidUrl, BgDataUrl;
        /// <summary>
        /// When false, ParseTag records no image parts and SendNow drops the background part.
        /// </summary>
        public bool InlineImages;
        string _newsCss;

        static Emailize() {
            Css.AddStyleOnce(typeof(Emailize).FullName, ClassCss);
        }

        /// <summary>
        /// Wraps the converted block in a one-cell bordered table inside a body that carries the
        /// background and the optional stylesheet. It then rewrites each part's url to "cid:" plus
        /// its cid, so an image with cid logo_gif is referenced as cid:logo_gif. Reads Element, so
        /// Parse must already have run.
        /// </summary>
        public string Content {
            get {
                _newsCss = _newsCss ?? "";
                var html = String.Format("<body style=\"background: url('{0}');background-color:#FFF;\"><style>{1}</style><center><table border='1' cellpadding='0' cellspacing='0'><tbody><tr><td>{2}</td></tr></tbody></table></center></body>",
                    BgCidUrl ?? BgUrl, _newsCss, Element.GetHtml());

                // Catches copies of BgUrl inside the block itself, such as the table background
                // attribute that Parse set before BgCidUrl existed.
                html = html.Replace(BgUrl, BgCidUrl ?? BgUrl);
                // Writes fully transparent colours as the keyword in the final HTML.
                html = html.Replace("rgba(0, 0, 0, 0)", "transparent");
                foreach (var sp in Parts) html = html.Replace(sp.url, String.Format("cid:{0}", sp.cid));
                return html;
            }
        }

        /// <summary>
        /// The clone is inserted beside the source so that computed styles resolve in the page. It
        /// is detached only after every matching element has been processed, and the source element
        /// itself is left untouched.
        /// </summary>
        public Emailize Parse(jQueryObject el) {
            Element = jQuery.FromHtml("<div/>").InsertAfter(el);
            el.Clone(false, true).AppendTo(Element);
            Element.Children("table").Attribute("background", BgCidUrl ?? BgUrl);
            // ParseTag runs before CopyStyle for each element, so the part list follows document
            // order.
            jQuery.Select("table,td,h1,h2,h3,h4,h5,h6,p,center,img", Element).Each((i, domEl) => {
                var jEl = jQuery.FromElement(domEl);
                ParseTag(jEl);
                CopyStyle(jEl);
            });
            Element.Detach();
            return this;
        }

        public Emailize SetCss(string css) {
            _newsCss = css;
            return this;
        }

        /// <summary>
        /// Only opens the confirmation popup; the to argument is not used, because the chosen
        /// button decides the list. The cursor stays hidden until SendCancel or the end of SendNow
        /// restores it.
        /// </summary>
        public Emailize Send(string to) {
            Instance = this;
            TabNewsLetter.Instance.CursorDie();
            new Await().AddAw(Pop.Aw, opt => {
                opt.Hider = true;
                opt.Msg = SendPanel.Replace("%us%", "~ test receipient list ~").Replace("%list%", YesPlayLove).
                    Replace("%didyaknow%", Uri.Join(Dirt.PluginUrl, "images/DidYaKnow100.png"));
            }).Commit();
            return this;
        }

        [PreserveCase, PreserveName]
        public void SendToMe() {
            Pop.CloseAll(); SendNow(TestPlayLove);
        }

        [PreserveName, PreserveCase]
        public void SendToAll() {
            Pop.CloseAll(); SendNow(YesPlayLove);
        }

        [PreserveName, PreserveCase]
        public void SendCancel() {
            Pop.CloseAll(); TabNewsLetter.Instance.CursorLive();
        }
        
        public Emailize SendNow(string to) {
            Inform.Debug("Email content\r\n{0}", Content);
            // By default the mail goes straight to the to argument; the switch below overrides
            // this for named lists.
            var email = (SendMailData)(object)new Dictionary("to", to, "from", "players@newsletter.example", "subject", "Game Portal News");
            // For a named list the mail goes to OurEmail with toAll set and a recipients file
            // joined from the list name; for example, "Test" gives Test.txt under db/newsletter.
            switch (to) { case YesPlayLove: case ArtPlayLove: case TestPlayLove:
                    email.to = OurEmail; email.toAll = true; email.recipients = Uri.Join("db/newsletter", to+".txt"); break; }
            // Once committed, the steps run in order: spinner on, image fetches, the background
            // decision, the send, a one-second pause, then spinner off and cursor restored.
            var aw = new Await();
            aw.AddFn(Spinner, true).AddFn(SpinnerMsg, "Sending Emails");
            // Parts without a url, such as the reserved background slot, are skipped; imgPart
            // gives each callback its own part.
            foreach (var part in Parts) if (part.url != null) {
                var imgPart = part;
                aw.AddAw(ImageMagic.GetDataUrlAw, imgPart.url, imgPart.type).AddDx(delegate(Await a) {
                    var url = (string)a.Result;
                    // Keeps only the base64 payload after the comma of the data URL, e.g.
                    // "data:image/gif;base64,R0lG" gives "R0lG"; a null result leaves the part empty.
                    if (url != null) imgPart.base64 = url.Split(",")[1];
                });
            }
            // Runs after all the image fetches. Content is built here so that it sees BgCidUrl and
            // the final cids.
            aw.AddAw(ImageMagic.GetDataUrlAw, BgUrl, "image/jpeg").AddDx(delegate(Await a) {
                BgDataUrl = (string)a.Result;
                // An inlined background takes part 0 with cid bgimg; otherwise part 0 is removed
                // so that only image parts remain. Parts are attached only if any are left.
                if (BgDataUrl != null && InlineImages) {
                    BgCidUrl = "cid:bgimg";
                    Parts[0].fileName = "bgimg.jpg";
                    Parts[0].cid = "bgimg";
                    Parts[0].base64 = BgDataUrl.Split(",")[1];
                    Parts[0].type = "image/jpeg";
                } else Parts.RemoveAt(0);
                if (Parts.Count > 0) email.parts = Parts;
                email.content = Content;
            })
                .AddAw(CloudMail.SendMailAw, email).Sleep(1000)
                .AddFn(Spinner, false).AddDx(delegate { TabNewsLetter.Instance.CursorLive(); })
                .Commit();
            return this;
        }

        /// <summary>
        /// Only img elements add a part, and only when InlineImages is on. The cid is the file name
        /// with dots turned into underscores (logo.gif gives logo_gif), which Content later
        /// substitutes for the url.
        /// </summary>
        void ParseTag(jQueryObject el) {
            switch (el[0].TagName.ToLowerCase()) {
                case "img":
                    if (!InlineImages) break;
                    var sp = CloudMail.NewSendMailPart;
                    Parts.Add(sp);
                    sp.url = el.GetAttribute("src");
                    sp.fileName = Uri.End(sp.url);
                    sp.cid = sp.fileName.Replace(".", "_");
                    sp.type = TypeFromName(sp.fileName);
                    break;
            }
        }

        /// <summary>
        /// Any ending returned by Uri.End other than jpg, jpeg or jpe is typed as image/gif.
        /// </summary>
        public static string TypeFromName(string name) {
            string typ, ext = Uri.End(name);
            switch (ext) {
                case "jpg": case "jpeg": case "jpe": typ = "image/jpeg"; break;
                default: typ = "image/gif"; break;
            }
            return typ;
        }

        /// <summary>
        /// Writes each listed computed property back as an inline style, then converts margins to
        /// padding. For a tag missing from Styles the lookup yields no list, so the "any" list is
        /// used.
        /// </summary>
        void CopyStyle(jQueryObject el) {
            var tag = el[0].TagName.ToLowerCase();
            var styles = Styles[tag] ?? Styles["any"];
            foreach (var name in styles) {
                var value = el.GetCSS(name);
                FilterStyle(el, name, value);
            }
            ConvertMargins(el);
        }

        /// <summary>
        /// Skips excluded default values. Otherwise it forces the value to a string and rewrites
        /// rgba colours as hex through NColor before setting the style inline.
        /// </summary>
        void FilterStyle(jQueryObject el, string n, string v) {
            if (_exclude[n] == v) return;
            v = (string)Script.Literal("{0}.toString()", v);
            if (v.StartsWith("rgba")) {
                v = new NColor().Parse(v).ToHex();
            }
            el.CSS(n, v);
        }

        /// <summary>
        /// Folds margins into padding: margin-top 10px with padding-top 5px gives padding-top 15px
        /// and margin-top 0. Number.ParseInt reads the leading digits of values such as "10px".
        /// </summary>
        void ConvertMargins(jQueryObject el) {
            var mt = Number.ParseInt(el.GetCSS("margin-top")); var ml = Number.ParseInt(el.GetCSS("margin-left"));
            var mr = Number.ParseInt(el.GetCSS("margin-right")); var mb = Number.ParseInt(el.GetCSS("margin-bottom"));
            var pt = Number.ParseInt(el.GetCSS("padding-top")); var pl = Number.ParseInt(el.GetCSS("padding-left"));
            var pr = Number.ParseInt(el.GetCSS("padding-right")); var pb = Number.ParseInt(el.GetCSS("padding-bottom"));
            var bt = Number.ParseInt(el.GetCSS("border-top-width")); var bl = Number.ParseInt(el.GetCSS("border-left-width"));
            var br = Number.ParseInt(el.GetCSS("border-right-width")); var bb = Number.ParseInt(el.GetCSS("border-bottom-width"));
            string wf;
            switch (el[0].TagName.ToLowerCase()) {
                // Floated images get an align attribute. With a border, padding would sit inside
                // the border, so the margins become transparent spacer images beside the image
                // instead; without a border, the margins join the padding.
                case "img":
                    wf = el.GetCSS("float");
                    if (wf == "right" || wf == "left") {
                        var hasBorder = bt + bl + br + bb > 0;
                        ImgFloat(el);
                        if (hasBorder) {
                            if (wf == "left") {
                                jQuery.FromHtml(String.Format(
                                    "<img width='{0}' height='{1}' align='left' src='{2}'/>", ml, el.GetHeight(),
                                    Uri.Join(Uri.Host, Dirt.PluginUrl, "images/TransDot.gif"))).
                                InsertBefore(el);
                                jQuery.FromHtml(String.Format(
                                    "<img width='{0}' height='{1}' align='left' src='{2}'/>", mr, el.GetHeight(),
                                    Uri.Join(Uri.Host, Dirt.PluginUrl, "images/TransDot.gif"))).
                                InsertAfter(el);
                            } else {
                                // With right alignment the first inserted float lands rightmost,
                                // so the right-margin spacer goes before the image and the
                                // left-margin spacer after it.
                                jQuery.FromHtml(String.Format(
                                    "<img width='{0}' height='{1}' align='right' src='{2}'/>", mr, el.GetHeight(),
                                    Uri.Join(Uri.Host, Dirt.PluginUrl, "images/TransDot.gif"))).
                                InsertBefore(el);
                                jQuery.FromHtml(String.Format(
                                    "<img width='{0}' height='{1}' align='right' src='{2}'/>", ml, el.GetHeight(),
                                    Uri.Join(Uri.Host, Dirt.PluginUrl, "images/TransDot.gif"))).
                                InsertAfter(el);
                            }
                            ZeroPadding(el);
                        } else {
                            el.CSS("padding-top", (mt + pt) + "px");
                            el.CSS("padding-left", (ml + pl) + "px");
                            el.CSS("padding-right", (mr + pr) + "px");
                            el.CSS("padding-bottom", (mb + pb) + "px");
                        }
                        ZeroMargin(el);
                    } else {
                        // A non-floated image is wrapped in a new div that takes the combined
                        // padding plus the image's size, float, position and display, and the
                        // image keeps no padding or margin. From here on, el refers to the
                        // wrapper.
                        var img = el;
                        el = jQuery.FromHtml("<div/>");
                        el.CSS("padding-top", (mt + pt) + "px");
                        el.CSS("padding-left", (ml + pl) + "px");
                        el.CSS("padding-right", (mr + pr) + "px");
                        el.CSS("padding-bottom", (mb + pb) + "px");
                        TransMetrics(img, el);
                        ZeroPadding(img);
                        ZeroMargin(img);
                        ZeroMargin(el);
                        img.Wrap(el);
                    }
                    break;
                default:
                    el.CSS("padding-top", (mt + pt) + "px");
                    el.CSS("padding-left", (ml + pl) + "px");
                    el.CSS("padding-right", (mr + pr) + "px");
                    el.CSS("padding-bottom", (mb + pb) + "px");
                    ZeroMargin(el);
                    break;
            }
        }

        /// <summary>
        /// Moves one property from one element to another and clears it on the source; a left or
        /// right float also adds a float-left or float-right class to the target.
        /// </summary>
        void TransCss(string prop, jQueryObject from, jQueryObject to) {
            to.CSS(prop, from.GetCSS(prop)); from.CSS(prop, "");
            if (prop == "float")
                switch (to.GetCSS(prop).Trim()) {
                    case "left": to.AddClass("float-left"); break;
                    case "right": to.AddClass("float-right"); break;
                }
        }

        /// <summary>
        /// Reads the source's current width and height before its float and display are moved away.
        /// </summary>
        void TransMetrics(jQueryObject from, jQueryObject to) {
            to.Width(from.GetWidth()); to.Height(from.GetHeight());
            TransCss("float", from, to); TransCss("position", from, to); TransCss("display", from, to);
        }

        /// <summary>
        /// Mirrors a left or right float as the align attribute; any other value leaves the element
        /// unchanged.
        /// </summary>
        void ImgFloat(jQueryObject el) {
            var wf = el.GetCSS("float");
            switch (wf) {
                case "left": el.Attribute("align", "left"); break;
                case "right": el.Attribute("align", "right"); break;
            }
        }

        void ZeroMargin(jQueryObject el) {
            el.CSS("margin-top", "0"); el.CSS("margin-left", "0"); el.CSS("margin-right", "0"); el.CSS("margin-bottom", "0");
        }

        void ZeroPadding(jQueryObject el) {
            el.CSS("padding-top", "0"); el.CSS("padding-left", "0"); el.CSS("padding-right", "0"); el.CSS("padding-bottom", "0");
        }
    }
}
