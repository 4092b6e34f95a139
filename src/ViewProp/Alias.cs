using System.Collections.Generic;

namespace ViewProp
{
	/// <summary>
	/// An alias prefix or exact call from cty.dat. Zones given in brackets override the entity's;
	/// the position is always the entity's, as aliases carry none.
	/// </summary>
	public class Alias
	{
		public static Dictionary<string, Alias> ExactIndex = new Dictionary<string, Alias>();
		public static Dictionary<string, Alias> AliasIndex = new Dictionary<string, Alias>();

		public string AliasPrefix { get; set; }
		public Prefix Prefix { get; set; }
		public short? CqZone { get; set; }
		public short? ItuZone { get; set; }

		public float Latitude
		{
			get { return Prefix.Latitude; }
		}

		public float Longitude
		{
			get { return Prefix.Longitude; }
		}
	}
}
