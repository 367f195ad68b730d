/*
 * Builds a draggable popup form for entering one money transaction for a client, with date,
 * category, type and amount fields. The constructor closes other popups, fills the header with the
 * client's name and email, places the popup near the element that raised the last event and loads
 * the categories from Pnx.Categories. Submit checks the amount and date and shows a message in
 * p.Msg on failure. Otherwise it hides the form, passes the entry to the BelriniaTransact given at
 * construction and closes the popup, with the spinner shown around that step.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Serialization;
using System.Diagnostics;
using Awaiter;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using WelteTix;

namespace TelteTix
{
    public class EnterTransact : Pop
    {
        private const string EnterTransactCss = @"
div.PnxPop.EnTx {
    display: inline-block;
    text-align: center;
    min-height: 100px;
    text-align: center;
    border: 1px solid grey;
	-webkit-border-radius: 7px;
	-moz-border-radius: 7px;
	border-radius: 7px;
    -webkit-box-shadow: 3px 3px 18px rgba(50, 50, 50, 0.85);
    -moz-box-shadow:    3px 3px 18px rgba(50, 50, 50, 0.85);
    box-shadow:         3px 3px 18px rgba(50, 50, 50, 0.85);
background: #feffe8; /* Old browsers */
background: -moz-linear-gradient(top, #feffe8 0%, #d6dbbf 100%); /* FF3.6+ */
background: -webkit-gradient(linear, left top, left bottom, color-stop(0%,#feffe8), color-stop(100%,#d6dbbf)); /* Chrome,Safari4+ */
background: -webkit-linear-gradient(top, #feffe8 0%,#d6dbbf 100%); /* Chrome10+,Safari5.1+ */
background: -o-linear-gradient(top, #feffe8 0%,#d6dbbf 100%); /* Opera 11.10+ */
background: -ms-linear-gradient(top, #feffe8 0%,#d6dbbf 100%); /* IE10+ */
background: linear-gradient(to bottom, #feffe8 0%,#d6dbbf 100%); /* W3C */
filter: progid:DXImageTransform.Microsoft.gradient( startColorstr='#feffe8', endColorstr='#d6dbbf',GradientType=0 ); /* IE6-9 */
}
div.PnxPop.EnTx div.NsbPopMsg {
    margin: 4px;
}
div.EnTx h2 {
    margin: 3px 0;
    font-family: calibri,arial;
    font-size: 14pt;
}
div.EnTx h4 {
    margin: 3px 0;
    font-family: calibri,arial;
    font-size: 11pt;
}
div.EnTx label {
    display: inline-block;
    margin: 5px 5px 5px 10px;
    font-family: calibri,arial;
    font-size: 9pt;
}
div.EnTx select, div.EnTx input[type=text] {
    display: inline-block;
    margin: 5px;
    font-family: calibri,arial;
    font-size: 9pt;
}
div.EnTx input.Date {
    width: 90px;
}
div.EnTx input.Amount {
    width: 50px;
    margin-left: 1px;
}
div.EnTx p.Msg {
    margins: 10px auto;
    padding: 0;
    color: #A00;
    text-align: center;
}
div.EnTx button.Submit {
    display: inline-block;
    width: 120px;
    margins: 10px auto;
}
div.EnTx .SnugRight {
    margin-right: 0;
    padding-right: 0;
}
div.PnxPop.EnTx img.Closer {
    position: absolute;
    top: 2px;
    right: 2px;
    width: 14px;
    height: 14px;
}
        ";

        private const string Form = @"
<h2>Transaction</h2>
<h4>%name%</h4>
<input type='text' class='Date'>
<select Class='Event'>
</select>
<select Class='Type'>
    <option value='pmt'>payement</option>
    <option value='crdt'>credit</option>
    <option value='dntn'>donation</option>
    <option value='adj'>adjustment</option>
</select>
<label class='SnugRight'>$</label>
<input type='text' class='Amount'>
<p class='Msg'></p>
<button class='Submit'>submit</button>
";

        private readonly BelriniaClientData _client;
        private readonly jQueryObject _msg;
        private readonly string _trueId;
        private readonly BelriniaTransact _tx;

        public EnterTransact(BelriniaTransact tx, BelriniaClientData client)
        {
            _tx = tx;
            _client = client;
            // Every later lookup is prefixed with this id, so selectors such as " p.Msg" match
            // only inside this popup and not in other popups on the page.
            _trueId = Css.TrueId(Id);
            CloseOthers();
            Css.AddStyleOnce(typeof(EnterTransact).FullName, EnterTransactCss);
            Opt.Width = 550;
            // The %name% slot is left blank here because the h4 is filled after Configure below.
            Opt.Msg = Form.Replace("%name%", "");
            Opt.Closer = true;
            Opt.Hider = true;
            Opt.Draggable = true;
            Opt.Classes = "EnTx";
            Configure();
            // Text rather than Html, so the angle brackets around the email show literally instead
            // of being read as markup.
            jQuery.Select(_trueId + " h4").Text(string.Format("{0} <{1}>", client.name, client.email));
            // The top sits 100px above the element that raised the last event, but never above the
            // current scroll position: a target at 600 with the page scrolled to 550 gives
            // max(500, 550) = 550.
            this.Element.CSS(new Dictionary("top", Math.Max(jQuery.FromElement(DomElement.LastEvent.CurrentTarget).GetOffset().Top - 100, jQuery.Document.GetScrollTop())));
            _msg = jQuery.Select(_trueId + " p.Msg");
            // The date box starts with today's date in short format; focusing it or the amount box
            // clears any earlier error message.
            jQuery.Select(_trueId + " input.Date").Value(Date.Now.Format("d"))
                .Focus(a => {
                    _msg.Html("");
                });
            jQuery.Select(_trueId + " button.Submit").Click(SubmitEv);


            jQuery.Select(_trueId + " input.Amount")
                .Focus(a => {
                    _msg.Html("");
                });
            var sel = jQuery.Select(_trueId + " select.Event");
            // Each category code becomes an option value and its name the visible text, so
            // SubmitEv reads back the code.
            foreach (var ctg in Pnx.Categories) {
                jQuery.FromHtml(string.Format(@"<option value='{0}'>{1}</option>", ctg.Key, ctg.Value))
                    .AppendTo(sel);
            }
        }

        private void SubmitEv(jQueryEvent e)
        {
            var cat = jQuery.Select(_trueId + " .Event").GetValue();
            var type = jQuery.Select(_trueId + " .Type").GetValue();
            var amt = Number.ParseDouble(jQuery.Select(_trueId + " .Amount").GetValue());
            var txt = jQuery.Select(_trueId + " input.Date").GetValue().Trim();
            // An empty date box means now; other text is parsed by the Date constructor, and
            // unparseable text (NaN) fails the check below.
            var date = string.IsNullOrEmpty(txt) ? Date.Now.GetTime() : new Date(txt).GetTime();
            // Credits are stored negative whatever sign is typed: credit 25 becomes -25 and credit
            // -25 stays -25; other types keep their sign.
            if (type == "crdt" && amt > 0)
                amt = -amt;
            // A blank or non-numeric amount parses to NaN and is rejected like zero.
            if (amt == 0 || Number.IsNaN(amt)) {
                _msg.Html("please fill in an amount");
            } else if (Number.IsNaN(date) || date > Date.Now.GetTime() || date < new Date("10/1/2012").GetTime()) {
                _msg.Html("please fill in valid date in mm/dd/yyyy format");
            } else {
                // The form fades out at once; the Await then turns the spinner on, records the
                // transaction and closes the popup, then turns the spinner off. The assert checks
                // that the popup was not closed in the meantime.
                Element.FadeOut(250);
                new Await().AddFn(Cluster.Spinner, true)
                    .AddDl(aw => {
                        Debug.Assert(!Closed, "Transact window already closed");
                        _tx.AddAw(aw, _client.email, type, cat, "tnx", amt, date);
                        Close();
                    })
                    .AddFn(Cluster.Spinner, false)
                    .Commit();
            }
        }
    }
}
