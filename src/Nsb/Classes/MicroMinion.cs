using System.Collections.Generic;
using Nsb;

namespace Nsb.Classes {
    /// <summary>
    /// Page-wide state of the minions: their styles and the back-office switch.
    /// </summary>
    public static class MicroMinion {
        public const string MinionCss = @"
div.MiCursor {
    display: none;
    position: absolute;
    z-index: 9000;
    border: 2px solid rgba(0,0,255,.45);
    pointer-events: none;
}
div.MiGlass {
    position: fixed;
    top: 0;
    left: 0;
    width: 100%;
    height: 100%;
    z-index: 9992;
    background: transparent;
}
div.MiMenu {
    position: absolute;
    z-index: 9993;
    padding: 3px 0;
    background: #FFF;
    border: 1px solid #999;
    box-shadow: 2px 2px 8px rgba(0,0,0,.35);
    font: 9pt arial,sans-serif;
}
div.MiMenuItem {
    padding: 3px 14px;
    cursor: pointer;
    white-space: nowrap;
}
div.MiMenuItem:hover {
    background: #DDE6F6;
}
";

        /// <summary>
        /// Adds the minion, cursor and menu styles once, followed by the given selector to rules pairs.
        /// </summary>
        public static void LoadStyles(Dictionary<string, string> styles) {
            var css = MinionCss;
            foreach (KeyValuePair<string, string> rule in styles)
                css += rule.Key + " {" + rule.Value + "}\n";
            Css.AddStyleOnce(typeof(MicroMinion).FullName, css);
        }

        public static void BackOfficeOn() {
            Dirt.BackOffice = true;
        }
    }
}
