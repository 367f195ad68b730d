using System.Html;
using jQueryApi;
using Nsb;

namespace Nsb.Classes {
    /// <summary>
    /// A piece of page held in Element; owns the page-wide spinner.
    /// </summary>
    public class Cluster {
        public const string SpinnerCss = @"
div.NsbSpinner {
    position: fixed;
    top: 0;
    left: 0;
    width: 100%;
    height: 100%;
    z-index: 20000;
    background: rgba(255,255,255,.35);
}
div.NsbSpinner img {
    position: absolute;
    top: 50%;
    left: 50%;
    width: 32px;
    height: 32px;
    margin: -16px 0 0 -16px;
}
div.NsbSpinner div.NsbSpinnerMsg {
    position: absolute;
    top: 50%;
    width: 100%;
    margin-top: 24px;
    text-align: center;
    font: bold 11pt arial,sans-serif;
}
";
        static jQueryObject _spinner;

        public jQueryObject Element;

        /// <summary>
        /// Shows or hides a spinner over the whole page.
        /// </summary>
        public static void Spinner(bool on) {
            if (on) {
                if (_spinner != null)
                    return;
                Css.AddStyleOnce(typeof(Cluster).FullName, SpinnerCss);
                _spinner = jQuery.FromHtml("<div class='NsbSpinner'><img/><div class='NsbSpinnerMsg'></div></div>")
                    .AppendTo(Document.Body);
                _spinner.Find("img").Attribute("src", Dirt.NsbPluginUrl + "images/loading.gif");
            }
            else if (_spinner != null) {
                _spinner.Remove();
                _spinner = null;
            }
        }

        /// <summary>
        /// Sets the text shown under the spinner.
        /// </summary>
        public static void SpinnerMsg(string text) {
            if (_spinner != null)
                _spinner.Find("div.NsbSpinnerMsg").Text(text);
        }
    }
}
