/*
 * Sets up the shared list editor for the "funplaylove-slides" post inside #FunPlayLoveEdit and
 * builds one editor per day. It also registers, only once, a style that floats the Save button
 * right.
 */
using System;
using jQueryApi;
using Nsb.Classes;

namespace TelteTix {
  public class TabFunPlayLove : EditDollopList {
    public const string FunPlayLoveCss = @"
#TabFunPlayLove div.SaveBtn {
    float: right;
}
        ";
    public override AdminTab InitTab( jQueryObject frame ) {
      Css.AddStyleOnce(typeof(TabFunPlayLove).FullName, FunPlayLoveCss);
      StoragePostName = "funplaylove-slides";
      Accordian = jQuery.Select( "#FunPlayLoveEdit", frame );
      Accordian.AddClass( "FunPlayLoveAccordion" );

      // Runs last because the base reads StoragePostName and Accordian.
      base.InitTab(frame);
      return this;
    }

    protected override void BuildAccordion() {
      // Runs i from 0 to 30 inclusive, building 31 panels headed "day 1" to "day 31". Each
      // textarea is filled from ListItems[i], or left empty when that item is null.
      for ( var i = 0; i <= 30; i++ ) {
        var id = Formulas.NewId;
        Ids.Add( id );

        jQuery.FromHtml( "<h3/>" ).Html( $"day {i + 1}" ).AppendTo( Accordian );
        var ctrl = jQuery.FromHtml( "<div/>" ).AppendTo( Accordian );
        jQuery.FromHtml( "<textarea/>" ).AppendTo( ctrl ).AddClass( "mcePnxAdvanced" )
        .Attribute( "id", id ).Value( ListItems[i] != null ? ListItems[i].content : "" );
        Script.Literal( "tinyMCE.execCommand('mceAddControl', false, {0})", id );
      }
    }
  }
}
