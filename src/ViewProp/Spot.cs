using Telerik.Windows.Controls.Map;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

// If this is true, consideration for SNR and WPM are not relevant to the
// type of thing we are talking about.  For example we are examining a CQMAG or REMSKED
// spot that isn't a CW type.  SNR and WPM are not detected for these, so consideration
// of that data does not make sense in that context.
namespace ViewProp
{
	public class Spot
	{
		public static long Millisecond;
		static public char[] CharSeps = new char[] { ' ', '\t', ':' };

		private string _Type = "";
		public string Time;
		public bool IgnoreSnrWpm { get; set; }

		// For combining aspects of spots and other things
		public Spot(string DE, string freqStr, string DX)
		{
			DE = DE.ToUpper(CultureInfo.InvariantCulture);
			DX = DX.ToUpper(CultureInfo.InvariantCulture);

			this.DE = Call.Lookup(DE);

			Freq = (float)Convert.ToDouble(freqStr, CultureInfo.InvariantCulture);
			BandDetails = ViewProp.Band.Lookup(Freq);

			if (DE == DX)
			{
				this.DX = this.DE;
			}
			else
			{
				this.DX = Call.Lookup(DX);
			}
			Plot = this.DX; // Which call to map?

			Type = "";
			Time = "";
			UTC = DateTime.UtcNow;
		}

