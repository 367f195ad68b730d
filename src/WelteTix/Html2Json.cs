/*
 * Converts the elements inside a wrapper into a flat list of slide items and serializes that list
 * as JSON. Parse records the wrapper's page offset, lets an optional callback adjust settings such
 * as Selects, then passes each matching element to AddToSlide. Each item constructor measures its
 * element relative to that offset and adds itself to Slide.items, so item order follows document
 * order and the kind of item created.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
using Nsb;
using Nsb.Classes;

namespace WelteTix {
    public class Html2Json {
        /// <summary>
        /// Selector run inside the wrapper; AddToSlide handles only p, h1 to h6 and img, so other
        /// tags added here produce no items.
        /// </summary>
        public string Selects = "h1,h2,h3,h4,h5,h6,p,img";
        public readonly BelriniaSlide Slide = new BelriniaSlide();
        public jQueryObject Wrapper;
        public jQueryPosition WrapperPos;

        /// <summary>
        /// One-argument form of Parse, with no configuration callback.
        /// </summary>
        [AlternateSignature]
        public extern Html2Json Parse(jQueryObject el);
        /// <summary>
        /// WrapperPos must be set before any item is built, because every constructor subtracts it.
        /// </summary>
        public Html2Json Parse(jQueryObject el, Action<Html2Json> cfgFn) {
            Wrapper = el;
            WrapperPos = Wrapper.GetOffset();
            if (cfgFn != null) cfgFn(this);
            var jEl = jQuery.Select(Selects, el);
            jEl.Each((i, domEl) => {
                var p = jQuery.FromElement(domEl);
                AddToSlide(p);
            });
            return this;
        }

        /// <summary>
        /// Text elements and images each produce their own item, followed by a border item that
        /// keeps itself only when the element has a visible border.
        /// </summary>
        public Html2Json AddToSlide(jQueryObject el) {
            switch (el[0].TagName.ToLowerCase()) {
                case "p":
                case "h1":
                case "h2":
                case "h3":
                case "h4":
                case "h5":
                case "h6":
                    new BelriniaTextItem(this, el);
                    new BelriniaBorderItem(this, el);
                    break;
                case "img":
                    new BelriniaImgItem(this, el);
                    new BelriniaBorderItem(this, el);
                    break;
            }
            return this;
        }

        public string AsJson {
            get { return Rx.PrettyJson(Slide); }
        }

        /// <summary>
        /// Items are joined with no separator, so the result is not a single JSON document.
        /// </summary>
        public string AsJsonItems {
            get {
                var items = "";
                foreach (var it in Slide.items) { items += Rx.PrettyJson(it); }
                return items;
            }
        }
    }

    public sealed class BelriniaSlide {
        public string backColor;
        public string backFont;
        public int baseline;
        public string cssFont;
        public int fontPixels;
        public double fontSize;
        public string frameColor;
        public int frameRadius;
        public int frameWidth;
        public string frontColor;
        public string frontFont;
        public int height;
        public List<BelriniaSlideItem> items = new List<BelriniaSlideItem>();
        public int left;
        public double lineHeight;
        public int paddingLeft;
        public int paddingRight;
        public int paddingTop;
        public double rotation;
        public int top;
        public string transColor;
        public int width;
    }

    public class BelriniaSlideItem {
        public int backgroundColor;
        public string content;
        public int height;
        public int left;
        public int top;
        public string type;
        public int width;

        /// <summary>
        /// Positions are relative to the wrapper: an element at page top 120 inside a wrapper at
        /// top 100 gets top 20. This base constructor does not add the item to the slide; the
        /// subclasses do.
        /// </summary>
        public BelriniaSlideItem(Html2Json slide, jQueryObject el) {
            type = el[0].TagName.ToLowerCase();
            var pos = el.GetOffset();
            top = pos.Top - slide.WrapperPos.Top;
            left = pos.Left - slide.WrapperPos.Left;
            width = el.GetWidth();
            height = el.GetHeight();
        }
        /// <summary>
        /// Converts a CSS colour string through NColor into its Php form.
        /// </summary>
        public static string PhpColor(string color) {
            return new NColor().Parse(color).ToPhp();
        }
    }

    public class BelriniaTextItem : BelriniaSlideItem {
        public string fontColor;
        public string fontFamily;
        public int fontSize;
        public string fontStyle;
        public string fontWeight;
        public string textDecoration;

        public int nodes;

        /// <summary>
        /// content records each child node as (nodeType,tagName,top:left:widthxheight), using page
        /// offsets, followed by its text in brackets; nodes holds the number of child nodes.
        /// </summary>
        public BelriniaTextItem(Html2Json slide, jQueryObject el) : base(slide, el) {
            fontColor = PhpColor(el.GetCSS("color"));
            fontFamily = el.GetCSS("font-family"); fontSize = Number.ParseInt(el.GetCSS("font-size"));
            fontWeight = el.GetCSS("font-weight"); fontStyle = el.GetCSS("font-style");
            textDecoration = el.GetCSS("text-decoration");
            var nl = el.Contents(); nodes = nl.Length; content = "";
            nl.Each((i, domEl) => {
                var jEl = jQuery.FromElement(domEl);
                var pos = jEl.GetOffset();
                content += String.Format("({0},{1},{2}:{3}:{4}x{5})", (int) domEl.NodeType,
                    domEl.TagName, pos.Top, pos.Left, domEl.OffsetWidth, domEl.OffsetHeight);
                content += String.Format("[{0}]", jEl.GetText());
            });
            slide.Slide.items.Add(this);
        }
    }

    public class BelriniaBorderItem : BelriniaSlideItem {
        public string borderStyle;
        public int borderWidth;

        /// <summary>
        /// Kept only when border-style is not "none" and the parsed width is above zero; "2px" with
        /// solid adds an item of width 2, and anything else is built and then dropped.
        /// </summary>
        public BelriniaBorderItem(Html2Json slide, jQueryObject el) : base(slide, el) {
            var str = el.GetCSS("border-width"); var w = Number.ParseInt(str);
            var bs = el.GetCSS("border-style");
            if (bs != "none" && w > 0) {
                borderWidth = w;
                borderStyle = bs;
                slide.Slide.items.Add(this);
            }
        }
    }

    public class BelriniaImgItem : BelriniaSlideItem {
        public BelriniaImgItem(Html2Json slide, jQueryObject el) : base(slide, el) {
            // content holds the image's src attribute.
            content = el.GetAttribute("src"); slide.Slide.items.Add(this);
        }
    }
}
