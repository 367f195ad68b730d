/*
 * Extracts email addresses from free text, vCards and lists, and normalizes each one to the form
 * "Name" <addr>. Parse scans the text with one global regex whose alternatives match a vCard, a
 * quoted name with address, a name followed by an address, or a bare address, and builds one entry
 * per match. Filter then collapses entries by lowercased address and sorts them. Clean, Join,
 * ToColumn and RemoveFromList all pass text through Parse and Filter.
 */
using jQueryApi;
using Nsb;
using Nsb.Classes;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace TelteTix {
    public static class ParseEmList {
        /// <summary>
        /// Case-insensitive and not global, so Exec always returns the first address in the string.
        /// </summary>
        private static readonly RegularExpression EmAddrRx = (RegularExpression)Script.Literal(@"/\b([A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,6})\b/i");
        private static readonly RegularExpression EmNameRx = (RegularExpression)Script.Literal(@"/""(.*)""/");
        private static readonly RegularExpression VcFn = (RegularExpression)Script.Literal(@"/(?:^|\n)FN: *([^\r\n;]+)/i");
        /// <summary>
        /// Global, so Exec resumes from LastIndex; the capture group that is set tells Parse which
        /// form matched.
        /// </summary>
        private static readonly RegularExpression EmParseRx = (RegularExpression)Script.Literal(@"/(BEGIN:VCARD[\S\s]+?END:VCARD)|(""[^""\r\n]+?"" <[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,6}>)|\b([^\r\n<>;,\[\]]+?)\s+([<\[]?[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,6}[>\]]?)|\b([A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,6})\b/gi");

        #region Exported JavaScript Methods and Properties
        //expose JavaScript Methods
        [AlternateSignature]
        public static extern string ToColumn(string list);
        [AlternateSignature]
        public static extern string ToColumn(List<string> em);
        [AlternateSignature]
        public static extern string ToColumn(string list, string delim);
        //end exposing
        #endregion

        public static List<string> Clean(string t) {
            List<string> r = Parse(t);
            // Empty text yields an empty list rather than null.
            return r != null ? Filter(r) : new List<string>();
        }

        public static string List(List<string> em) {
            if (em != null) { em = Filter(em); }
            if (em != null) {
                string r = "";
                for (int i = 0; i < em.Count; i++) {
                    r += em[i] + ';';
                }
                return r;
            }
            else {
                return "";
            }
        }

        public static string ToColumn(List<string> em, string delim) {
            delim = delim ?? ";";
            // A string passed at run time is parsed into a list first, so raw text is accepted
            // too.
            if (Type.GetScriptType(em) == "string") { em = Parse((string)(object)em); }
            if (em != null) { em = Filter(em); }
            if (em != null) {
                string r = "";
                for (int i = 0; i < em.Count; i++) {
                    r += em[i] + delim + "\r\n";
                }
                return r;
            }
            else {
                return "";
            }
        }

        public static Dictionary<string, string> KeyList(List<string> em) {
            Dictionary<string, string> r = (Dictionary<string, string>)new Dictionary();
            foreach (string item in em) {
                // A later entry with the same address overwrites the name from an earlier one.
                r[ParseEmList.ExtractAddr(item)] = ParseEmList.ExtractName(item);
            }
            return r;
        }

        public static string RemoveFromList(string toRemove, string oldList) {
            List<string> rm = Clean(toRemove);
            List<string> ol = Clean(oldList);
            // Both dictionaries are keyed by lowercased address, so removal ignores differences of
            // case and name.
            Dictionary<string, string> rdic = ToDict(rm), odic = ToDict(ol);
            foreach (var item in rdic) {
                odic.Remove(item.Key);
            }
            return ToColumn(ToList(odic));
        }

        public static Dictionary<string, string> ToDict(List<string> em) {
            Dictionary<string, string> r = new Dictionary<string, string>();
            foreach (string item in em) {
                r[ExtractAddr(item)] = item;
            }
            return r;
        }

        public static List<string> ToList(Dictionary<string, string> dict) {
            List<string> r = new List<string>();
            foreach (var item in dict) {
                r.Add(item.Value);
            }
            return r;
        }

        public static List<string> Parse(string t) {
            // Empty text returns null, which Clean turns into an empty list.
            if (t.Length == 0) { return null; }
            List<string> list = new List<string>();
            // The regex is shared and global, so without this reset a position left by an earlier
            // call would skip text.
            EmParseRx.LastIndex = 0;
            string[] m = EmParseRx.Exec(t);
            while (m != null) {
                var i = list.Count;
                if (m[1] != null) {
                    string n = FromVCard(m[1]);
                    // A vCard without an address gives null and adds nothing; otherwise runs of
                    // whitespace are collapsed to single spaces.
                    if (!string.IsNullOrEmpty(n)) { list[list.Count] = n.ReplaceRegex((RegularExpression)Script.Literal(@"/\s+/"), " "); }
                }
                else if (m[2] != null) { list[i] = ParseName(m[2]); } //quoted name is email address -> ie "X Y" <x@y.com>
                else if (m[3] != null) { list[i] = ParseName(CleanName(m[3]) + " " + CleanEmail(m[4])); }
                else if (m[5] != null) { list[i] = @"""""" + " " + CleanEmail(m[5]); } //provide empty name field
                m = EmParseRx.Exec(t);
            }
            return list;
        }

        public static string Compress(string text) {
            return text.ReplaceRegex((RegularExpression)Script.Literal(@"/\s+/"), " ");
        }

        public static List<string> Join(string oldList, string newList) {
            return Clean(oldList + ';' + newList);
        }

        public static string CleanName(string name) {
            // The result starts and ends with quotes, so ExtractName can read the name back from
            // between them.
            return '"' + name.Trim().ReplaceRegex((RegularExpression)Script.Literal(@"/\s+/"), " ").Replace("\"", "") + '"';
        }

        public static string CleanEmail(string email) {
            return '<' + email.Trim().ReplaceRegex((RegularExpression)Script.Literal(@"/\s+/"), " ").ReplaceRegex((RegularExpression)Script.Literal(@"/<|>|\[|\]/g"), "") + '>';
        }

        public static string ParseName(string full) {
            full = Compress(full);
            string name = ExtractName(full);
            string addr = ExtractAddr(full);
            // An entry without an address gives empty angle brackets.
            var parts = name.Split(" ");
            name = "";
            foreach (string part in parts) {
                name += name.Length == 0 ? "" : " ";
                name += Strings.ParaCase(part);
            }
            return string.Format("\"{0}\" <{1}>", name, addr);
        }

        public static List<string> Filter(List<string> em) {
            if (em != null && em.Count > 0) {
                Dictionary<string, string> list = (Dictionary<string, string>)new Dictionary();
                for (int i = 0; i < em.Count; i++) {
                    // Entries with no recognizable address are dropped, and the lowercased address
                    // key merges case variants into one entry.
                    string mx = ExtractAddr(em[i]);
                    if (!string.IsNullOrEmpty(mx)) {
                        // ExtractName returns "" for no name, so a nameless entry keeps the
                        // earlier name for this address.
                        string found = Script.Value(ExtractName(em[i]), ExtractName(list[mx]));
                        list[mx] = string.Format("\"{0}\" <{1}>", found, mx);
                    }
                }
                em = new List<string>();
                foreach (var r in list) {
                    em.Add(r.Value);
                }
                // Sorted as whole strings, so nameless entries, which begin with two quotes, come
                // before named ones.
                em.Sort();
            }
            // Null or empty input is returned unchanged.
            return em;
        }

        public static string ExtractName(string t) {
            if (string.IsNullOrEmpty(t)) { return ""; }
            // The match is greedy, so with more than two quotes the name runs from the first quote
            // to the last.
            var r = EmNameRx.Exec(t);
            if (r != null && r[1] != null) { return r[1]; }
            return "";
        }

        public static string ExtractAddr(string t) {
            if (string.IsNullOrEmpty(t)) { return ""; }
            var r = EmAddrRx.Exec(t);
            if (r != null && r[1] != null) { return r[1].ToLowerCase(); }
            return "";
        }

        public static string FromVCard(string t) {
            if (string.IsNullOrEmpty(t)) { return null; }
            string r = "";
            var fn = VcFn.Exec(t);
            if (fn != null) {
                // Only the first FN line of the vCard is used as the quoted name.
                if (fn[1] != null) r += '"' + fn[1] + '"' + " ";
            }
            var mx = EmAddrRx.Exec(t);
            if (mx != null) {
                if (mx[1] != null) r += '<' + mx[1] + '>';
                return r;
            }
            return null;
        }
    }
}
