/*
 * Holds one client's contact record with address fields and per-group membership flags, plus a
 * holder that points at a named field on some object. SetName splits a display name into first and
 * last names. FullEmail and ToEmailItem build the same quoted-name address text. Group flags can
 * be reached either as typed fields or by name string through a dictionary view of the same
 * object.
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
using System.Serialization;
using Awaiter;

namespace TelteTix
{
	public abstract class BelriniaFieldPair { public object field; public String name; public object value; }

	public class BelriniaClientData : FbDataResult
	{
		public readonly BelriniaClientGroups groups = new BelriniaClientGroups();
		public String address, city, state, zip;

		public string FullEmail
		{
			get
			{
				return string.Format("\"{0}\" <{1}>", name, email);
			}
		}
		public static string ToEmailItem(BelriniaClientData dta)
		{
			return string.Format("\"{0}\" <{1}>", dta.name, dta.email);
		}

		public BelriniaClientData Fill(String email, String name)
		{
			this.email = email;
			return SetName(this, name);
		}
		public static BelriniaClientData SetName(BelriniaClientData dta,String name)
		{
			dta.name = name;
			if (!string.IsNullOrEmpty(name))
			{
				// "Mary Ann Lee" gives first "Mary" and last "Lee", and the middle words are
				// dropped.
				var parts = name.Split(" ");
				if (parts.Length > 1)
				{
					dta.first_name = parts[0];
					dta.last_name = parts[parts.Length - 1];
				}
				else
				{
					// A single word such as "Cher" becomes the last name and clears the first
					// name, while a null or empty name leaves both unchanged.
					dta.last_name = name;
					dta.first_name = null;
				}
			}
			return dta;
		}
	}

	public class BelriniaClientGroups
	{
		/// <summary>
		/// Names are kept exactly as written, so string lookups such as GroupOf("Test") match these
		/// fields.
		/// </summary>
		[PreserveCase][PreserveName]
		public readonly BelriniaClientGroup YesPlayLove = new BelriniaClientGroup(), 
			KidPlayLove = new BelriniaClientGroup(), Spare = new BelriniaClientGroup(), Test = new BelriniaClientGroup(),
			ArtPlayLove = new BelriniaClientGroup();

		// Expose the sub-objects as Dictionary items.
		public Dictionary<String, BelriniaClientGroup> Groups
		{
			get
			{
				return (Dictionary<String, BelriniaClientGroup>)(object)this;
			}
		}
		public BelriniaClientGroup GroupOf(String name) { return (BelriniaClientGroup)((System.Collections.Dictionary)(object)this)[name]; }
	}


	public class BelriniaClientGroup
	{
		[PreserveCase][PreserveName]
		public bool member;
	}
}
