/*
 * Turns DX cluster lines into Spot objects and checks the parsed fields, the prefix data, location
 * tokens and the steps a spot takes through bands, layers and filters. ShippedData loads the
 * prefix, state and band tables once for all tests that need them, and builds a band's SpotsLayer
 * in a fresh DX Atlas map. Tests that use layers or filters first replace Map.Atlas and rebuild
 * the bands.
 */
using System;
using System.IO;
using System.Linq;
using DxAtlas;
using Xunit;
using ViewProp;
using ViewProp.Properties;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class ShippedData
{
    /// <summary>
    /// The lock and flag load the prefix, state and band tables only once, even if more than one
    /// test calls Load.
    /// </summary>
    private static readonly object Gate = new object();
    private static bool loaded;

    public static void Load()
    {
        lock (Gate)
        {
            if (!loaded)
            {
                Prefix.LoadCtyDat(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Default.CtyDatFile));
                USState.Init();
                Band.CreateDefaultBands();
                loaded = true;
            }
        }
    }

    // Builds a band's layer as SpotsLayer.Init does (Init itself reads Band.DxColor, which loads
    // PresentationCore under Mono).
    public static SpotsLayer NewLayer(Band band)
    {
        // The line layer is added first and one point layer follows for each SpotsLayer.Thresh
        // entry. In a fresh Atlas, custom layer 0 therefore holds lines and layers 1 onward hold
        // points, in Thresh order.
        CustomLayer line = Map.Atlas.Map.CustomLayers.Add(EnumLayerKind.LK_LINES);
        CustomLayer[] pts = new CustomLayer[SpotsLayer.Thresh.Length];
        for (int i = 0; i < pts.Length; i++)
        {
            pts[i] = Map.Atlas.Map.CustomLayers.Add(EnumLayerKind.LK_POINTS);
        }
        band.Layer = new SpotsLayer(pts, line, band.BandFreqMHz);
        return band.Layer;
    }
}

/// <summary>
/// Shares a collection with the filter and layer tests, since all of them replace the static Band,
/// Filter and Map.Atlas state.
/// </summary>
[Collection("Spots")]
public class SpotTests
{
    // The order of Consumer.Process, whose own body can't load under Mono (it reads Model).
    [Fact]
    public void ClusterLineBecomesSpotAndRunsTheConsumerChain()
    {
        ShippedData.Load();
        // A new Atlas comes before the layers, because NewLayer adds its custom layers to
        // Map.Atlas.
        Map.Atlas = new Atlas();
        foreach (Band b in Band.CreateDefaultBands())
        {
            ShippedData.NewLayer(b);
        }
        Filter.CreateDefaultFilters(Band.Bands);
        string line = "DX de K9VPT-#:   14025.0  DL7VPT       CW    12 dB  25 WPM  CQ      1234Z";

        Spot spot = new Spot(line);

        // The "-#" after the spotter call sets IsMachine and is not part of DE.Callsign.
        Assert.Equal("K9VPT", spot.DE.Callsign);
        Assert.Equal("DL7VPT", spot.DX.Callsign);
        Assert.True(spot.IsMachine);
        Assert.Equal(14025.0f, spot.Freq);
        Assert.Equal(new object[] { (short)12, (short)25, "CW", "1234Z" }, new object[] { spot.dB, spot.WPM, spot.Type, spot.Time });
        // The time token 1234Z gives the hour 12 and minute 34.
        Assert.Equal(new[] { 12, 34 }, new[] { spot.UTC.Hour, spot.UTC.Minute });
        Assert.Equal("K", spot.DE.Prefix.PrimaryPrefix);
        Assert.Equal("DL", spot.DX.Prefix.PrimaryPrefix);
        Assert.Equal(new object[] { "Germany", "EU", (short)14, (short)28 }, new object[] { spot.Location, spot.Continent, spot.CQ, spot.ITU });

        Band band = Band.Lookup(spot.Freq);
        Assert.Equal("20m", band.BandName);
        Assert.True(band.IsEnabled);
        SpotsLayer layer = band.Layer;
        // The steps below run in the order the consumer uses: exact-dupe check, skimmer
        // registration, adding the spot to the layer, then filter matching.
        Assert.False(layer.CheckExactDupe(spot));
        Assert.True(SpotsLayer.AddSkimmer(spot.DE));
        Spot removed;
        Assert.True(layer.AddSpot(spot, out removed));
        // This is the first spot on the path, so nothing is replaced.
        Assert.Null(removed);

        var matched = Filter.Filters.SelectMany(f => f).Where(f => f.IsMatch(spot)).ToList();
        Assert.Equal("Total 20m 342°", string.Join(" ", matched.Select(f => f.Name)));
        Assert.Contains(matched, f => f.IsMap && f.IsPathGrid);

        Assert.True(layer.CheckExactDupe(new Spot(line)));
        // A second parse of the same line is now an exact dupe, and its spotter is already
        // registered, so AddSkimmer returns false.
        Assert.False(SpotsLayer.AddSkimmer(new Spot(line).DE));
    }

