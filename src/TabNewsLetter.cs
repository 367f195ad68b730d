/*
 * An admin tab for editing a newsletter built from pairs of h2 titles and h6 article bodies inside
 * #News, and for emailing that newsletter. InitTab registers the two style sheets, records the
 * single Instance and binds the frame. After minions load, the date heading is filled and links
 * are rebound so that plain clicks do nothing. The context menu calls GetArticleParts to find the
 * title/body pair around the cursor, then adds or deletes a pair and saves. Edited content is
 * adjusted for email: relative URLs are made absolute and floated images get safe margins. Send
 * inlines NewsCss into the #News markup and mails it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Html;
using System.Runtime.CompilerServices;
using Awaiter;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using PnxDollops;
using WelteTix;

namespace TelteTix {
  public class TabNewsLetter : AdminTab {

    /// <summary>
    /// Page-level styles for the editor frame; registered once in InitTab and, unlike NewsCss, not
    /// passed to Send.
    /// </summary>
    public const string NewsClassCss = @"
@font-face {
    font-family: OldLondon;
    src: url('http://melnebex.com/newsletter/wp-content/plugins/pnx-news/fonts/OldLondon.ttf') format('opentype');
}
@font-face {
    font-family: EnglishTowne;
    src: url('http://melnebex.com/newsletter/wp-content/plugins/pnx-news/fonts/EnglishTowne.ttf') format('opentype');
}
@font-face {
    font-family: Oxford;
    src: url('http://melnebex.com/newsletter/wp-content/plugins/pnx-news/fonts/Oxford.ttf') format('opentype');
}
@font-face {
    font-family: OldNewspaperTypes;
    src: url('http://melnebex.com/newsletter/wp-content/plugins/pnx-news/fonts/OldNewspaperTypes.ttf') format('opentype');
}

#NewsCenter {
    border: 1px solid black;
}

#News div.AdminTabPage {
    background: #FFF;
    padding: 0;
    margin: 0;
}
#NewsWrapper {
    border: 2px ridge #BBBBBB;
}
        ";

    /// <summary>
    /// Styles for the newsletter body; also handed to Emailize in Send, so the mailed copy follows
    /// these rules.
    /// </summary>
    public const string NewsCss = @"
#News {
    width: 666px;
    margin: 0 auto;
    background: url('http://melnebex.com/wp-content/plugins/pnx-homepage/gallery/bg3.jpg');
    background-color: #FFF;
    border: none;
}
#News td {
    width: 333px;
    border-style: none;
    border-color: transparent;
    margin: 0;
    padding: 0;
}
#News td.left, #News td.right {
    padding: 0 24px 0 24px;
}
#News td.middle {
    width: 1px;
    padding: 0;
}
#News h1 {
    padding: 24px 0;
    /*font-family: EnglishTowne,'Book Antiqua','Helvetica Neue','Times New Roman';*/
    font-family: Georgia, Times New Roman, Times, serif;
    font-size: 28pt;
    color: #000000 !important;
    text-align: center;
    line-height: 1;
    margin: 0;
}

#News h2 {
    padding: 16px 0 8px 0;
    font-family: Georgia, Times New Roman, Times, serif;
    font-size: 18pt;
    color: #000000 !important;
    text-align: center;
    line-height: 1;
    margin: 0;
}

#News h4 {
    padding: 6px 0;
    /*font-family: OldNewspaperTypes,'Book Antiqua','Helvetica Neue','Times New Roman';*/
    font-family: Georgia, Times New Roman, Times, serif;
    font-size: 12pt;
    color: rgb(24, 117, 40) !important;
    text-align: center;
    line-height: 1;
    margin: 0;
}
#News h4.Date {
    color: #000000 !important;
}

#News h6, #News p {
    padding: 0 0 12px 0;
    text-align: justify;
    font-family: 'Trebuchet MS',Helvetica,sans-serif;
    background: transparent;
    font-size: 10pt;
    font-weight: normal;
    line-height: 1.1 !important;
    white-space: normal;
    height: auto;
    color: #000000 !important;
    margin: 0;
    text-shadow: none;
}
#News h6.float-left { float: left; }
#News h6.float-right { float: right; }
#News p {
    padding: 12px 0;
}

