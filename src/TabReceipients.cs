/*
 * Runs the Clients admin tab: a textarea of pending addresses, add and remove buttons, a token
 * search box, and inner tabs for recipient groups. InitTab builds the form, wires the tabs and
 * event keys, and starts loading clients and transactions. When an inner tab activates, its panel
 * id becomes _tabName once both loads finish. ReContent then sorts the clients, rebuilds the list
 * view and search, and saves that tab's list blob. Adds and removes go through the shared
 * AllClients: on the All tab they change the clients themselves, while on other tabs they switch
 * the client's membership in that group.
 */
using jQueryApi;
using Nsb;
using Nsb.Classes;
using PnxDollops;
using WelteTix;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace TelteTix
{
    /// <summary>
    /// The inner panel ids in RecipFormHtml are used as group names and as blob row keys.
    /// LoadGroupsAw and CollectGroupsAw read the group set from those divs.
    /// </summary>
    public class TabReceipients : AdminTab
    {
        // ##########################################################################
        // statics:

        const string RecipFormHtml = @"
<div id='RecipForm'>
    <div id='RecipTop' class='ui-tabs ui-widget ui-corner-all'></div>
    <div><img id='CatAndYarn'></div>
    <div id='PnxRecipTabs'>
      <ul>
        <li><a href='#All'>All</a></li>
        <li><a href='#YesPlayLove'>YesPlayLove</a></li>
        <li><a href='#Test'>Test</a></li>
        <li><a href='#Spare'>Spare</a></li>
      </ul>
      <div id='All'>
      </div>
      <div id='YesPlayLove'>
      </div>
      <div id='Test'>
      </div>
      <div id='Spare'>
      </div>
    </div>
</div>
";
        public const string ReceipientsCss = @"
textarea.Receipients {
    display: block;
    width: 550px;
    height: 300px;
}
textarea.Receipients.New {
    height: 110px;
    margin-top: 30px;
}
#RecipForm input[type=text] {
    width: 500px;
}
#RecipForm button.AddBtn {
    display: inline-block;
    margin: 10px;
}
#RecipForm ul {
    display: inline-block;
}
#RecipForm label {
    display: block;
    font-weight: bold;
    margin: 5px 0 2px 10px;
}
#RecipForm #RecipTop, #RecipForm #PnxRecipTabs {
    display: inline-block;
}
#RecipForm #RecipTop {
    padding: 1em 1.4em;
}
#RecipForm div.ItemCount {
    position: absolute;
    top: 19px;
    right: 30px;
}
#RecipForm div.TrashCan {
    position: absolute;
    right: 160px;
    top: 6px;
    padding: 6px;
    background: #DDD;
}
#RecipForm .Dragover, #RecipForm div.TrashCan.Dragover {
    background-color: #CFC;
}
#RecipForm img#CatAndYarn {
    position: absolute;
    top: 178px;
    left: 568px;
    width: 200px;
    height: 166px;
    z-index: 1;
}
        ";

        /// <summary>
        /// These static jQuery handles point at the form built by the latest InitTab. The drop,
        /// search and button handlers all use them.
        /// </summary>
        public static jQueryObject EmailList;
        public static jQueryObject RecipForm;
        public static jQueryObject RecipTop;
        public static readonly BelriniaClients AllClients;
        readonly Dictionary<string, string> _files = new Dictionary<string, string>(
            "YesPlayLove", "YesPlayLove", 
            "All", "All", 
            "Test", "Test", 
            "Spare", "Spare");
        /// <summary>
        /// Maps a panel id to its group list. LoadGroupsAw and CollectGroupsAw refill it, putting a
        /// new GroupList in each entry every time they run.
        /// </summary>
        readonly Dictionary<string, GroupList> _groups =
            new Dictionary<string, GroupList>();
        readonly BelriniaTransact _transact = new BelriniaTransact();
        PnxClientList _clientList;                                   // list view
        Pop _showPop;
        jQueryObject _tab;
        string _tabName;                                            // name of tab current listview refers to

        /// <summary>
        /// AllClients is created once and shared by every instance. The token-input stylesheet is
        /// added 200 ms later.
        /// </summary>
        static TabReceipients()
        {
            AllClients = new BelriniaClients();
            DomElement.Defer(() =>
            {
                Css.AddStyleTag(Uri.Join(Dirt.NsbPluginUrl, "css/token-input-facebook.css"));
            }, 200);
        }

        // ##########################################################################
        // public:

        public bool IsAllTab { get{ return _tabName == GroupNames.All; }}
        /// <summary>
        /// Builds the form, wires the inner tabs and starts loading clients and transactions
        /// without waiting for them; list views wait in ActivateTab until both have loaded.
        /// </summary>
        public override AdminTab InitTab(jQueryObject frame)
        {
            NoSave = false;
            Css.AddStyleOnce(typeof(TabReceipients).FullName, ReceipientsCss);
            PageRowKey = "newsletter-tab";

            // The form is appended to the frame first, so the #RecipTop lookup scoped to it finds
            // the element.
            RecipForm = jQuery.FromHtml(RecipFormHtml).AppendTo(frame);
            RecipTop = jQuery.Select("#RecipTop", RecipForm);
            ReplaceSearch().After(@" <span style='position:relative;top:-11px;left:2px;'>Search</span><br>");
            var list = jQuery.FromHtml("<textarea class='Receipients New'/>").AppendTo(RecipTop).Attribute(
                "placeholder", "enter addresses here seperated by commas").Plugin<Jewl>();
            // The pending-address textarea accepts dropped list rows. Its hoverClass matches the
            // .Dragover rule in ReceipientsCss.
            EmailList = list.Droppable(new Dictionary("drop", new Action<jQueryEvent, jQueryUiObject>(OnDropNewers), 
                "hoverClass", "Dragover"));
            jQuery.FromHtml("<button class='AddBtn'>add addresses to list</button>").AppendTo(RecipTop).Click(AddAddressesEv);
            jQuery.FromHtml("<button class='AddBtn'>remove addresses from list</button>").AppendTo(RecipTop).Click(RemAddressesEv);

            var tabCb = new Dictionary("beforeActivate", new Action<jQueryEvent, TabUi>(BeforeActivateTab));
            jQuery.Select("#CatAndYarn").Attribute("src", Uri.Join(
                Dirt.PluginUrl, "images/CatAndYarn.png"));
            Script.Literal("jQuery('#PnxRecipTabs').tabs({0})", tabCb);

            // goto 'YesPlayLove' tab
            DomElement.Defer(() => { jQuery.Select("#PnxRecipTabs a[href=#YesPlayLove]").Focus().Trigger("click"); }, 50);

            AllClients.RetrieveDataAw(Awaiter.Await.AsyncAw);
            _transact.LoadAw(Awaiter.Await.AsyncAw);

            // These keys carry requests raised outside this class. The delete key's argument is
            // raw address text, which DeleteListItems parses.
            DomElement.Bind(Grass.SaveEmailListKey, SaveList);
            DomElement.Bind(Grass.DeleteItemKey, (e, arg) => { DeleteListItems((string)arg); });
            DomElement.Bind(Grass.OnAddTransactKey, OnAddTransact);
            DomElement.Bind(Grass.OnShowTransactKey, OnShowTransact);
            DomElement.Bind(Grass.OnHideTransactKey, OnHideTransact);

            return this;
        }
        public override AdminTab ShowTab()
        {
            MicroMinion.BackOfficeOn();
            return base.ShowTab();
        }

        // ##########################################################################
        // private:

        void BeforeActivateTab(jQueryEvent e, TabUi ui)
        {
            // The id of the panel about to open becomes the group name for the list view.
            ActivateTab(ui.newPanel.GetAttribute("id"));
        }
        public void ActivateTab(string tabName)
        {
            // Waits until both clients and transactions have loaded; either may be empty.
            DomElement.WaitOn(() => UpdateListView(tabName), () => AllClients.Loaded && _transact.Loaded );
        }
        void OnDropNewers(jQueryEvent e, jQueryUiObject ui)
        {
            // The client key is read from the dragged element's parent. A drop with no key is
            // ignored. Otherwise the client's email item is joined to the textarea text, which is
            // rewritten as a comma-separated column.
            string key = (string)ui.draggable.Parent().GetDataValue("key");
            if (key != null) EmailList.Value(ParseEmList.ToColumn(ParseEmList.Join(EmailList.GetValue(),
                BelriniaClientData.ToEmailItem(AllClients.Clients[key])), ","));
        }
        void OnAddTransact(jQueryEvent e, object email)
        {
            Inform.Event(Script.Literal("arguments"), string.Format("email={0}", email));
            new EnterTransact(_transact, AllClients.Clients[(string)email]);

        }
        void OnShowTransact(jQueryEvent e, object tuple )
        {
            // Any open popup is closed first, so at most one is tracked in _showPop.
            HideTransact();
            var srcEvent = ((List<jQueryEvent>)tuple)[0];
            var email = ((List<string>)tuple)[1];
            var cl = AllClients.Clients[email];
            var trans = _transact.ByEmail(email);
            // A popup opens only when the client has at least one transaction. Otherwise _showPop
            // stays null.
            if (trans.Count > 0) _showPop = new ShowTransact(srcEvent, trans, cl);
        }
        void OnHideTransact(jQueryEvent e, object tuple )
        {
            HideTransact();
        }
        void HideTransact()
        {
            // Calling this with no popup open does nothing. Clearing the field lets the next show
            // start fresh.
            if (_showPop != null)
            {
                _showPop.Close();
                _showPop = null;
            }
        }
        void UpdateListView(string tabName)
        {
            _tabName = tabName;
            UpdateThisListView();
        }
        void UpdateThisListView()
        {
            // The panel is looked up again by id each time, scoped to the current form.
            _tab = jQuery.Select("#" + _tabName, RecipForm);
            ReContent();
        }
        /// <summary>
        /// Swaps in a fresh, empty search input. The ul just before the old input is removed, so
        /// repeated refills don't pile up token lists. On the first call nothing exists yet, so the
        /// input is prepended to #RecipTop.
        /// </summary>
        jQueryObject ReplaceSearch()
        {
            var search = jQuery.FromHtml(@"<input id='RecipSearch' type='text'/>");
            var prev = jQuery.Select("#RecipSearch", RecipTop);
            if (prev.Length > 0)
            {
                prev.Prev("ul").Remove();
                prev.ReplaceWith(search);
            }
            else search.PrependTo(RecipTop);
            return search;
        }
        void UpdateListCount(jQueryObject tab, int cnt)
        {
            // The count div is created once per panel and then only its text changes. For example,
            // 12 entries show "12 items".
            if (jQuery.Select("div.ItemCount", tab).Length == 0)
                jQuery.FromHtml("<div class='ItemCount'/>").AppendTo(tab);
            jQuery.Select("div.ItemCount", tab).Html(string.Format("{0} items", cnt));
        }
        /// <summary>
        /// Declares a parameterless call form of the SaveList below. It has no body of its own.
        /// </summary>
        [AlternateSignature]
        extern void SaveList();
        void SaveList(jQueryEvent e)
        {
            SaveListAw(Awaiter.Await.AsyncAw);
        }
        void SaveListAw(Awaiter.Await awp)
        {
            // This reads the list view built by ShowListView, so a view must exist before saving.
            // The row key is the current tab name, so each inner tab writes its own blob.
            var list = ParseEmList.ToColumn(_clientList.RecipList);
            var sp = new StoreParams()
            {
                partitionKey = "db/newsletter",
                rowKey = _tabName,
                content = list.Trim()
            };
            // The list blob is written first, then AllClients saves its data if it has been
            // modified.
            new Awaiter.Await()
                .AddAw(FileBlobBase.StoreBlobStringAw, sp)                               // write file
                .AddAw(AllClients.SaveIfModAw)                                              // write persistents
                .Commit(awp);
        }
        /// <summary>
        /// Asks for confirmation, showing at most five addresses. With 8 cleaned entries, the first
        /// 5 are listed, ct becomes 3 and " ... and 3 more" is added. With 4 entries, all 4 show
        /// and ct is 0. An empty textarea returns without a prompt. The removal step needs a true
        /// result from the OK/Cancel step, and it acts on the full list, not only the entries
        /// shown.
        /// </summary>
        void RemAddressesEv(jQueryEvent e)
        {
            var em = ParseEmList.Clean(EmailList.GetValue());
            var ct = em.Count;
            if (ct == 0) return;
            var shown = em;
            if (ct > 5)
            {
                shown = em.Extract(0, 5);
                ct -= 5;
            }
            else ct = 0;
            var lst = Transform.Htmlize(ParseEmList.ToColumn(shown, ","));
            if (ct > 0) lst += string.Format("<br> ... and {0} more", ct);
            new Awaiter.Await()
                .AddAw(Pop.OkCancelAw, "Remove these people for sure?<br><br>" + lst)
                .AddAw(Awaiter.Await.RequireResultAw, true)
                .AddDx(a => RemAddresses(em))
                .Commit();
        }
        void RemAddresses(List<string> list)
        {
            // On the All tab the client record itself is removed. On a group tab the client is
            // updated with the name from the same line and only its membership flag is cleared, so
            // the client stays in All.
            foreach (var lnEm in list)
            {
                var email = ParseEmList.ExtractAddr(lnEm);
                if (IsAllTab) AllClients.RemoveItem(email);
                else {
                    AllClients.UpdateItem(email, ParseEmList.ExtractName(lnEm));
                    AllClients.Clients[email].groups.GroupOf(_tabName).member = false;
                }
            }
            EmailList.Value(""); 	                                  // clear the textbox
            ReContent();
            // Removing from All also removes the addresses from every group blob. The groups are
            // loaded, each address is stripped from each one, and they are saved back, in that
            // order, because the strip step reads the loaded lists.
            if (IsAllTab) {
                new Awaiter.Await()
                    .AddAw(LoadGroupsAw)
                    .AddDx(a => { foreach (var lnEm in list)
                    {
                        var email = ParseEmList.ExtractAddr(lnEm);
                        foreach (var gl in _groups)
                            gl.Value.Remove(email);
                    }
                })
                    .AddAw(SaveGroupsAw)
                    .Commit();
                }
        }

        /// <summary>
        /// Each cleaned line adds or updates a client. On a group tab the client is also marked as
        /// a member. After the textarea is cleared, ReContent redraws the view and saves the tab's
        /// list.
        /// </summary>
        void AddAddressesEv(jQueryEvent e)
        {
            var lst = ParseEmList.Clean(EmailList.GetValue());
            foreach (var lnEm in lst)
            {
                string email = ParseEmList.ExtractAddr(lnEm);
                AllClients.UpdateItem(email, ParseEmList.ExtractName(lnEm));
                if (!IsAllTab) AllClients.Clients[email].groups.GroupOf(_tabName).member = true;
            }
            EmailList.Value(""); 	                                  // clear the textbox
            ReContent();
        }
        void ShowListView()
        {
            // Group tabs use BelriniaGroupList, and both views are built from AllClients' list for the
            // tab.
            if (IsAllTab) _clientList = new PnxClientList(_tab).Init(AllClients, AllClients.GroupList(GroupNames.All)).RefreshList();
            else _clientList = new BelriniaGroupList(_tab).Init(AllClients, AllClients.GroupList(_tabName)).RefreshList();
            UpdateListCount(_tab, _clientList.Count);
        }
        /// <summary>
        /// The steps are queued in this order: sort, rebuild the view, rebuild the search, then
        /// save the tab's list. The save reads the _clientList that ShowListView has just built, so
        /// every add or remove is saved at once.
        /// </summary>
        void ReContent()
        {
            new Awaiter.Await()
                .AddFn(AllClients.Sort)
                .AddFn(ShowListView)
                .AddFn(RefillSearch)
                .AddAw(SaveListAw)
                .Commit();
        }
        /// <summary>
        /// Group names come from the inner panel ids, for example All, YesPlayLove, Test and Spare.
        /// Each gets a new GroupList, loaded from db/newsletter under that id, and the loads are
        /// committed to awp together.
        /// </summary>
        void LoadGroupsAw(Awaiter.Await awp)
        {
            var a = new Awaiter.Await();
            var tabs = new List<string>();
            jQuery.Select("#PnxRecipTabs").Children("div").Each(delegate (int i, Element domEl) { tabs.Add(domEl.ID); });
            foreach (var tab in tabs)
            {
                _groups[tab] = new GroupList();
                a.AddAw(_groups[tab].LoadAw, tab);
            }
            a.Commit(awp);
        }
        /// <summary>
        /// Rebuilds the group lists from the client records instead of the blobs. Each client's
        /// FullEmail is added to the list named by each key in its Groups. It finishes at once
        /// through awp.Done.
        /// </summary>
        void CollectGroupsAw(Awaiter.Await awp)
        {
            var tabs = new List<string>();
            jQuery.Select("#PnxRecipTabs").Children("div").Each(delegate (int i, Element domEl) { tabs.Add(domEl.ID); });
            foreach (var tab in tabs)
            {
                _groups[tab] = new GroupList();
            }
            foreach (KeyValuePair<string, BelriniaClientData> pair in AllClients.Clients)
            {
                foreach (KeyValuePair<string, BelriniaClientGroup> gr in pair.Value.groups.Groups)
                {
                    _groups[gr.Key].Em.Add(pair.Value.FullEmail);
                }
            }
            awp.Done();
        }
        /// <summary>
        /// Queues one SaveAw for each group in _groups, each writing back under the Key it was
        /// given.
        /// </summary>
        void SaveGroupsAw(Awaiter.Await awp)
        {
            var a = new Awaiter.Await();
            foreach (KeyValuePair<string, GroupList> pair in _groups)
            {
                a.AddAw(_groups[pair.Key].SaveAw);
            }
            a.Commit(awp);
        }
        /// <summary>
        /// Rebuilds every group from the client records, then saves all the groups.
        /// </summary>
        void WriteOutGroups()
        {
            new Awaiter.Await()
                .AddAw(CollectGroupsAw)
                .AddAw(SaveGroupsAw)
                .Commit();
        }

        void DeleteListItems(string toRemove)
        {
            // Raw text from the delete event is cleaned into lines. It then goes through
            // RemAddresses, so it follows the current tab's rules for All versus group tabs.
            Inform.Event(Script.Literal("arguments"), string.Format("toRemove={0}", toRemove));
            List<string> lst = ParseEmList.Clean(toRemove);
            RemAddresses(lst);
        }

        void RefillSearch()
        {
            try
            {
                // The token plugin is set up on a fresh input each time. Its data comes from
                // AllClients.EmailListString.
                jQueryObject jRecipSearch = ReplaceSearch();

                var vert = VertEmail(AllClients.EmailListString);
                jRecipSearch.Show();
                // Matches and token values use each record's email field, and result rows show its
                // name field. Adding a token adds that email to the textarea, and deleting a token
                // removes it from there. An exception here hits a debugger statement and is not
                // passed on.
                Script.Literal(@"{0}.tokenInput({1}, {{
                    theme: 'facebook',
	                hintText: 'type in name or email address',
                    propertyToSearch: 'email',
                    tokenValue: 'email',
                    resultsLimit: 13,
                    resultsFormatter: {2},
                    onAdd: {3},
                    onDelete: {4}
                }})", jRecipSearch, vert,
                    new Func<BelriniaClientData, string>(item => string.Format("<li>{0}</li>", item.name)),
                    new Action <BelriniaClientData>(item => EmailList.Value(ParseEmList.ToColumn(ParseEmList.Join(EmailList.GetValue(),item.email),","))),
                    new Action <BelriniaClientData>(item => EmailList.Value(ParseEmList.RemoveFromList(item.email, EmailList.GetValue())))
                );
            }
            catch { Script.Literal("debugger"); }
        }

        /// <summary>
        /// Turns each cleaned entry into a search record. The email field keeps the entry as it is.
        /// The name field escapes angle brackets for HTML display, so "x &lt;y&gt;" shows as "x
        /// &amp;lt;y&amp;gt;".
        /// </summary>
        List<BelriniaClientData> VertEmail(string text)
        {
            List<BelriniaClientData> res = new List<BelriniaClientData>();
            List<string> lst = ParseEmList.Clean(text);
            foreach (var al in lst)
            {
                BelriniaClientData pcd = new BelriniaClientData();
                pcd.name = al.Replace("<","&lt;").Replace(">","&gt;");
                pcd.email = al;
                res.Add(pcd);
            }
            return res;
        }
    }
}
