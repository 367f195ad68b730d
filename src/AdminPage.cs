/*
 * Builds the back-office admin page inside #TelteTixWrapper from fixed markup, after putting the
 * plugin URL into its placeholder. Once the markup is in place, a deferred step records each tab
 * panel by its id and turns the panel set into jQuery UI tabs. Before a panel opens, the
 * beforeActivate callback passes that panel's id to ActivateTab. ActivateTab creates the matching
 * tab object on first use and calls ShowTab on every activation. The shared Tabs map links these
 * steps, so CollectTabs must fill it before any panel is activated.
 */
using jQueryApi;
using Nsb.Classes;
using PnxDollops;
using WelteTix;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace TelteTix
{
    public class AdminPage : Grass
    {
        const string ClassCss = @"
div#TelteTixTabs {
    line-height: 1;
}
        ";
        const string Page = @"
<div id='TelteTixTabs'>
  <ul>
    <li><a href='#TabOptions'>Options</a></li>
    <li><a href='#TabFunPlayLove'>FunPlayLove</a></li>
    <li><a href='#TabHomePageSlider'>Homepage Slider</a></li>
    <li><a href='#TabNewsLetter'>Newsletter</a></li>
    <li><a href='#TabReceipients'>Clients</a></li>
  </ul>
  <div id='TabOptions'>
    <img src='%PnxDollopsUrl%images/PnxLogo75.png'>
    <p>Over the clover is the end of the rainbow. The quick red fox jumpes over the lazy brown dog.</p>
    <h2>Zowie! What to put here aye?</h2>
  </div>
  <div id='TabFunPlayLove'>
    <h3>Fun-Play-Love daily game items</h3>
    <div id='FunPlayLoveEdit'></div>
  </div>
  <div id='TabHomePageSlider'>
    <h3>Home page slides</h3>
    <div id='HomePageSliderEdit'></div>
  </div>
  <div id='TabNewsLetter'>
    <button onclick='TelteTix.TabNewsLetter.Send()'>Send</button><br> 
  </div>
  <div id='TabReceipients'>
  </div>
</div>
        ";

        // ##########################################################################
        // statics:

        static readonly Dictionary<string, string> MicroStyles = new Dictionary<string, string>(
            );

        public static readonly jQueryObject AdminWrapper;
        static readonly Dictionary<string, AdminTabData> Tabs = new Dictionary<string, AdminTabData>();

        /// <summary>
        /// Runs once, before AdminPage is first used. The markup must be written into the wrapper
        /// before PageContent is deferred, because PageContent looks up #TelteTixTabs inside it.
        /// </summary>
        static AdminPage()
        {
            Css.AddStyleOnce(typeof(AdminPage).FullName, ClassCss);
            AdminWrapper = jQuery.Select("#TelteTixWrapper");
            AdminWrapper.Empty().Html(Page.Replace("%PnxDollopsUrl%", Grass.PnxDollopsUrl));

            DomElement.Defer(PageContent);

            MicroMinion.LoadStyles(MicroStyles);
        }

        static void PageContent()
        {
            CollectTabs(jQuery.Select("#TelteTixTabs"));
            // jQuery UI calls beforeActivate with the panel that is about to open. Registering it
            // here means even the first panel opened goes through ActivateTab.
            var tabCb = new Dictionary("beforeActivate", new Action<jQueryEvent, TabUi>(BeforeActivateTab));
            Script.Literal("jQuery('#TelteTixTabs').tabs({0})", tabCb);

            // goto 'NewsLetter' tab
            DomElement.Defer(() => { jQuery.Select("#TelteTixTabs a[href=#TabNewsLetter]").Focus().Trigger("click"); }, 50);
        }
        static void BeforeActivateTab(jQueryEvent e, TabUi ui)
        {
            var tabName = ui.newPanel.GetAttribute("id");
            ActivateTab(tabName);
        }
        public static void ActivateTab(string tabName)
        {
            // The key is the panel's id. An id that CollectTabs never recorded finds no entry
            // here.
            var data = Tabs[tabName];
            if (data.Tab == null)
            {
                // Each tab class is created by name and initialised the first time it opens, then
                // reused; every id here must match a class in the TelteTix namespace.
                data.Tab = (AdminTab)Script.Eval("(new TelteTix." + tabName + "())");
                if( data.Tab != null ) data.Tab.InitTab(data.Wrapper);
            }
            data.Tab.ShowTab();
        }

        public static void CollectTabs(jQueryObject tabsEl)
        {
            // Only direct child divs become tabs, so the ul of tab links is skipped. A repeated id
            // replaces the earlier entry.
            tabsEl.Children("div").Each(delegate(int i, Element domEl)
            {
                var el = jQuery.FromElement(domEl);
                AdminTabData data = new AdminTabData();
                data.Wrapper = el;
                Tabs[el.GetAttribute("id")] = data;
            });
        }
    }

    /// <summary>
    /// Pairs a tab panel with the tab object created for it. Tab stays null until that panel first
    /// opens.
    /// </summary>
    public sealed class AdminTabData
    {
        public jQueryObject Wrapper;
        public AdminTab Tab;
    }

    /// <summary>
    /// Matches the shape of the ui argument that jQuery UI passes to beforeActivate. The field
    /// names mirror that object's property names.
    /// </summary>
    public abstract class TabUi
    {
        public jQueryObject newPanel;
        public jQueryObject newTab;
        public jQueryObject oldPanel;
        public jQueryObject oldTab;
    }
}
