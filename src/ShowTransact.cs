/*
 * Shows a popup table of one client's transactions next to the clicked element. Each row holds the
 * date, category label, type word and amount, and a total row ends the table. The constructor adds
 * the style sheet, positions the popup from the event target's offset, and puts the encoded name
 * and email in the heading. It then configures the base Pop and fills the table body found under
 * the popup's id. Moving the mouse out of the splash area closes the popup.
 */
using jQueryApi;
using Nsb;
using Nsb.Classes;
using System;
using System.Collections.Generic;
using System.Html;

namespace TelteTix {
    public class ShowTransact : Pop{
        private const string ShowTransactCss = @"
div.PnxPop.EnSh {
    display: inline-block;
    width: 380px;
    height: 155px;
    min-width: 380px;
    min-height: 155px;
    overflow: hidden;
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
    z-index: 10;
}
div.PnxPop.EnSh div.NsbPopMsg {
    margin: 5px;
}
div.EnSh h4 {
    margin: 3px 0;
    font-family: calibri,arial;
    font-size: 9pt;
}
div.EnSh div.Grid {
    position: relative;
    margin: 0;
    padding: 0;
    width: 100%;
    height: 120px;
    overflow: auto;
    overflow-x: hidden;
}
div.EnSh table {
    width: 100%;
    border-collapse: collapse;
    border: 1px solid rgba(0,0,0,.15);
}
div.EnSh th {
    padding: 0 4px;
    border: 1px solid rgba(0,0,0,.15);
    font-family: calibri,arial;
    font-size: 9pt;
}
div.EnSh td {
    padding: 0 3px;
    border-top: 1px dotted rgba(0,0,0,.05);
    border-left: 1px dotted rgba(0,0,0,.05);
    font-family: calibri,arial;
    font-size: 8pt;
    white-space: nowrap;
}
div.EnSh td.Total {
    text-align: right;
    padding-right: 5px;
    font-weight: bold;
}
div.EnSh td.Money {
    text-align: right;
    padding-right: 5px;
}
div.EnSh td.Money.Red {
    color: #B00;
}
div.PnxPop.EnSh img.Closer {
    position: absolute;
    top: 2px;
    right: 2px;
    width: 12px;
    height: 12px;
}
div.PnxPopSplash.EnSh {
    background: rgba(128,128,128,.05);
	-webkit-border-radius: 7px;
	-moz-border-radius: 7px;
	border-radius: 7px;
}
";
        private const string Form = @"
<h4>%name%</h4>
<div class='Grid'>
<table>
<thead>
<tr><th>date</th><th>category</th><th>type</th><th>amount</th></tr>
</thead>
<tbody class='List'></tbody>
</table>
</div>
";

        readonly jQueryObject _bdy;
        readonly string _trueId;
        /// <summary>
        /// This is the caller's list, shown in the order given; the table does not sort it.
        /// </summary>
        readonly List<BelriniaTxData> _tx;

        public ShowTransact(jQueryEvent e, List<BelriniaTxData> tx, BelriniaClientData client) {
            _tx = tx;
            _trueId = Css.TrueId(Id);
            // Keyed by the full type name, so every popup of this class shares one style entry.
            Css.AddStyleOnce(typeof(ShowTransact).FullName, ShowTransactCss);
            var target = jQuery.FromElement(e.CurrentTarget).GetOffset();
            // Places the top 100 pixels above the target, but never above the current scroll
            // position. Example: target top 500 and scroll 450 give max(400, 450) = 450.
            Opt.Top = (int)Math.Max(target.Top - 100, jQuery.Document.GetScrollTop());
            Opt.Width = 580;
            // The name and email are encoded because Msg is inserted as HTML.
            Opt.Msg = Form.Replace("%name%"
                , string.Format("{0} &lt;{1}&gt;", HtmlEncode(client.name)
                , HtmlEncode(client.email)));
            Opt.Classes = "EnSh";
            Opt.Fade = 0;
            Opt.Closer = true;
            Configure();
            // The right offset is the window width minus the target's left, so the popup's right
            // edge sits near the target's left edge and the auto width grows leftward.
            Element.CSS(new Dictionary(
                "width", "auto",
                "left", "",
                "right", (Window.Self.InnerWidth - target.Left)));

            AddSplash(10,28,10,10).MouseLeave(CloseAll);
            _bdy = jQuery.Select(_trueId + " tbody.List");
            var total = 0.0;
            foreach (var item in _tx) {
                jQuery.FromHtml(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td class='Money {4}'>{3}</td></tr>",
                    new Date((int)item.date).Format("d")
                    ,Pnx.Categories[item.category]
                    ,BelriniaTransact.Types[item.type]
                    ,Script.Value(item.amount, 0.0).ToFixed(2)
                    ,item.type == "crdt" ? "Red" : "Black"
                    )).AppendTo(_bdy);
                // Amounts are summed as stored whatever their type, so credits add to the total
                // just as payments do.
                total += item.amount;
            }
            // The total is shown to two decimals; for example, 10.5 and 4.25 give 14.75.
            jQuery.FromHtml(string.Format("<td colspan='3' class='Total'>total</td><td class='Money'>{0}</td>", total.ToFixed(2))).AppendTo(_bdy);
        }

        private static string HtmlEncode(string s) {
            // Null or empty input is returned as it is.
            if (string.IsNullOrEmpty(s)) { return s; }
            // The ampersand is replaced first so that the entities made by the later steps are not
            // encoded a second time.
            return s.ReplaceRegex((RegularExpression)Script.Literal(@"/&/g"), "&amp;")
                .ReplaceRegex((RegularExpression)Script.Literal(@"/</g"), "&lt;")
                .ReplaceRegex((RegularExpression)Script.Literal(@"/>/g"), "&gt;")
                .ReplaceRegex((RegularExpression)Script.Literal(@"/""/g"), "&quot;")
                .ReplaceRegex((RegularExpression)Script.Literal(@"/'/g"), "&#39;")
                .ReplaceRegex((RegularExpression)Script.Literal(@"/\$/g"), "&#36;");
        }
    }
}
