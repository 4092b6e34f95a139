/*
 * Keeps latitude and longitude points in a static table of 100 zone slots, filled from a text
 * file. It also supplies spherical-earth helpers for great-circle distance, initial bearing and
 * destination point, all using a 6376.5 km radius and taking degrees at their interfaces.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;

namespace ViewProp
{
	public class ZoneLoc
	{
		public float Latitude { set; get; }
		public float Longitude { set; get; }

		/// <summary>
		/// Slots are indexed by zone number, and entries not present in the loaded file stay null.
		/// </summary>
		public static ZoneLoc[] Zones = new ZoneLoc[100];

		public ZoneLoc(float lat, float lon)
		{
			Latitude = lat;
			Longitude = lon;
		}

		static readonly char[] FieldSep = { '|' };

		const double RadPerDeg = Math.PI / 180;

		#region Geo calcs

		public static double Distance(double Lat1, double Long1, double Lat2, double Long2)
		{
			const double Radius = 6376.5;	// km
			double inout = Double.MinValue;

			double rLat1 = Lat1 * RadPerDeg;       // radians from degrees
			double rLon1 = Long1 * RadPerDeg;
			double rLat2 = Lat2 * RadPerDeg;       //rad
			double rLon2 = Long2 * RadPerDeg;

			double dlon = rLon2 - rLon1;            //delta radians
			double dlat = rLat2 - rLat1;
			// Haversine term: the squared sine of half the latitude difference plus the
			// cosine-weighted squared sine of half the longitude difference. t1 is then the
			// central angle in radians.
			double hav = Math.Pow(Math.Sin(dlat / 2), 2) + (Math.Cos(rLat1) * Math.Cos(rLat2) * Math.Pow(Math.Sin(dlon / 2), 2));
			double t1 = 2 * Math.Asin(Math.Sqrt(hav));

			inout = Radius * t1;           //km

			return inout;
		}


		private static double ToRad(double degrees)
		{
			return degrees / 180 * Math.PI;
		}

		private static double ToDeg(double radians)
		{
			return radians / Math.PI * 180;
		}

		public static double Bearing(double lat1, double lon1, double lat2, double lon2)
		{
			double rLat1 = ToRad(lat1);
			double rLat2 = ToRad(lat2);
			double rDlon = ToRad(lon2 - lon1);
			double cosRLat2 = Math.Cos(rLat2);
			double y = Math.Sin(rDlon) * cosRLat2;
			double x = Math.Cos(rLat1) * Math.Sin(rLat2) - Math.Sin(rLat1) * cosRLat2 * Math.Cos(rDlon);
			// Atan2 gives -180..180 degrees, and adding 360 then taking the remainder maps that to
			// 0..360, so -90 becomes 270 and 45 stays 45.
			return (ToDeg(Math.Atan2(y, x)) + 360) % 360;
		}

		public static void DestPoint(double lat1, double lon1, double bearing, double d, out double lat2, out double lon2)
		{
			double rLat1 = ToRad(lat1);
			double rLon1 = ToRad(lon1);
			double rBrng = ToRad(bearing);					// Brng in radians
			// d / 6376.5 is the angular distance in radians for d kilometres.
			lat2 = Math.Asin(Math.Sin(rLat1) * Math.Cos(d / 6376.5) + Math.Cos(rLat1) * Math.Sin(d / 6376.5) * Math.Cos(rBrng));
			lon2 = rLon1 + Math.Atan2(Math.Sin(rBrng) * Math.Sin(d / 6376.5) * Math.Cos(rLat1), Math.Cos(d / 6376.5) - Math.Sin(rLat1) * Math.Sin(lat2));
			lat2 = ToDeg(lat2);
			// Results at or beyond a pole are shifted by 180 degrees, and below, longitude wraps
			// by 360, so 190 becomes -170.
			if (lat2 >= 90)
			{
				lat2 -= 180;
			}
			else
				if (lat2 <= -90)
				{
					lat2 += 180;
				}
			lon2 = ToDeg(lon2);
			if (lon2 >= 180)
			{
				lon2 -= 360;
			}
			else
				if (lon2 <= -180)
				{
					lon2 += 360;
				}
		}

		#endregion

		public static void Load(string fileName)
		{
			// The file must exist, because FileMode.Open throws otherwise.
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					string line = null;
					while ((line = reader.ReadLine()) != null)
					{
						// Blank line or comment?
						if (line.Length == 0 || line[0] == '#') continue;
						// Fields are separated by '|' and empty ones are dropped, so positions
						// shift if any field is blank. Fields 0 and 1 are parsed with invariant
						// culture, so '.' is the decimal point.
						string[] fields = line.Split(FieldSep, StringSplitOptions.RemoveEmptyEntries);
						float lat = (float)(Convert.ToDouble(fields[0], CultureInfo.InvariantCulture) / 180);
						float lon = (float)(Convert.ToDouble(fields[1], CultureInfo.InvariantCulture) / 180);
						// Field 3 is the zone number and the Zones index. A value outside 0..99
						// throws IndexOutOfRangeException, and a repeated number overwrites the
						// earlier entry.
						Int16 zn = Convert.ToInt16(fields[3]);

						ZoneLoc loc = new ZoneLoc(lon, lat);
						Zones[zn] = loc;
					}
				}
			}
		}
	}
}
