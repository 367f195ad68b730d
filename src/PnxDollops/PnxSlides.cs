using System.Collections.Generic;
using System.Html;
using jQueryApi;

namespace PnxDollops {
    public static class PnxSlides {
        /// <summary>
        /// One item per li of the first ol in html, its content the li's inner HTML.
        /// </summary>
        public static List<PnxSlideItem> GetSlidesFromString(string html) {
            List<PnxSlideItem> slides = new List<PnxSlideItem>();
            jQueryObject doc = jQuery.FromHtml("<div/>").Append(html);
            jQuery.Select("ol", doc).First().Children("li").Each(delegate(int i, Element li) {
                PnxSlideItem item = new PnxSlideItem();
                item.content = jQuery.FromElement(li).GetHtml();
                slides.Add(item);
            });
            return slides;
        }
    }

    public class PnxSlideItem {
        public string content;
    }
}