		// Worked Spot
		public Spot(string line)
		{
			// Tokens are split on space, tab and colon, so "DX de K1ABC:" gives sa[2] as the
			// spotter; sa[3] frequency and sa[4] spotted call are assumed present.
			string[] sa = line.Split(CharSeps, StringSplitOptions.RemoveEmptyEntries);
			string de = sa[2].ToUpper();
			// A "-#" suffix marks a machine (skimmer) spotter; it is stripped before lookup so the
			// call resolves normally.
			if (de.Contains("-#"))
			{
				IsMachine = true;
				de = de.Replace("-#", "");
			}
			this.DE = Call.Lookup(de);

			string Frq = sa[3];
			Freq = (float)Convert.ToDouble(Frq, CultureInfo.InvariantCulture);
			BandDetails = ViewProp.Band.Lookup(Freq);

			string dx = sa[4].ToUpper();
			this.DX = Call.Lookup(dx);
			Plot = this.DX; // Which call to map?

			int i = 5;

			// Get dB and WPM - this is a wild goose chase
			for (int n = i; n < sa.Length; n++)
			{
				// The first "dB" token takes its value from the token before it, e.g. "12 dB"
				// gives 12; an unparseable value leaves dB at 0.
				if (sa[n] == "dB")
				{
					string db = sa[n - 1];
					if (short.TryParse(db, out Int16 dec))
					{
						dB = dec;
					}
					break;
				}
			}

			Type = "";
			for (int n = i + 1; n < sa.Length; n++)
			{
				string txt = sa[n];
				// The speed or mode unit follows its number, e.g. "22 WPM" gives 22; only the
				// first such unit is used.
				if (txt == "WPM"
					|| txt == "BPS"
					|| txt == "CPS"
					|| txt == "QPS"
					|| txt == "RTTY"
					|| txt == "BPSK"
					|| txt == "PSK"
					|| txt == "FT4" || txt == "FT8")
				{
					string wpm = sa[n - 1];
					if (Int16.TryParse(wpm, out Int16 v))
					{
						WPM = v;
					}

					if (txt == "RTTY"
						|| txt == "BPSK"
						|| txt == "PSK"
						|| txt == "FT4" || txt == "FT8")
					{
						Type = txt;
					}
					else
					if (n < sa.Length - 1)
					{
						string next = sa[n + 1];
						// A CW spot followed by CQ is typed CW unless the second-to-last token
						// says RTTY.
						if (next == "CQ")
						{
							if (sa[sa.Length - 2] == "RTTY")
							{
								Type = "RTTY";
							}
							else
							{
								Type = "CW";
							}
						}
						else
						if (next == "DE"
							|| next == "DX" || next == "NCDXF")
						{
							Type = next;
						}
						else
						if (next == "BCN"
							|| next == "BEACON" || next == "BEACO")
						{
							Type = "BEACON";
						}
					}
					break;
				}
			}

			if (i < sa.Length)
			{
				string t = sa[i];
				// A mode name directly after the call sets the type and may be followed by "S/N"
				// and a value such as "-12dB".
				if (t == "BPSK"
					|| t == "PSK31"
					|| t == "PSK63"
					|| t == "PSK125"
					|| t == "BPSK31"
					|| t == "RTTY"
					|| t == "OTHER"
					|| t == "JT65"
					|| t == "JT65A"
					|| t == "JT9"
					|| t == "WSPR"
					|| t == "PSK"
					|| t == "OPERA"
					|| t == "FT4" || t == "FT8")
				{
					Type = t;
					if (i + 2 < sa.Length)
					{
						if (sa[i + 1] == "S/N")
						{
							string snr = sa[i + 2];
							string temp = snr.Replace("dB", string.Empty);
							short v = 0;
							if (Int16.TryParse(temp, out v))
							{
								dB = v;
							}
						}
					}
				}
			} // end if more tokens

			if (string.IsNullOrEmpty(Type))
			{
				// Spots with neither dB nor WPM are plain cluster spots; those carrying either are
				// typed HR.
				if ((dB == 0) && (WPM == 0))
				{
					Type = "CLUSTR";
				}
				else
				{
					Type = "HR";
				}
			}

			Time = "";
			// Scans backward so the last HHMMZ token wins; the scan stops at index 5, so sa[n - 1]
			// is at least the spotted call.
			for (int n = sa.Length - 1; n >= i; n--)
			{
				string txt = sa[n];
				if ((txt.Length == 5)
					&& (txt[4] == 'Z' || txt[4] == 'z')
					&& char.IsDigit(txt, 0)
					&& char.IsDigit(txt, 1)
					&& char.IsDigit(txt, 2)
					&& char.IsDigit(txt, 3))
				{
					Time = txt;

					txt = sa[n - 1];
					// A two-letter token before the time is taken as a US state for the spotted
					// call, only when its location came from no better source.
					if (txt.Length == 2 && USState.IsPrimaryPrefixServed(DX.Prefix))
					{
						// Don't check DE since we only allow state changes for enhanced contents
						if (USState.GetState(txt) != null // we do this to avoid converting things that ARE states in the ZIP code
							&& (DX.Prefix.PrimaryPrefix == "K" // Have to check DX because call might not be in our database
								|| DX.Prefix.PrimaryPrefix == "KH6" || DX.Prefix.PrimaryPrefix == "KL7")
							&& (string.IsNullOrEmpty(DX.Geoloc) || DX.Geoloc == "none" || DX.Geoloc == "dxcc"))
						{
							DX.State = txt; // Get around "none" overrides
							DX.Geoloc = "spot-state"; // prevents callook/qrz call from overriding entry
						}
					}

					break;
				}
			}

			// The last token is read as a four-character grid (two letters, two digits) or a
			// two-letter US state for the spotter.
			string grid = sa[sa.Length - 1];
			if (grid.Length == 4)
			{
				if (char.IsLetter(grid, 0) && char.IsLetter(grid, 1) && char.IsDigit(grid, 2) && char.IsDigit(grid, 3))
				{
					this._Grid = grid;

					// The spot grid only fills a spotter grid that is empty and whose location
					// came from state, DXCC or nothing.
					if (string.IsNullOrEmpty(DE.Grid) // Dont' override call grid
						&& (string.IsNullOrEmpty(DE.Geoloc)
							|| DE.Geoloc == "state"
							|| DE.Geoloc == "dxcc"
							|| DE.Geoloc == "none"))
					{
						DE.Grid = grid;
					}
				}
			}
			else if (grid.Length == 2 && USState.IsPrimaryPrefixServed(DE.Prefix))
			{
				USState state = USState.GetState(grid);
				if (state != null
					&& (string.IsNullOrEmpty(DE.Geoloc)
						|| DE.Geoloc == "dxcc" || DE.Geoloc == "none"))
				{
					DE.State = grid;
					DE.Geoloc = "spot-state"; // prevents callook/qrz call from overriding entry
				}
			}

			DateTime nLCT = DateTime.UtcNow;
			// This is an attempt to make each call to DateTime.UtcNow in a tight loop
			// guaranteed unique - We increment the MS portion up to .999 and then
			// start over at 0.  This means that if we somehow got more than 1000 spots
			// in a single millisecond, there might be an issue.
			// We do not use Ticks in our sorting, because most of the time the MS and Tick
			// portions match.
			int ms = (int)(Interlocked.Increment(ref Millisecond) % 1000);
			// The spot's HHMM keeps today's date plus the capture second and counter millisecond
			// so sorting by UTC stays distinct; a time more than 12 hours ahead of the clock was
			// stamped before midnight, so it takes yesterday's date.
			if (!string.IsNullOrEmpty(Time)
				&& Time.Length >= 4)
			{
				if (DateTime.TryParseExact(Time.Substring(0, 4), "HHmm", null, DateTimeStyles.None, out DateTime t))
				{
					if (nLCT.Hour == t.Hour && nLCT.Minute == t.Minute)
					{
						// When the spot minute matches the clock, the full capture time is kept.
						UTC = nLCT; // Part of it, so just use the whole thing
					}
					else // Use today with given H and M with Second and MS of capture
					{
						UTC = new DateTime(nLCT.Year, nLCT.Month,
							 nLCT.Day, t.Hour, t.Minute, nLCT.Second, ms, DateTimeKind.Utc);
						if (UTC - nLCT > TimeSpan.FromHours(12))
							UTC = UTC.AddDays(-1);
					}
				}
				else
				{
					UTC = nLCT;
				}
			}
			else
			{
				UTC = nLCT;
			}
		} // End Worked Spot

