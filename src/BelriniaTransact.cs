/*
 * Keeps a list of transaction records stored as one blob under a fixed partition and row key, and
 * answers date-sorted queries over it. LoadAw fetches the blob, replaces Trans and rebuilds the
 * shared static email index. AddAw chains a fresh load, appends the new record, rebuilds the index
 * and saves, so each add works on the stored list. ByEmail relies on GenEmailIndex having run
 * after the last change to Trans.
 */
using Awaiter;
using Nsb.Classes;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace TelteTix {
    public class BelriniaTransact : FileBlobBase{
        public bool Loaded;
        public List<BelriniaTxData> Trans = new List<BelriniaTxData>();
        /// <summary>
        /// Maps the stored type codes to the words shown to users; ShowTransact looks a record's
        /// type up here.
        /// </summary>
        public static Dictionary<string, string> Types = (Dictionary<string, string>)new Dictionary("pmt", "payment", "crdt", "credit", "dntn", "donation", "adj", "adjustment");
        /// <summary>
        /// Static, so every instance shares it, and it holds whatever the last GenEmailIndex call
        /// built.
        /// </summary>
        public static Dictionary<string, List<BelriniaTxData>> EmailIndex = (Dictionary<string, List<BelriniaTxData>>)new Dictionary();

        #region Exported JavaScript Methods and Properties
        /*expose JavaScript Methods*/
        [AlternateSignature]
        public extern BelriniaTransact AddAw(Await awp, string email, string type, string category, string item, double amount);
        [AlternateSignature]
        public extern List<BelriniaTxData> ByAll();
        /*end exposing*/
        #endregion

        protected virtual string PartitionKey { get { return "db/finances"; } }
        protected virtual string RowKey { get { return "transact"; } }

        public void LoadAw(Await awp) {
            new Await().HandleDl("Ajax Load Error", (a) => {
                Await.AbortAw(a);
            }).AddAw(RetrieveBlobAw, PartitionKey, RowKey).AddDx((a) => {
                Trans = (List<BelriniaTxData>)a.Result;
                Loaded = true;
                GenEmailIndex();
            }).Commit(awp);
        }

        public void SaveAw(Await awp) {
            new Await().HandleDl("Ajax Load Error", (a) => {
                Await.RethrowAw(a);
            }).AddAw(StoreBlobAw, PartitionKey, RowKey, Trans).Commit(awp);
        }

        public BelriniaTransact Save() {
            SaveAw(Await.AsyncAw);
            return this;
        }

        public BelriniaTransact AddAw(Await awp, string email, string type, string category, string item, double amount, int date) {
            // A date of 0 means now, in milliseconds as returned by GetTime; any other value is
            // stored as given.
            date = date == 0 ? Date.Now.GetTime() : date;
            new Await().HandleDl("Ajax Load Error", (a) => {
                Await.RethrowAw(a);
            }).AddAw(LoadAw).AddDx((a) => {
                var tx = new BelriniaTxData();
                tx.id = Formulas.NewId;
                tx.date = date;
                tx.type =type;
                tx.email = email;
                tx.category = category;
                tx.item = item;
                tx.amount = amount;
                Trans.Add(tx);
                GenEmailIndex();
            }).AddAw(SaveAw).Commit(awp);

            return this;
        }

        public List<BelriniaTxData> ByAll(List<BelriniaTxData> list) {
            list = list ?? Trans;
            // Sorts in place, so passing null reorders Trans itself; the comparer never returns 0,
            // so records with equal dates keep no fixed order.
            list.Sort((a, b) =>
                a.date > b.date ? 1 : -1
            );
            return list;
        }

        public List<BelriniaTxData> ByEmail(string email) { 
            // An unknown email gives a new empty list; a known one returns the index's own list,
            // which is then sorted in place.
            return ByAll(EmailIndex[email] ?? new List<BelriniaTxData>());
        }

        public List<BelriniaTxData> ByGroup (string group) {
            List<BelriniaTxData> txd = new List<BelriniaTxData>();
            foreach (var item in Trans) {
                if (item.category == group) txd.Add(item);
            }
            return ByAll(txd);
        }

        public void GenEmailIndex () {
            // Rebuilt from scratch on each call, so records no longer in Trans drop out; records
            // are grouped by their exact email string.
            EmailIndex = (Dictionary<string, List<BelriniaTxData>>)new Dictionary();
            foreach (var item in Trans) {
                if (EmailIndex[item.email] == null) EmailIndex[item.email] = new List<BelriniaTxData>();
                EmailIndex[item.email].Add(item);
            }
        }

    }

    public class BelriniaTxData {
        public double amount;
        public string category;
        public double date;
        public string email;
        public string id;
        public string item;
        public string note;
        public string type;
    }
}
