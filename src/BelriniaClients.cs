/*
 * Keeps client records keyed by email, loads them from and saves them to a blob store, and
 * supports edits, group filtering and sorting by name. A filtered copy made by GuestFilteredTo has
 * Host set to the full collection. Name and field edits on the copy are passed on to the host, and
 * its saves run through the host, so only the root instance reaches storage. LoadAw fills and
 * sorts Clients and takes a JSON snapshot, and SaveIfModAw compares against that snapshot to skip
 * unchanged saves.
 */
using jQueryApi;
using Nsb;
using Nsb.Classes;
using PnxDollops;
using WelteTix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Html;
using System.Runtime.CompilerServices;
using System.Serialization;
using Awaiter;

namespace TelteTix
{
	public class BelriniaClients : FileBlobBase
	{
		public Dictionary<String,BelriniaClientData> Clients
		{
			get
			{
				return _clients;
			}
			set
			{
				_clients = value;
			}
		}
		public List<String> EmailList
		{
			get
			{
				List<String> items = new List<string>();
				foreach (var it in Clients)
				{
					items.Add(string.Format("\"{0}\" <{1}>",it.Value.name,it.Value.email));
				}
				return items;
			}
			set
			{
				foreach (var pr in value)
				{
					// Each entry is split into an address and a name, and SetClientName re-sorts
					// the collection after every entry.
					var email = ParseEmList.ExtractAddr(pr);
					SetClientName(email,ParseEmList.ExtractName(pr));
				}
			}
		}
		public String EmailListString
		{
			get
			{
				return ParseEmList.ToColumn(EmailList);
			}
		}

		public void RemoveItem(string key)
		{
			// Only a key that holds a record is removed.
			if (Clients[key] != null)
				Clients.Remove(key);
		}
		public void UpdateItem(string key, string name)
		{
			key = key.ToLowerCase();
			if (Clients[key] == null)
				Clients[key] = new BelriniaClientData();
			Clients[key].email = key;
			if (!string.IsNullOrEmpty(name))
				Clients[key].name = name;
		}

		public void SetClientField(String email, String field, String txt)
		{
			// Null text becomes an empty string, and all text is trimmed before it is stored.
			txt = (txt ?? "").Trim();
			if (field == "name")
				SetClientName(email,txt);
			else
			{
				var v = Clients[email] ?? new BelriniaClientData();
				v.email = email;
				((System.Collections.Dictionary)(object)v)[field] = txt;
				Clients[email] = v;
			}
			if (Host != null)
				Host.SetClientField(email, field, txt);
		}
		public bool ToggleClientBool(String email, String field)
		{
			// The new value is computed from the value read before the flip, and a save is
			// requested after the change.
			var df = GetClientBool(email, field);
			Type.SetField(df.field, df.name, !(bool)df.value);
			SaveIfModAw(Await.AsyncAw);
			return !(bool)df.value;
		}
		public BelriniaFieldPair GetClientBool(String email, String field)
		{
			var pair = GetClientField(email, field);
			pair.value = Type.GetField(pair.field, pair.name);
			return pair;
		}
		public BelriniaFieldPair GetClientField(String email, String field)
		{
			var dta = Clients[email];
			Debug.Assert(dta != null, "client missing");

			object subdta = dta;
			// For "groups.Test.member" the loop steps into groups and then Test, and returns that
			// group object with the name "member". A path with no dots, such as "email", returns
			// the record itself.
			var ps = (List<string>)(object)field.Split(".");
			var leaf = ps[ps.Count - 1];
			ps = ps.Extract(0, ps.Count - 1);
			foreach (var pn in ps)
			{
				subdta = Type.GetField(subdta, pn);
			}
			// BelriniaFieldPair is abstract, so the pair is made as a plain object literal.
			BelriniaFieldPair ret = (BelriniaFieldPair)Script.Literal("{}");
			ret.field = subdta;
			ret.name = leaf;
			return ret;
		}
		public void SetClientName(String email, String name)
		{
			var v = Clients[email] ?? new BelriniaClientData();
			v.email = email;
			BelriniaClientData.SetName(v, name);
			Clients[email] = v;
			if (Host != null)
				Host.SetClientName(email, name);
			// Sorting after each name change keeps Clients in name order.
			Sort();
		}
		/// <summary>
		/// The keys map email to name. Unknown emails get new records that are also added to this
		/// collection, and the copy holds the same record objects, so an edit made through either
		/// one shows in both.
		/// </summary>
		public BelriniaClients GuestFilteredTo(Dictionary<String,String> keys)
		{
			Debug.Assert(Clients != null, "empty BelriniaClients");
			BelriniaClients pc = new BelriniaClients();
			pc.Host = this;
			foreach (var pr in keys)
			{
				if (!Clients.ContainsKey(pr.Key))
					Clients[pr.Key] = new BelriniaClientData().Fill(pr.Key,pr.Value);
				
				pc.Clients[pr.Key] = Clients[pr.Key];
			}
			return pc;
		}
		public BelriniaClients FromEmList(String list)
		{
			EmailList = ParseEmList.Clean(list);
			return this;
		}