#News .Minion {
    position: relative;
}
        ";

    /// <summary>
    /// Set by InitTab; the static Send reads the frame through it, so InitTab must have run before
    /// Send is called.
    /// </summary>
    public static TabNewsLetter Instance;
    /// <summary>
    /// Filled by GetArticleParts and used right after by the add and delete handlers.
    /// </summary>
    private jQueryObject _article;
    private jQueryObject _title;
    private const string NewTitle = "~new article~";
    private const string NewArticle = "e<br>plurbius<br>unum";

    /// <summary>
    /// A new dictionary is built on each read, mapping menu labels to handlers that act on the
    /// element under the cursor.
    /// </summary>
    protected override Dictionary ContextMenuItems {
      get {
          return (Dictionary)new Dictionary<string, jQueryEventHandler>(
            "add above", new jQueryEventHandler(AddAbove),
            "add below", new jQueryEventHandler(AddBelow),
            "delete", new jQueryEventHandler(DeleteArticle)
          );
      }
    }

    public override AdminTab InitTab(jQueryObject frame) {
      Instance = this;
      NoSave = false;
      BorderColor = "rgba(126,112,70,.55)";
      // Each sheet has its own key, the second with a "NewsCss" suffix, so re-running InitTab does
      // not add duplicate style blocks.
      Css.AddStyleOnce(typeof(TabNewsLetter).FullName, NewsClassCss);
      Css.AddStyleOnce(typeof(TabNewsLetter).FullName + "NewsCss", NewsCss);
      PageRowKey = "newsletter-tab";
      SetFrame(frame);
      return this;
    }


    public override AdminTab ShowTab() {
      base.ShowTab();
      Dirt.BackOffice = false;
      return this;
    }

    protected override void AfterMinionLoad() {
      base.AfterMinionLoad();
      // Stamps today's date, in the "D" format, into the date heading on every load.
      jQuery.Select("#News h4.Date").Html(Date.Now.Format("D"));
      jQuery.Select("a", Element).
        Each(delegate(int i, Element domEl) {
          var a = jQuery.FromElement(domEl);
          // Unbinding the click.editor namespace first keeps repeated loads from stacking
          // handlers.
          a.Unbind("click.editor").Bind("click.editor", OutsideClick);
        });

    }

    protected override void ConfigEditorProperties() {
      base.ConfigEditorProperties();
      NoProperties = NoSize = NoDrag = NoRotate = true;
    }

    /// <summary>
    /// Absolute http(s), fragment and mailto URLs pass through unchanged; every other URL is
    /// anchored to the site host.
    /// </summary>
    public override string UrlFilter(string url, string node, bool onSave) {
      var u = url;
      if (!((RegularExpression)Script.Literal(@"/^https?:\/\/|^#|^mailto:/i")).Test(url)) {
        // Example: "../img/a.jpg" loses its first two characters and becomes "/img/a.jpg";
        // "img/a.jpg" gets a "/" prefix; "/img/a.jpg" is kept as is.
        if (((RegularExpression)Script.Literal(@"/^\.\.\//")).Test(url))
          url = url.Substr(2);
        else if (!((RegularExpression)Script.Literal(@"/^\//")).Test(url))
          url = "/" + url;
        url = Uri.Join(Uri.Host, url);
      }
      Inform.Debug("TabNewsLetter.UrlFilter({0} => {1}, {2}, {3})", u, url, node, onSave);
      return url;
    }

    protected override void PostEditFilter(jQueryObject filterEl) {
      base.PostEditFilter(filterEl);
      jQuery.Select("img,a", filterEl).
        Each(delegate(int i, Element domEl) {
          var el = jQuery.FromElement(domEl);
          var tag = domEl.TagName.ToLowerCase();
          switch (tag) {
            case "img": {
                // Top margin and top border width are read before any CSS changes and are used by
                // the check below.
                var mt = el.Pint("margin-top");
                var bt = el.Pint("border-top-width");
                var flt = el.GetCSS("float");
                // A left-floated image loses its left padding and margin and keeps a right margin
                // of at least 10, so margin-right 4 becomes 10 while 15 stays 15; right floats
                // mirror this.
                if (flt == "left") {
                  el.CSS(new Dictionary(
                    "padding-left", 0,
                    "margin-left", 0,
                    "margin-right", Math.Max(10, el.Pint("margin-right"))
                  ));
                } if (flt == "right") {
                  el.CSS(new Dictionary(
                    "padding-right", 0,
                    "margin-right", 0,
                    "margin-left", Math.Max(10, el.Pint("margin-left"))
                  ));
                }
                // A floated image that has both a top margin and a top border loses its border
                // styles, and the user is told why.
                if ((flt == "left" || flt == "right") && mt > 0 && bt > 0) {
                  el.CSS(new Dictionary("border-style", "", "border-width", ""));
                  Pop.Ok("Due to email display restrictions, a <i>left or right floated image</i> cannot " +
                         "have both a border <i>and</i> vertical space." +
                         "<br><br><b>The border has been removed</b>.");
                }
                Inform.Debug("flt={0}, bt={1}, mt={2}, style={3}", flt, bt, mt, el.GetAttribute("style"));
              }
              break;
            case "a":
              // Links added during editing get the same click guard that AfterMinionLoad applies.
              el.Unbind("click.editor").Bind("click.editor", OutsideClick);
              break;
          }
        });
    }

    /// <summary>
    /// Shift-click opens the link's href in a new window and focuses it. Every click is cancelled,
    /// so the link never navigates inside the editor.
    /// </summary>
    private void OutsideClick(jQueryEvent e) {
      if (e.ShiftKey) {
        var a = jQuery.FromElement(e.Target).Closest("a");
        var url = a.GetAttribute("href");
        var w = Window.Open(url, "_blank");
        Script.Literal("{0}.focus()", w);
      }
      DomElement.CancelEvent(e);
    }

    /// <summary>
    /// Only the text tags used by the layout open the rich text editor; any other tag only shows a
    /// message.
    /// </summary>
    protected override void EditMinion(jQueryObject el, string tag) {
      switch (tag) {
        case "p":
        case "h1":
        case "h2":
        case "h4":
        case "h6":
          EditRichText(el);
          break;
        default:
          Pop.Ok("Problem in the page - let Sylelix know about it! :)");
          break;
      }
    }

    /// <summary>
    /// Both inserts go before the old title, h2 first, so the result is new h2, new h6, old title.
    /// </summary>
    private void AddAbove(jQueryEvent e) {
      GetArticleParts();
      jQuery.FromHtml("<h2/>").Plugin<Mi>().Minionize(this).InsertBefore(_title).Html(NewTitle);
      jQuery.FromHtml("<h6/>").Plugin<Mi>().Minionize(this).InsertBefore(_title).Html(NewArticle);
      SaveMinionsAw(Await.AsyncAw);
    }

    /// <summary>
    /// Each insert goes directly after the article, so the h2 added second ends up before the h6:
    /// article, new h2, new h6.
    /// </summary>
    private void AddBelow(jQueryEvent e) {
      GetArticleParts();
      jQuery.FromHtml("<h6/>").Plugin<Mi>().Minionize(this).InsertAfter(_article).Html(NewArticle);
      jQuery.FromHtml("<h2/>").Plugin<Mi>().Minionize(this).InsertAfter(_article).Html(NewTitle);
      SaveMinionsAw(Await.AsyncAw);
    }

    private void DeleteArticle(jQueryEvent e) {
      // Holds the cursor while the confirm dialog is open; cancelling releases it, and confirming
      // removes the cursor before removing the title and body and saving.
      CursorHold = true;
      GetArticleParts();
      PopCommon.DeleteForSure(delegate {
        CursorDie();
        _title.Remove();
        _article.Remove();
        SaveMinionsAw(Await.AsyncAw);
      }, delegate {
        CursorHold = false;
      });
    }

    /// <summary>
    /// Requires exactly one cursor element. From an h2 it takes the nearest following h6; from an
    /// h6 it takes the nearest preceding h2, since PrevAll lists the closest sibling first. Any
    /// other tag throws.
    /// </summary>
    private void GetArticleParts() {
      var now = CurrentCursor;
      Debug.Assert(now != null && now.Length == 1, "cursor [now] exists");
      var tag = now[0].TagName.ToLowerCase();
      switch (tag) {
        case "h2":
          _title = now;
          _article = now.NextAll("h6").First();
          break;
        case "h6":
          _title = now.PrevAll("h2").First();
          _article = now;
          break;
        default:
          throw Exceptions.NotImplementedException();
      }
    }

    /// <summary>
    /// Exposes the protected Frame so the static Send can reach the #News markup.
    /// </summary>
    public jQueryObject GetFrame() {
      return Frame;
    }

    [PreserveName, PreserveCase]
    public static void Send() {
      Inform.Event(Script.Literal("arguments"), "starting");
      // Parses the #News markup with NewsCss applied and sends the result to a fixed recipient.
      new Emailize().SetCss(NewsCss).Parse(Instance.GetFrame().Find("#News")).
      Send("nsbawden@gmail.com");
    }

    protected override void CursorExtra(jQueryObject el) {}
  }
}
