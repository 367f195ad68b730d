/*
 * Presents a back-office tab whose page HTML is fetched and written back under PageRowKey through
 * Await chains. Loaded HTML goes through the MiHtml setter, which first swaps in a fresh
 * AdminTabPage div inside Frame, so a reload replaces the page instead of stacking copies. The
 * element height is reset after each load and before each save.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Serialization;
using System.Diagnostics;
using Awaiter;
using Nsb;
using Nsb.Classes;
using WelteTix;
using PnxDollops;
using jQueryApi;

namespace TelteTix
{
    public class AdminTab : MiManager
    {
        public const string AdminTabCss = @"
div.AdminTabPage {
    background: #FFF;
    padding: 16px;
}
        ";


        protected AdminTab()
        {
            // Keyed by the full type name, so the style block is added once however many tabs are
            // built.
            Css.AddStyleOnce(typeof(AdminTab).FullName, AdminTabCss);
        }


        protected override string MiHtml
        {
            get { return base.MiHtml; }
            set { // over-ride so that any calls to MiHtml do the right thing
                Debug.Assert(Frame != null, "Frame not null");
                // Any earlier page div is removed and Element reassigned before base.MiHtml runs,
                // so the new content lands in the new div; Frame must already be set.
                Frame.Find(".AdminTabPage").Remove();
                Element = jQuery.FromHtml(@"<div class='AdminTabPage' style='position:relative;overflow:visible;'/>")
                    .AppendTo(Frame);
                base.MiHtml = value;
            }
        }

        public virtual AdminTab InitTab(jQueryObject div) { 
            return this; 
        }

        public virtual AdminTab ShowTab()
        {
            // Showing a tab sets the shared Dirt.BackOffice flag; both InitTab and ShowTab return
            // this for chaining.
            Dirt.BackOffice = true;
            return this;
        }



        protected override void LoadMinionsAw(Await awp)
        {
            // Errors are rethrown to awp; the result is cast to WpPostResult and its content
            // passed through MiHtml, which rebuilds the page div.
            new Await()//fetch this Minion's HTML
                .HandleDl("Ajax Load Error", Await.RethrowAw)
                .AddAw(Wp.GetPageAw, PageRowKey)
                .AddDx(aw => { //use that HTML to display this Minion
                    var rh = (WpPostResult)aw.Result;
                    MiHtml = rh.content;
                })
                .Commit(awp);
        }

        protected override void SaveMinionsAw(Await awp)
        {
            Debug.Assert(Element != null, "Saving minion with null Element");
            // With NoSave set, awp is completed without writing anything and only a warning is
            // logged.
            if (NoSave)
            {
                awp.Done();
                Inform.Warn("Not saving due to NoSave");
            }
            else
            {
                SetPageHeight();
                // Only HTML from the last load is written back; if nothing was loaded, nothing is
                // saved and awp completes at once.
                var html = LastLoadedHtml;
                if (html != null) {
                    Wp.PutPageAw(awp, PageRowKey, html);
                    Inform.Trace("Saving page [{0}]", PageRowKey);
                }
                else awp.Done();
            }
        }

        protected override void AfterMinionLoad()
        {
            base.AfterMinionLoad();
            SetPageHeight();
        }

        void SetPageHeight()
        {
            // Sets Element's height to GetMaxHeight(Element) through DomElement.Defer instead of
            // at once.
            DomElement.Defer(() => {
				Element.Height(GetMaxHeight(Element));
            });
        }
    }
}