		public void Remove(String key)
		{
			Clients.Remove(key);
			SaveIfModAw(Await.AsyncAw);
		}
		public List<BelriniaClientData> GroupList(String listName)
		{
			var L = new List<BelriniaClientData>();
			// An unknown list name returns an empty list, and GroupNames.All returns every record.
			switch(listName)
			{
				case GroupNames.YesPlayLove:
					foreach (var it in Clients)
						if (it.Value.groups.YesPlayLove.member)
							L.Add(it.Value);
					break;
				case GroupNames.KidPlayLove:
					foreach (var it in Clients)
						if (it.Value.groups.KidPlayLove.member)
							L.Add(it.Value);
					break;
				case GroupNames.Test:
					foreach (var it in Clients)
						if (it.Value.groups.Test.member)
							L.Add(it.Value);
					break;
				case GroupNames.Spare:
					foreach (var it in Clients)
						if (it.Value.groups.Spare.member)
							L.Add(it.Value);
					break;
				case GroupNames.ArtPlayLove:
					foreach (var it in Clients)
						if (it.Value.groups.ArtPlayLove.member)
							L.Add(it.Value);
					break;
				case GroupNames.All:
					foreach (var it in Clients)
						L.Add(it.Value);
					break;
			}
			return L;
		}
		static CompareCallback<BelriniaClientData> compareByName = delegate(BelriniaClientData a, BelriniaClientData b)
		{
			return string.Compare(a.name, b.name);
		};

		public void Sort()
		{
			// Records are gathered, sorted by name and put into a new dictionary in that order, so
			// that later iteration follows the names.
			var L = new List<BelriniaClientData>();
			foreach (var p in Clients)
				L.Add(p.Value);
			L.Sort(compareByName);
			var D = new Dictionary<String, BelriniaClientData>();
			foreach (var p in L)
			{
				D[p.email] = _clients[p.email];
			}
			Clients = D;
		}

		public void RetrieveDataAw(Await awp)
		{
			// A non-empty Clients counts as already loaded, and only an empty one triggers LoadAw.
			if (Clients.Count > 0)
				awp.Done();
			else
				LoadAw(awp);
		}
		public void SaveIfModAw(Await awp)
		{
			if (Host != null)
			{
				Host.SaveIfModAw(awp);
			}
			else if (Json.Stringify(Clients)!=_lastSaved)
				SaveAw(awp);
			else
				awp.Done();
		}
		String _lastSaved;
		bool _loading;
		public void LoadAw(Await awp)
		{
			Debug.Assert(Host == null, "attempting to load a clone");
			// While a load is running, this waits up to 45000 ms for it to finish and then
			// completes without starting a second load.
			if (_loading)
				DomElement.WaitOn(() => awp.Done(), () => !_loading, 45000);
			else
				new Await().HandleDl("Ajax Load Error", Await.RethrowAw).AddAw(GetBlobAw, delegate(BlobTransfer bt)
				{
					bt.partitionKey = PartitionKey;
					bt.rowKey = RowKey;
					// The flag is set when the transfer is set up, and Always clears it whether
					// the load succeeds or fails.
					_loading = true;
				}).AddDx(delegate(Await aw)
				{
					Clients = (Dictionary<String, BelriniaClientData>)aw.Result;
					Loaded = true;
					foreach (var P in Clients)
					{
						// Loaded JSON objects are plain data, so each is copied onto a new
						// BelriniaClientData to regain its members and default groups.
						Clients[P.Key] = (BelriniaClientData)Helpers.ClassExtend(new BelriniaClientData(), Clients[P.Key]);
					}
					Sort();
					// The snapshot is taken after sorting, so an unchanged collection compares
					// equal on the next SaveIfModAw.
					_lastSaved = Json.Stringify(Clients);
				}).Always(delegate(Await a)
				{
					_loading = false;
				}).Commit(awp);
		}
		public void SaveAw(Await awp)
		{
			if (Host != null)
			{
				Host.SaveAw(awp);
			}
			else
				new Await().HandleDl("Ajax Load Error", Await.RethrowAw).AddAw(PutBlobAw, Clients, delegate(BlobTransfer bt)
				{
					bt.partitionKey = PartitionKey;
					bt.rowKey = RowKey;
				}).AddDx(delegate(Await a)
				{
					// The snapshot is refreshed after the put step, so a later SaveIfModAw with no
					// edits skips the save.
					_lastSaved = Json.Stringify(Clients);
				}).Commit(awp);
		}
		/// <summary>
		/// Together the partition key and row key select the stored blob.
		/// </summary>
		public String PartitionKey = "db/clients";
		public String RowKey = "@ByEmail";
		private Dictionary<String, BelriniaClientData> _clients = new Dictionary<String, BelriniaClientData>();
		public BelriniaClients Host;
		public bool Loaded;
	}
}