		public ViewProp.Call DE { get; set; }
		public float Freq { get; set; }

		/// <summary>
		/// Likely to have a null entry at runtime due to the way this is deserialized.
		/// </summary>
		public Band BandDetails { get; set; }
		public float BandMeters
		{
			get
			{
				float mtrs = -1;
				// Freq is in kHz; below 1000 kHz the longwave and mediumwave bands are split at
				// 160 and 200 kHz.
				if (this.Freq < 1000)
				{
					if (this.Freq < 160)
					{
						mtrs = 2200;
					}
					else if (this.Freq < 200)
					{
						mtrs = 1750;
					}
					else
					{
						mtrs = 630;
					}
				}
				else
				{
					float mhz = this.Freq / 1000;
					if (mhz < 250)
					{
						// Whole MHz picks the band, e.g. 14025 kHz is 14 MHz, giving 20 m;
						// frequencies outside the listed ranges return -1.
						switch ((int)mhz)
						{
							case 1:
								mtrs = 160;
								break;
							case 3:
								mtrs = 80;
								break;
							case 5:
								mtrs = 60;
								break;
							case 7:
								mtrs = 40;
								break;
							case 10:
								mtrs = 30;
								break;
							case 14:
								mtrs = 20;
								break;
							case 18:
								mtrs = 17;
								break;
							case 21:
								mtrs = 15;
								break;
							case 24:
								mtrs = 12;
								break;
							case 28:
							case 29:
								mtrs = 10;
								break;
							case 50:
							case 51:
							case 52:
							case 53:
							case 54:
							case 55:
								mtrs = 6;
								break;
							case 144:
							case 145:
							case 146:
							case 147:
								mtrs = 2;
								break;
							case 222:
							case 223:
								mtrs = 1.25f;
								break;
						}
					}
					else if (mhz < 500)
					{
						mtrs = 0.7f;
					}
					else if (mhz < 1400)
					{
						mtrs = 0.23f;
					}
				}
				return mtrs;
			}
		}
		public string Band
		{
			get
			{
				float mtrs = this.BandMeters;
				string band;
				// -1 falls to the last branch and shows as "-100cm"; 1.25 shows as "1.25m" and 0.7
				// as "70cm".
				if (mtrs > 160)
				{
					band = string.Format("kHz");
				}
				else if (mtrs >= 2)
				{
					band = string.Format("{0}m", mtrs);
				}
				else if (mtrs > 1)
				{
					band = string.Format("{0:0.00}m", mtrs);
				}
				else
				{
					band = string.Format("{0}cm", mtrs * 100);
				}
				return band;
			}
		}

		public ViewProp.Call DX { get; set; }
		public short dB { get; set; }
		public short dBmaxed
		{
			get
			{
				short v = this.dB;
				if (v > 45)
				{
					v = 45;
				}
				return v;
			}
		}

