/*
 * Loads a colon-separated country file into static lookup tables. Each line not starting with a
 * space creates a Prefix stored under its primary prefix. Each line that starts with a space holds
 * aliases for the most recent Prefix, with optional zone overrides. Latitude and Longitude give a
 * rough ITU-zone center instead of the parsed position for short prefixes whose zone has a center
 * in the static table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ViewProp
{
	public class Prefix
	{
		/// <summary>
		/// Keyed by the upper-cased primary prefix with '*' removed. It is static and never
		/// cleared, so a later entry with the same key replaces an earlier one, even across loads.
		/// </summary>
		public static Dictionary<string, Prefix> PrefixIndex = new Dictionary<string, Prefix>();

		private ZoneLoc Loc = new ZoneLoc(0, 0);

		public string Location
		{
			get { return _location; }
			set
			{
				// Any name containing this fragment is shortened to "Germany".
				if (value.Contains("Republic of Germ"))
				{
					_location = "Germany";
				}
				else
				{
					_location = value;
				}
			}
		}

		public short CqZone { get; set; }
		public short ItuZone { get; set; }
		public string Continent { get; set; }
		public float Latitude
		{
			get
			{
				// For example, ITU zone 8 with prefix "K" returns 36, not the parsed value. IZ has
				// 100 slots, so an ItuZone outside 0–99 throws here.
				if ((IZ[ItuZone] != null) && (PrimaryPrefix.Length <= 3))
					return IZ[ItuZone].Latitude;
				else
					return Loc.Latitude;
			}
			set { Loc.Latitude = value; }
		}
		public float Longitude
		{
			get
			{
				if ((IZ[ItuZone] != null) && (PrimaryPrefix.Length <= 3))
					return IZ[ItuZone].Longitude;
				else
					return Loc.Longitude;
			}
			set { Loc.Longitude = value; }
		}
		public float TimeZone { get; set; }
		public string PrimaryPrefix { get; set; }


		/// <summary>
		/// Indexed by ITU zone number; only the slots set in the static constructor are non-null.
		/// </summary>
		private static ZoneLoc[] IZ = new ZoneLoc[100];
		private static char[] ctyFields = new char[] { ':' };
		private static char[] aliasFields = new char[] { ',', ' ', ';' };
		private static string USZoneAdds = "#";
		private static string USZone = "K";
		/// <summary>
		/// Static, so the extra line is processed at most once per process, even if the file is
		/// loaded again.
		/// </summary>
		private static Boolean USZonesAdded = false;
		private string _location;

		static Prefix()
		{
			//Create rough centers of ITUZones for "fake" callsigns such as "/7"
			IZ[2] = new ZoneLoc(50, -123);
			IZ[3] = new ZoneLoc(50, -100);
			IZ[6] = new ZoneLoc(37, -121);
			IZ[7] = new ZoneLoc(36, -99);
			IZ[8] = new ZoneLoc(36, -78);
			IZ[55] = new ZoneLoc(-23, 150);
		}

		public static void LoadCtyDat(string fileName)
		{
			try
			{
				using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				using (StreamReader streamReader = new StreamReader(fileStream))
				{
					string line = null;
					Prefix prefix = null;

					// When the last prefix built was "K" and the extra line has not been used yet,
					// the || short-circuits and no line is read. That pass handles USZoneAdds,
					// which starts with '#' and so is skipped as a comment.
					while (!USZonesAdded && prefix != null && prefix.PrimaryPrefix == USZone || (line = streamReader.ReadLine()) != null)
					{
						// *******  Add USZones after the line of USZone is read  *************
						if (!USZonesAdded && prefix != null && prefix.PrimaryPrefix == USZone)
						{
							USZonesAdded = true;
							line = USZoneAdds;
						}

						if (line[0] == '#')
						{
							// comment line
						}
						else if (line[0] != ' ')
						{
							// prefix line
							string[] zone = line.Split(ctyFields, StringSplitOptions.RemoveEmptyEntries);

							// Fields 0–7 are name, CQ zone, ITU zone, continent, latitude,
							// longitude, time zone and primary prefix. The longitude sign is
							// flipped from the file's value.
							prefix = new Prefix
							{
								Location = zone[0].Trim(),
								PrimaryPrefix = zone[7].Trim().ToUpper().Replace("*", ""),
								CqZone = Convert.ToInt16((zone[1].Trim())),
								ItuZone = Convert.ToInt16(zone[2].Trim()),
								Continent = zone[3].Trim(),
								Latitude = (float)Convert.ToDouble(zone[4].Trim(), CultureInfo.InvariantCulture),
								Longitude = -(float)Convert.ToDouble(zone[5].Trim(), CultureInfo.InvariantCulture),
								TimeZone = (float)Convert.ToDouble(zone[6].Trim(), CultureInfo.InvariantCulture)
							};

							PrefixIndex[prefix.PrimaryPrefix] = prefix;
						}
						else
						{
							// alias prefix
							string[] atemp = line.Split(aliasFields, StringSplitOptions.RemoveEmptyEntries);

							for (int i = 0; i < atemp.Length; i++)
							{
								string atom = atemp[i].ToUpper();
								short? cqZone = null;
								short? ituZone = null;
								Int32 lastIndex = 0;

								// For "AA1(4)[7]", the CQ zone is 4, the ITU zone is 7 and the key
								// is cut to "AA1" at the earlier bracket.
								int len = atom.IndexOf('(');

								if (len > -1)
								{
									int y = atom.IndexOf(')');
									string tm = atom.Substring(len + 1, y - len - 1);
									cqZone = Convert.ToInt16(tm);
									lastIndex = len;
								}

								len = atom.IndexOf('[');

								if (len > -1)
								{
									int y = atom.IndexOf(']');
									string tm = atom.Substring(len + 1, y - len - 1);
									ituZone = Convert.ToInt16(tm);
									if (lastIndex == 0 || len < lastIndex) lastIndex = len;
								}

								// lastIndex stays 0 when no zone marks were found, so the key is
								// left whole.
								if (lastIndex != 0)
									atom = atom.Substring(0, lastIndex);

								// A plain alias is added only if no primary prefix already uses
								// that key. Both kinds of alias point to the Prefix from the
								// latest prefix line.
								if (atom[0] != '=')
								{
									Prefix p = null;
									PrefixIndex.TryGetValue(atom, out p);
									if (p == null)
									{
										var a = new Alias
										{
											CqZone = cqZone,
											ItuZone = ituZone,
											AliasPrefix = atom,
											Prefix = prefix
										};
										Alias.AliasIndex[atom] = a;
									}
								}
								else
								{
									string key = atom.Replace("=", "");
									var a = new Alias
									{
										CqZone = cqZone,
										ItuZone = ituZone,
										AliasPrefix = key,
										Prefix = prefix
									};
									Alias.ExactIndex[key] = a;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a parse or format error, is rethrown as a plain Exception
				// carrying only the original message.
				string error = string.Format("Error opening CTY file.\n{0}\n", ex.Message);
				throw new Exception(error);
			}
		}
	}
}
