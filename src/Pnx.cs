/*
 * Maps short category codes to display names; EnterTransact lists each pair as a select option,
 * with the code as its value.
 */
using System.Collections.Generic;
using Nsb;
using PnxDollops;

namespace TelteTix
{
	public static class Pnx
	{
		public static Dictionary<string, string> Categories = (Dictionary<string, string>)new Dictionary(
			"ypl", "Yes Play Love",
			"kpl", "Kid Play Love",
			"pnx", "MelneBex Sale",
			"pnb", "Book Sale",
			"ntc", "Robin Counceling",
			"ntu", "Robin Consulting",
			"nac", "Jordan Counceling",
			"nau", "Jordan Consulting",
			"nap", "Jordan Programming"
		);

	}
}
