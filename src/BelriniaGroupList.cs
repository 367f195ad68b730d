/*
 * Specializes the client list for groups: it marks itself as a group, supplies four column labels
 * with the last one blank, and adds no extra columns to a row.
 */
using jQueryApi;
using System.Collections.Generic;
using System.Html;

namespace TelteTix {
    public class BelriniaGroupList : PnxClientList {

        public BelriniaGroupList(jQueryObject el) : base(el) { }

        protected override bool IsGroup {
            get { return true; }
        }

        protected override List<string> Labels {
            get { return new List<string>("name", "email", "phone", ""); }
        }

        protected override void AddExtraColumns(jQueryObject tr, BelriniaClientData cd) {
        }
    }
}