    [Theory]
    [InlineData("DX de K9VPT-#: 14080.0 DL7VPT RTTY 15 dB 45 BPS CQ 1234Z", "RTTY", 15, 45, true)]
    [InlineData("DX de K9VPT-#: 14080.0 DL7VPT 15 dB 45 BPS CQ RTTY 1234Z", "RTTY", 15, 45, true)]
    [InlineData("DX de K9VPT-#: 14074.0 DL7VPT FT8 -12 dB 1234Z", "FT8", -12, 0, true)]
    [InlineData("DX de K9VPT: 14070.0 DL7VPT PSK31 S/N -8dB 1234Z", "PSK31", -8, 0, false)]
    [InlineData("DX de K9VPT-#: 14100.0 DL7VPT CW 10 dB 22 WPM BEACON 1234Z", "BEACON", 10, 22, true)]
    [InlineData("DX de K9VPT-#: 14025.0 DL7VPT CW 10 dB 22 WPM DX 1234Z", "DX", 10, 22, true)]
    [InlineData("DX de K9VPT: 14025.0 DL7VPT 12 dB 1234Z", "HR", 12, 0, false)]
    [InlineData("DX de K9VPT: 7005.0 DL7VPT up 2 1234Z", "CLUSTR", 0, 0, false)]
    public void ModeSignalAndSpeedAreReadFromTheLine(string line, string type, int dB, int wpm, bool machine)
    {
        ShippedData.Load();

        // The rows show that the mode can come after the speed (RTTY), that BEACON or DX replaces
        // CW as the type, and that "S/N -8dB" gives -8. A line with only dB gives HR, a line with
        // neither gives CLUSTR, and spotters without "-#" are not machine spots.
        Spot spot = new Spot(line);

        Assert.Equal(new object[] { type, (short)dB, (short)wpm, machine }, new object[] { spot.Type, spot.dB, spot.WPM, spot.IsMachine });
    }

    [Fact]
    public void TimeAheadOfTheClockIsYesterdays()
    {
        ShippedData.Load();
        DateTime now = DateTime.UtcNow;

        // A time 13 hours ahead of the clock cannot be today, so it is read as yesterday: now plus
        // 13 hours minus 24 gives now minus 11 hours, inside the asserted range.
        Spot spot = new Spot("DX de K9VPT-#: 14025.0 DL7VPT CW 12 dB 25 WPM CQ " + now.AddHours(13).ToString("HHmm") + "Z");

        Assert.InRange(spot.UTC, now.AddHours(-12), now.AddMinutes(1));
    }

    [Theory]
    [InlineData("DL7VPT", "DL", 14, 28)]
    [InlineData("VE3VPT", "VE", 4, 4)]
    [InlineData("VA7VPT", "VE", 3, 2)]
    [InlineData("KC4USV", "CE9", 30, 71)]
    [InlineData("KG4AB", "KG4", 8, 11)]
    [InlineData("KG4VPT", "K", 5, 8)]
    [InlineData("TA1VPT", "TA1", 20, 39)]
    [InlineData("KH6/W1VPT", "KH6", 31, 61)]
    public void PrefixAndZonesComeFromCtyDat(string dx, string prefix, int cq, int itu)
    {
        ShippedData.Load();

        // The rows cover a call whose primary prefix differs from its own (VA7 to VE), single
        // calls with their own entries (KC4USV, KG4AB) beside a longer KG4 call that falls back to
        // K, and a prefix before a slash (KH6/W1VPT).
        Spot spot = new Spot("DX de K9VPT: 14025.0 " + dx + " 1234Z");

        Assert.Equal(new object[] { prefix, (short)cq, (short)itu }, new object[] { spot.DX.Prefix.PrimaryPrefix, spot.CQ, spot.ITU });
    }

    [Theory]
    [InlineData("DX de K9VPG: 14025.0 DL7VPT CW 12 dB 25 WPM CQ 1234Z FN42", "K9VPG", 42.5, -71.0)]
    [InlineData("DX de K9VPS: 14025.0 DL7VPT CW 12 dB 25 WPM CQ 1234Z MA", "K9VPS", 42.3, -71.8)]
    [InlineData("DX de DL7VPT: 14025.0 K9VPD CW 12 dB 25 WPM CA 1234Z", "K9VPD", 37.2, -119.5)]
    public void GridOrStateTokensPlaceTheCall(string line, string call, double lat, double lon)
    {
        ShippedData.Load();

        // Parsing alone stores the location, which Call.Lookup later reads. A grid or state token
        // after the time places the spotter: FN42's centre is 42.5 latitude and -71.0 longitude. A
        // state token in the comment text, as in the CA row, places the DX call.
        new Spot(line);

        Assert.Equal(lat, Call.Lookup(call).Lat, 3);
        Assert.Equal(lon, Call.Lookup(call).Lon, 3);
    }
}
