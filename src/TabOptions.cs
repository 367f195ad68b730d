/*
 * Makes every h2 in the options frame editable as rich HTML on click. Showing the tab turns
 * back-office mode on before the base display runs.
 */
using Awaiter;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using WelteTix;

namespace TelteTix {
  public class TabOptions : AdminTab {
    public override AdminTab InitTab( jQueryObject frame ) {
      PageRowKey = "options-tab";
      frame.Find( "h2" ).Click( EditTextEv );
      ForceRichText = true;
      BorderColor = "rgba(150,150,150,.45)";
      // SetFrame comes after the row key, rich-text and border settings are assigned.
      SetFrame( frame );
      return this;
    }

    public override AdminTab ShowTab() {
      MicroMinion.BackOfficeOn();
      return base.ShowTab();
    }

    void EditTextEv( jQueryEvent e ) {
      // The inline editor opens on the clicked element itself, tinted green, and pressing Return
      // does not finish the edit.
      new EditHtmlExAw( Await.AsyncAw, jQuery.FromElement( e.Target ), cfg => {
      cfg.UseGlass = true; cfg.FinishOnReturn = false;
      cfg.InlineStyle = new Dictionary( "background-color", "rgba(113, 167, 99, 0.13)" );
      } );
    }

  }
}