		public short dBsnr
		{
			get
			{
				short v = this.dB;
				// An unreported 0 dB is shown as MaxDBsnr, above any skimmer value, so it stays
				// apart from real reports.
				if (v == 0)
				{
					v = Spot.MaxDBsnr;
				} 
				return v;
			}
		}
		public short WPM { get; set; }
		public string Type
		{
			get
			{
				return _Type;
			}
			set
			{
				_Type = value;
			}
		}

		public short CQ
		{
			get
			{
				return Plot.Cqzone;
			}

		}

		public short ITU
		{
			get
			{
				return Plot.Ituzone;
			}

		}

		// USA States
		/// <summary>
		/// Valid for Country USA or Alaska only; Alaska, W.VA., etc
		/// </summary>
		public string Area { get; set; }
		/// <summary>
		/// Valid for Country USA or Alaska only; Two character state, or FL, CQ in one case
		/// </summary>
		public string Sub { get; set; }
		public string Pfx // Canada and US prefix
		{
			get
			{
				return Plot.WPX;
			}
		}
		public string Continent
		{
			get
			{
				return Plot.Prefix.Continent;
			}
		}
		public string Location
		{
			get
			{
				return Plot.Prefix.Location;
			}
		}
		public float Lat
		{
			get 
			{
				return Plot.Lat;
			}
		}
		public float Lon
		{
			get
			{
				return Plot.Lon;
			}
		}
		public Telerik.Windows.Controls.Map.Location MapLocation
		{
			get
			{
				// Lazily built from Plot; a location at exactly 0,0 is rebuilt on every read.
				if (_MapLocation.Latitude == 0 && _MapLocation.Longitude == 0)
				{
					_MapLocation = new Telerik.Windows.Controls.Map.Location(this.Lat, this.Lon);
				}
				return _MapLocation;
			}
		}

		private Telerik.Windows.Controls.Map.Location _MapLocation;
		public string State
		{
			get
			{
				return Plot.State;
			}
			set
			{
				Plot.State = value;
			}
		}
		public float Azm
		{
			get
			{
				double bearing = ZoneLoc.Bearing(Map.HomeLatitude, Map.HomeLongitude,
					 Plot.Lat, Plot.Lon);
				return (float)bearing;
			}
		}
		// From DE
		public int Dist
		{
			get
			{
				return Plot.Dist;
			}

		}

		public string Name
		{
			get
			{
				return Plot.Name;
			}

		}

		public DateTime UTC { get; set; }

		private string _Grid { get; set; }

		#region Spot Path Related

		public Spot PathPrevSpot { get; set; }
		public Spot PathNextSpot { get; set; }
		public IEnumerable<Spot> PathList
		{
			get
			{
				for (Spot w = this.PathNextSpot; w != null; w = w.PathNextSpot)
				{
					// Tests this spot's dB, not w's, so a spot without dB yields an empty path.
					if (this.dB == 0)
					{
						break;
					}
					yield return w;
				}
				yield break;
			}
		}

		public double MinSnrTime
		{
			get
			{
				// Ticks for a 45-minute window ending at this spot, used as SNR chart bounds.
				return (UTC - TimeSpan.FromMinutes(45)).Ticks;
			}
		}

		public double MaxSnrTime
		{
			get
			{
				return UTC.Ticks;
			}
		}

		public Trend Trend { get; set; }

		public string TrendImage
		{
			get
			{
				string path;
				switch (this.Trend)
				{
					case Trend.Down:
						path = "Resources\\Trend-down.png";
						break;
					case Trend.Flat:
						path = "Resources\\Trend-flat.png";
						break;
					case Trend.Up:
						path = "Resources\\Trend-up.png";
						break;
					default:
						path = "Resources\\Trend-new.png";
						break;
				}
				return path;
			}
		}

		#endregion

		public Call Plot { get; set; }

		public string Key
		{
			get
			{
				return Plot.Key;
			}
		}

		// so we can identify spots without enqueueing them in SpotQueue
		// used to ignore machine spots in SNR/SpotPath per user preference
		public bool IsMachine { get; set; }
		public bool IsMap { get; set; } // for ignoring population of SpotHistory/SpotPath with telnet maps
		public bool IsTelnet { get; set; }
		public bool IsSNR { get; set; }

