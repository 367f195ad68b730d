/*
 * Renders client records as a table and turns drags and double-clicks into field edits or into
 * events triggered on DomElement for other code to handle. Init stores the client store and list
 * and must run before RefreshList, which rebuilds the whole table from List. Group cells toggle
 * stored flags, the money cell raises show and add-transaction events, and names dragged onto the
 * trash cell raise a delete event keyed by email. Subclasses change the header and group columns
 * through Labels and AddExtraColumns.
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
using PnxDollops;

namespace TelteTix
{
	public class PnxClientList : Nsb.Classes.Actor
    {
        public const string ClassCss = @"
table.PnxClientList {
    border-collapse: collapse;
    border: 1px solid rgba(0,0,0,.25);
    min-width: 800px;
}
table.PnxClientList td {
    border-top: 1px dotted rgba(0,0,0,.1);
    border-right: 1px dotted rgba(0,0,0,.1);
    padding: 1px 5px;
    cursor: default;
}
table.PnxClientList td.Group {
    text-align: center;
}
table.PnxClientList td.Trash {
    vertical-align: top;
    text-align: center;
    width: 22px;
    padding: 10px 1px;
}
table.PnxClientList td.Money {
    text-align: center;
    vertical-align: middle;
    padding: 0 1px;
}
table.PnxClientList td.Dim {
    opacity: .45;
}
";
        protected BelriniaClients  Clients;
        protected List<BelriniaClientData> List;
        jQueryObject _body;
        protected jQueryObject Table;
        
        public PnxClientList(jQueryObject el)
        {
            Element = el;
            // prevent group checkbox dragging
            jQuery.Select(@"td.Group").Die("mousedown.tdGroup").Live("mousedown.tdGroup", DomElement.CancelEvent);
        }

		protected virtual List<string> Labels
		{
			// One label per column after the unnamed trash header: name, email, phone, four group
			// columns, and a blank header over the money column.
			get { return new List<string>("name", "email", "phone", "Yes", "Kid", "Tst", "Spr", ""); }
		}
        protected virtual bool IsGroup { get { return false; } }
        public virtual int Count { get { return List.Count;} }
        public virtual string RecipList
        {
            // Each client adds an entry ending in a semicolon: two clients give "N1" <E1>;"N2"
            // <E2>; and an empty list gives an empty string.
            get {
                string r = "";
                foreach (var cd in List) {
                    r += string.Format("\"{0}\" <{1}>;", cd.name, cd.email);
                }
                return r;
            }
        }

		public PnxClientList Init(BelriniaClients clients, List<BelriniaClientData> list)
        {
            Clients = clients;
            List = list;
            Css.AddStyleOnce(typeof(PnxClientList).FullName, ClassCss);
            return this;
        }

        public PnxClientList RefreshList()
        {
            Debug.Assert(Element != null, "PnxClientList not attached");
            // Binding on each refresh lets a RefreshClientList event redraw the table again; the
            // earlier binding is dropped first, so one event redraws the current list once.
            jQuery.Document.Unbind(Grass.RefreshClientListKey);
            DomElement.Bind(Grass.RefreshClientListKey, a => {
                RefreshList();
            });
            // The table is rebuilt from List on every call, so changes to List show only after
            // RefreshList runs.
            Element.Empty();
            Table = jQuery.FromHtml(@"<table class='PnxClientList'/>")
                .AppendTo(Element);
            var head = jQuery.FromHtml(@"<thead/>").AppendTo(Table);
            _body = jQuery.FromHtml(@"<tbody/>").AppendTo(Table)
                .MouseLeave(CloseTranPop);
            var htr = jQuery.FromHtml(@"<tr/>").AppendTo(head);
            // The blank first header sits over the trash column, giving 1 + 8 labels = 9 header
            // cells to match the 9 cells of a row built by the default AddExtraColumns.
            jQuery.FromHtml(@"<th/>").AppendTo(htr).Html("");
            foreach (string lab in Labels) {
                jQuery.FromHtml(@"<th/>").AppendTo(htr).Html(lab);
            }
            int first = 0;
			foreach (var cd in List) {
                var tr = jQuery.FromHtml(@"<tr/>").AppendTo(_body)
                    .Data("key", cd.email);
                // Only the first row gets the trash cell, spanning every row through rowspan =
                // List.Count; an empty list has no rows and no trash cell.
                if (first++ == 0) {
                    jQuery.FromHtml(string.Format(@"<td class='Trash' rowspan='{0}'/>", List.Count))
                        .AppendTo(tr).Attribute("title", "drag items here to remove them from this list")
                        .Html(string.Format(@"<img src='{0}' width='20' height='20'/>", Uri.Join(Dirt.PluginUrl, "images/trashcan.png")))
                        .Plugin<Jewl>()
                        .Droppable(new Dictionary( 
                            "drop" , (Action<jQueryEvent, jQueryUiObject>)OnDropTrash,
                            "hoverClass" , "Dragover",
                            "tolerance" , "pointer"
                        ));
                }
                // Reverting with zero duration and dragging a clone leaves the name cell in place
                // while its copy is dragged to the trash.
                jQuery.FromHtml(@"<td/>").AppendTo(tr).Text(cd.name??"")
                    .DoubleClick(UpdateFld(cd.email, Fld((string)Script.Literal(@"'{0}'", cd.name))))
                    .Plugin<Jewl>()
                    .Draggable(new Dictionary(
                        "revert" , true,
                        "revertDuration" , 0,
                        "helper" , "clone",
                        "zIndex" , 500
                    ));
                jQuery.FromHtml(@"<td/>").AppendTo(tr).Text(cd.email);
				// Shows the mobile phone when present, else the home phone, else blank.
				jQuery.FromHtml(@"<td/>").AppendTo(tr).Text(cd.mobile_phone??cd.home_phone??"")
					.DoubleClick(UpdateFld(cd.email, Fld((string)Script.Literal(@"'{0}'", cd.mobile_phone))));
                
                AddExtraColumns(tr, cd);

                jQuery.FromHtml(@"<td class='Money'/>").AppendTo(tr)
                    .AddClass(BelriniaTransact.EmailIndex[cd.email]==null ? "Dim" : "Bright")
                    .Html(string.Format(@"<img src='{0}' height='13'>", Uri.Join(Dirt.PluginUrl, "images/money.png")))
                    .Attribute("title", "double-click to add transaction")
                    .MouseEnter(AddShowFn(cd.email))
					.MouseDown(DomElement.CancelEvent)
                    .DoubleClick(AddTransFn(cd.email));
			}
			return this;
		}

        protected virtual void AddExtraColumns(jQueryObject tr, BelriniaClientData cd)
        {
            AddCheckMark(tr, cd, "groups.YesPlayLove.member");
            AddCheckMark(tr, cd, "groups.KidPlayLove.member");
            AddCheckMark(tr, cd, "groups.Test.member");
            AddCheckMark(tr, cd, "groups.Spare.member");
        }
        protected void AddCheckMark(jQueryObject tr, BelriniaClientData cd, string field)
        {
            // The stored flag comes back as an object whose value is cast to bool, then drawn as X
            // or blank.
            var ocm = Clients.GetClientBool(cd.email, field);
            var ic = (bool)ocm.value;
            CheckMark(jQuery.FromHtml(@"<td class='Group'/>").AppendTo(tr)
                .DoubleClick(ToggleFld(cd.email, field)), 
                ic);
        }

		jQueryEventHandler AddTransFn(string email)
		{
			return e => {
				DomElement.CancelEvent(e);
				DomElement.Trigger(Grass.OnAddTransactKey, email);
			};
		}

		/// <summary>
		/// The show and hide events pass the mouse event and the email together as one list, while
		/// the add event passes only the email.
		/// </summary>
		jQueryEventHandler AddShowFn(string email)
        {
			return e => {
              DomElement.Trigger(Grass.OnShowTransactKey, new List<object>(e, email));
			};
        }

        jQueryEventHandler RemShowFn(string email) 
        {
			return e => {
              DomElement.Trigger(Grass.OnHideTransactKey, new List<object>(e, email));
			};
		}
      
        void OnDropTrash( jQueryEvent e, jQueryUiObject ui)
        {
            // The dragged name cell's parent row holds the email under key; a null key raises no
            // delete event.
            var key = (string)ui.draggable.Parent().GetDataValue("key");
            Inform.Event(Script.Literal("arguments"), string.Format("key = {0}", key));
            if (key!=null)
                	DomElement.Trigger(Grass.DeleteItemKey, key);
        }

        void CloseTranPop(jQueryEvent e)
        {
            // Popups close only when the pointer leaves through the right, top or bottom edge;
            // leaving to the left keeps them. With the body at left 100 and width 800, PageX 900
            // or more closes them.
            var bodyOff = _body.GetOffset();
            if (e.PageX >= bodyOff.Left+_body.GetWidth() || e.PageY <= bodyOff.Top || e.PageY >=bodyOff.Top+_body.GetHeight())
            {
                Pop.CloseAll(); 
            }
        }

        jQueryEventHandler UpdateFld(string key, string field)
        {
            // The editor calls OnChange with the new text; the field is written, and when the
            // field is "name" List is also re-sorted, the table redrawn and SaveEmailListKey
            // triggered before the store is saved if modified.
            return EditHtmlExAw.EditTextEv(ed => {
                ed.UseGlass = true;
                ed.OnChange = (txt, ed2) => {
                    
                    Inform.Debug("ModifyRecord({0}, {1}) = {2}", key, field, txt);
                    Clients.SetClientField(key, field, txt);
                    if (field=="name")
                    {
                        List.Sort();
                        RefreshList();
						DomElement.Trigger(Grass.SaveEmailListKey);
					}
                    Clients.SaveIfModAw(Await.AsyncAw);
                };
            });
        }

        jQueryEventHandler ToggleFld(string key, string field)
        {
            return e => {
                 // Toggles the stored flag and redraws the clicked cell from the returned value.
                 CheckMark(jQuery.FromElement(e.Target), Clients.ToggleClientBool(key, field));
            };
        }

		void CheckMark(jQueryObject el, bool ic)
        {
            el.Html(ic?"X":"");
        }
		string Fld(string path)
		{
			// Keeps the text after the last dot: "groups.Test.member" gives "member", and text
			// without a dot is returned whole.
			var arr = path.Split(".");
			return arr[arr.Length - 1];
		}

	}
}
