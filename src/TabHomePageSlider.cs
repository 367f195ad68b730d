/*
 * Sets up the shared list editor for the "homepage-slider" post inside #HomePageSliderEdit with
 * ten slide editors. It also registers, only once, a style that floats the Save button right.
 */
using System;
using jQueryApi;
using Nsb.Classes;

namespace TelteTix {
  public class TabHomePageSlider : EditDollopList {
    public const string HomePageSliderCss = @"
#TabHomePageSlider div.SaveBtn {
    float: right;
}
        ";

    public override AdminTab InitTab( jQueryObject frame ) {
      Css.AddStyleOnce(typeof(TabHomePageSlider).FullName, HomePageSliderCss);
      StoragePostName = "homepage-slider";
      Accordian = jQuery.Select( "#HomePageSliderEdit", frame );
      Accordian.AddClass("AccordionHomePageSlider");

      // Runs last because the base reads StoragePostName and Accordian.
      base.InitTab(frame);
      return this;
    }

    protected override void BuildAccordion() {
      // Builds ten panels headed "slide 1" to "slide 10". Each textarea is filled from the
      // matching ListItems entry, or left empty when that entry is null.
      for ( var i = 0; i < 10; i++ ) {
        var id = Formulas.NewId;
        Ids.Add( id );

        jQuery.FromHtml( "<h3/>" ).Html( $"slide {i + 1}" ).AppendTo( Accordian );
        var ctrl = jQuery.FromHtml( "<div/>" ).AppendTo( Accordian );
        jQuery.FromHtml( "<textarea/>" ).AppendTo( ctrl ).AddClass( "mcePnxAdvanced" )
        .Attribute( "id", id ).Value( ListItems[i] != null ? ListItems[i].content : "" );
        Script.Literal( "tinyMCE.execCommand('mceAddControl', false, {0})", id );
      }
    }
  }
}