		public void Log(StreamWriter writer)
		{
			string line = string.Format("{0},{1},{2:0.0},{3},{4},{5},{6},{7},{8}",
				 DE, DX, Freq, dB, WPM, Type, Time, this._Grid, UTC.ToString(CultureInfo.InvariantCulture));

			writer.WriteLine(line);
			writer.Flush();
		}

		/// <summary>
		/// Useful in comparing two reception reports with no local spot (relative display of SNR trend)
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			Spot conv = obj as Spot;
			if (conv == null)
			{
				return false;
			}
			// Equality and the hash both use ToString, so spots match on DE, DX, frequency and
			// exact UTC.
			if (this.ToString() != conv.ToString())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// This is the format expected by the SpotClient.
		/// </summary>
		/// <returns></returns>
		public string ToSpotString()
		{
			// 10: call
			// 14: the other one
			// 8 Frequency
			// 14: DX/Nonstandard message
			// 5: RBN type
			// 3: SNR
			// 8: Grid
			// 5: Time
			string grid = string.Empty;

			string caller = this.DE.Callsign;
			string spotted = this.DX.Callsign;
			float frq = this.Freq;
			string colon = ":";
			string type;
			type = this.Type;
			// A type ending in "+" marks a DX or beacon spot whose calls are swapped in the
			// output.
			bool isDXorBeacon = this.Type.EndsWith("+");

			if (isDXorBeacon
				|| this.Type == "BEACON"
				|| this.Type == "NCDXF")
			{
				if (Properties.Settings.Default.TelnetPropShortExpire)
				{
					// "-#:" after the caller marks the line as a machine spot for clients that
					// expire those sooner.
					colon = "-#:";
				}

				if (isDXorBeacon)
				{
					caller = this.DX.Callsign;
					spotted = this.DE.Callsign;
					type = type.Replace("+", string.Empty);
				}

				if (Properties.Settings.Default.TelnetPropResetCalls
					&& !string.IsNullOrEmpty(Properties.Settings.Default.TelnetPropPseudoCall))
				{
					caller = Properties.Settings.Default.TelnetPropPseudoCall;
				}

				if (Properties.Settings.Default.TelnetPropTopBand)
				{
					// Rounds down to a whole-MHz frequency inside the band, e.g. 3573 becomes
					// 3500; 1.x MHz becomes 1800 because 1600 may be outside the band.
					int num = (int)(frq / 1000);
					// WGY originates at 1600 - can't be sure of it not being 1600
					if (num == 1)
					{
						frq = 1800;
					}
					else if (num == 3)
					{
						frq = 3500;
					}
					else if (num == 10)
					{
						frq = 10100;
					}
					else if (num == 18)
					{
						frq = 18068;
					}
					else if (num == 24)
					{
						frq = 24890;
					}
					else
					{
						frq = num * 1000;
					}
				}
			}

			if (type == "DE" || type == "HR")
			{
				if (Properties.Settings.Default.TelnetPropShortExpire)
				{
					colon = "-#:";
				}

				if (Properties.Settings.Default.TelnetPropResetCalls
					&& !string.IsNullOrEmpty(Properties.Settings.Default.TelnetPropPseudoCall))
				{
					caller = Properties.Settings.Default.TelnetPropPseudoCall;
				}
			}

			if (this.WPM != 0)
			{
				// The WPM form has no grid value because grid is always empty here; the time comes
				// from UTC, not the parsed Time token.
				return string.Format("DX de {0,-10} {1,8:0.0}  {2,-14} {3,-5} {4:00} dB {5,3:00} WPM  {6,-8} {7,4}Z",
					caller + colon, frq,
					spotted, type, dB, WPM, grid, this.UTC.ToString("HHmm"));
			}

			return string.Format("DX de {0,-10} {1,8:0.0}  {2,-14} {3,-5} {4:00} dB          {5,-8} {6,4}Z",
				caller + colon, frq,
				spotted, type, dB, grid, this.UTC.ToString("HHmm"));
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}-{1}-{2}-{3}", this.DE, this.DX, this.Freq, this.UTC.ToBinary());
		}

		#region Static Helpers

		/// <summary>
		/// Skimmer SNR is limited to 45 dB; dBmaxed clips to this value.
		/// </summary>
		public const short MaxDB = 45; // per the Skimmer standard adopted by Logger32
		public const short MaxDBsnr = MaxDB + 4; // help differentiate comments from ones that can't decode

		#endregion
	}
}
