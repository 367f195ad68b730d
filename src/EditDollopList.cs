/*
 * Loads a stored post named by StoragePostName, parses its content into slide items and, when
 * TinyMCE is present, lets a subclass build one rich-text editor per item inside an accordion.
 * Subclasses must set StoragePostName and Accordian before calling InitTab, because the load and
 * the accordion setup read them. Ids is the shared link between building, dirty polling and
 * saving: each editor is looked up by its textarea id in the order Ids holds. Saving rebuilds an
 * ordered list from the editors, merges it back into the loaded content, previews it in a popup
 * and writes the post.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Serialization;
using Awaiter;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using PnxDollops;
using WelteTix;

namespace TelteTix {
  public class EditDollopList : AdminTab {
    protected string StoragePostName;
    static bool _tinyMceInited;
    protected string Content;
    protected readonly List<string> Ids = new List<string>();
    protected List<PnxSlideItem> ListItems;

    protected jQueryObject SaveBtn;
    protected jQueryObject Accordian;

    /// <summary>
    /// True as soon as any editor reports unsaved changes; ids whose editor cannot be found are
    /// skipped, so with no editors the result is false.
    /// </summary>
    protected bool IsDirty {
      get {
        var isDirty = false;

        foreach ( var id in Ids ) {
          object ed = (Script.Literal( "tinyMCE.get({0})", id ));
          if ( ed == null || (!(bool) Script.Literal( "{0}.isDirty()", ed )) )
            continue;
          isDirty = true;
          break;
        }

        return isDirty;
      }
    }

    public override AdminTab InitTab( jQueryObject frame ) {
      Element = frame;
      TinyMceInit();

      // Load errors are rethrown. The post's content is parsed only after the load completes.
      new Await().HandleDl( "Ajax Load Error", Await.RethrowAw )
       .AddAw( GetPageAw, StoragePostName )
       .AddDx( aw => {
                 var dol = (WpPostResult)aw.Result;
                 Content = dol.content;
                 ListItems = PnxSlides.GetSlidesFromString( Content );

                 // Editors are only built when TinyMCE is loaded; otherwise the accordion stays
                 // empty and Save does nothing, so the stored list is kept.
                 if ( ((bool) Script.Literal( "typeof( tinyMCE ) == 'object'" ))
                   && ((bool) Script.Literal( "typeof( tinyMCE.execCommand ) == 'function'" )) ) {
                   BuildAccordion();
                 }

                 // The accordion is set up even when no editors were built; "content" height sizes
                 // each panel to its own editor.
                 Script.Literal( "{0}.accordion({1})", Accordian,
                                 new Dictionary( "heightStyle", "content" ) );

                 // SaveBtn holds the button itself, not its wrapper div, so spinners and colour
                 // changes apply to the button.
                 SaveBtn = jQuery.FromHtml( "<div class='SaveBtn'><button>Save</button></div>" )
                                 .PrependTo( Element ).Find( "button" )
                                 .Click( SaveEv );

                 // Every 700 ms the button turns blue while any editor is dirty and returns to its
                 // default colour otherwise.
                 Window.SetInterval( delegate {
                                       SaveBtn.CSS( !IsDirty ? new Dictionary( "color", "" )
                                                             : new Dictionary( "color", "#022aff" ) );
                                     }, 700 );
               } )
       .Commit();
      return this;
    }

    /// <summary>
    /// The static flag makes TinyMCE initialise only once per page, however many tabs inherit this
    /// class.
    /// </summary>
    void TinyMceInit() {
      if ( _tinyMceInited )
        return;
      _tinyMceInited = true;

      string url = Uri.Join( Uri.Host, Dirt.AppUrl, "WpPost.php" );
      // The external link list comes from WpPost.php with Data={"getPageList":true} added to the
      // query string.
      url = Uri.AddPair( url, "Data", Json.Stringify( new Dictionary( "getPageList", true ) ) );
      var urlFilter = (string) Script.Literal( "'{0}'", new Func<string, string, bool, string>(MiMceEdit.StaticUrlFilter) );

      // Only textareas with the class mcePnxAdvanced become editors. This matches the class the
      // subclasses add in BuildAccordion.
      Script.Literal( @"tinyMCE.init({{
                mode : 'textareas',
                theme : 'advanced',
                height : '300',
                editor_selector : 'mcePnxAdvanced',
                plugins: 'media',
                document_base_url : '/',
                forced_root_block : false,
                urlconverter_callback : {1},
                external_link_list_url : {0},
                theme_advanced_buttons1 : 'newdocument,|,bold,italic,underline,|,justifyleft,justifycenter,justifyright,fontselect,fontsizeselect,formatselect,removeformat,charmap',
                theme_advanced_buttons2 : 'cut,copy,paste,|,bullist,numlist,|,outdent,indent,|,undo,redo,|,link,unlink,|,image,media,|,code,preview,|,forecolor,backcolor,|,sub,sup,',
                theme_advanced_toolbar_location : 'top',
                theme_advanced_toolbar_align : 'left',
                theme_advanced_statusbar_location : 'bottom',
                theme_advanced_resizing : true
                }})", url, urlFilter );
    }

    protected virtual void BuildAccordion() {
      throw Exceptions.NotImplementedException();
    }

    protected void SaveEv( jQueryEvent e ) {
      // Without editors there is nothing to collect, so Save returns and the stored post is left
      // untouched.
      if ( Ids.Count == 0 )
        return;
      var content = CollectHtmlEdits();

      // The preview popup is queued first in the chain, and the write is queued after it.
      new Await().AddAw( Pop.OkAw, po => {
                           po.Msg = Transform.Htmlize( content );
                           po.Width = 800;
                         } )
       .AddAw( PutPageAw, StoragePostName, content ).Commit();
    }

    protected virtual void GetPageAw( Await awp, string page ) {
      Wp.GetPageAw(awp, page);
    }

    protected virtual void PutPageAw( Await awp, string page, string content ) {
      // The spinner is removed by the callback passed to Wp.PutPageAw.
      jQueryObject spinner = jQuery.FromHtml( "<img style='width:16px;float:right;vertical-align:middle;margin-left:3px;'/>" )
       .AppendTo( SaveBtn )
       .Attribute( "src", Uri.Join( Dirt.NsbPluginUrl, "images/loading.gif" ) );
      Wp.PutPageAw(awp, page, content, delegate { spinner.Remove(); });
    }

    /// <summary>
    /// Builds the list in Ids order, so item positions match the editors' positions. For example,
    /// editors holding "A" and nothing give
    /// "&lt;ol&gt;\r\n&lt;li&gt;A&lt;/li&gt;\r\n&lt;li&gt;&lt;/li&gt;\r\n&lt;/ol&gt;".
    /// </summary>
    public string CollectHtmlEdits() {
      var rText = "<ol>\r\n";

      foreach ( var id in Ids ) {
        object ed = (Script.Literal( "tinyMCE.get({0})", id ));
        var target = ((string) Script.Literal( "{0}.getContent()", ed )).Trim();

        // Strips the placeholder breaks TinyMCE inserts, so an empty editor yields an empty list
        // item.
        target = target.Replace( "<p><br data-mce-bogus=\"1\"></p>", "" ).Replace( "<br data-mce-bogus=\"1\">", "" );

        rText += "<li>" + target + "</li>\r\n";
      }

      rText += "</ol>";

      // The loaded content is parsed in a temporary div attached to the body. Every ol element in
      // it is swapped for the new list, and the div is then removed. If the content has no ol, it
      // comes back unchanged.
      var doc = jQuery.FromHtml( "<div/>" ).AppendTo( Document.Body ).Append( Content );
      doc.Find( "ol" ).ReplaceWith( rText );
      rText = doc.GetHtml();
      doc.Remove();

      return rText;
    }

  }
}
