/*
 * Checks how SpotsLayer handles spots: replacing dupes, setting Trend and PathNextSpot, detecting
 * exact dupes, and drawing point and line layers in Process. Each test builds a new Atlas and a
 * layer for a new Band, so the layer's custom layers start at index 0. Spots are parsed from
 * cluster lines, and their UTC is then set to chosen times.
 */
using System;
using System.Linq;
using DxAtlas;
using Xunit;
using ViewProp;
using ViewProp.Properties;

[Collection("Spots")]
public class SpotsLayerTests
{
    private static Spot NewSpot(string de, string dx, int dB, DateTime utc)
    {
        Spot spot = new Spot("DX de " + de + "-#: 14025.0 " + dx + " CW " + dB + " dB 25 WPM CQ 1234Z");
        // Setting UTC afterward replaces the time parsed from "1234Z", so each test controls the
        // gap between spots.
        spot.UTC = utc;
        return spot;
    }

    private static SpotsLayer NewLayer(Band band)
    {
        ShippedData.Load();
        Map.Atlas = new Atlas();
        return ShippedData.NewLayer(band);
    }

    [Theory]
    [InlineData(20, 10, 60, false, Trend.Unknown)]
    [InlineData(10, 30, 60, true, Trend.Up)]
    [InlineData(20, 10, 400, true, Trend.Down)]
    [InlineData(20, 21, 60, true, Trend.Flat)]
    [InlineData(20, 20, 60, true, Trend.Flat)]
    [InlineData(0, 12, 60, true, Trend.Unknown)]
    public void AddSpotDropsWeakerRecentDupesAndSetsTrend(int olderDb, int newerDb, int secondsLater, bool added, Trend trend)
    {
        SpotsLayer layer = NewLayer(new Band());
        DateTime then = DateTime.UtcNow.AddMinutes(-10);
        Spot older = NewSpot("K9VPT", "DL7VPT", olderDb, then);
        Spot newer = NewSpot("K9VPT", "DL7VPT", newerDb, then.AddSeconds(secondsLater));
        Spot removed;
        layer.AddSpot(older, out removed);

        Assert.Equal(added, layer.AddSpot(newer, out removed));

        Assert.Equal(added ? older : null, removed);
        Assert.Equal(trend, newer.Trend);
        // PathNextSpot points to the older spot only when a trend could be worked out.
        Assert.Equal(trend == Trend.Unknown ? null : older, newer.PathNextSpot);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void DupePathsSettingDecidesWhetherOtherSpottersReplace(bool showDupePaths, bool replaced)
    {
        bool saved = Settings.Default.ShowDupePaths;
        Settings.Default.ShowDupePaths = showDupePaths;
        try
        {
            SpotsLayer layer = NewLayer(new Band());
            Spot removed;
            layer.AddSpot(NewSpot("K9VPT", "DL7VPT", 10, DateTime.UtcNow), out removed);

            // A different spotter for the same DX is always added. Whether it replaces the first
            // spot depends on ShowDupePaths: it replaces when the setting is off and both stay
            // when it is on.
            Assert.True(layer.AddSpot(NewSpot("W9VPT", "DL7VPT", 12, DateTime.UtcNow), out removed));
            Assert.Equal(replaced, removed != null);
        }
        finally
        {
            Settings.Default.ShowDupePaths = saved;
        }
    }

    [Theory]
    [InlineData("DL7VPT", "14025.0", 30, true)]
    [InlineData("DL7VPT", "14025.0", -90, false)]
    [InlineData("DL7VPT", "14025.0", 90, false)]
    [InlineData("DL7VPT", "14026.0", 30, false)]
    [InlineData("DL8VPT", "14025.0", 30, false)]
    public void ExactDupeIsSameCallsAndFrequencyWithinAMinute(string dx, string freq, int secondsLater, bool dupe)
    {
        SpotsLayer layer = NewLayer(new Band());
        DateTime now = DateTime.UtcNow;
        Spot removed;
        layer.AddSpot(NewSpot("K9VPT", "DL7VPT", 10, now), out removed);
        Spot spot = new Spot("DX de K9VPT-#: " + freq + " " + dx + " CW 10 dB 25 WPM CQ 1234Z");
        spot.UTC = now.AddSeconds(secondsLater);

        // A spot is an exact dupe only with the same calls and frequency within a minute of the
        // stored spot: 30 seconds counts, ±90 seconds, 14026.0 or DL8VPT do not.
        Assert.Equal(dupe, layer.CheckExactDupe(spot));
    }

    [Fact]
    public void ProcessPutsLocationsInPointLayersByCountAndDrawsOnlyLiveLines()
    {
        Band band = new Band { ShowLines = true, LineLifetime = 600 };
        SpotsLayer layer = NewLayer(band);
        CustomLayerList layers = Map.Atlas.Map.CustomLayers;
        DateTime now = DateTime.UtcNow;
        Spot removed;
        string[] dxCalls = { "TF3VPT", "DL1VPT", "DL2VPT", "JA1VPT", "JA2VPT", "JA3VPT", "JA4VPT", "JA5VPT", "VK2VPT" };
        foreach (string dx in dxCalls)
        {
            // TF3VPT is 20 minutes old, beyond the 600-second line lifetime; every other spot is
            // one minute old.
            Spot spot = NewSpot("K9VPT", dx, 10, now.AddMinutes(dx[0] == 'T' ? -20 : -1));
            // The VK spot is not mapped, so it draws neither a point nor a line.
            spot.IsMap = dx[0] != 'V';
            layer.AddSpot(spot, out removed);
        }

        layer.Process(now, null, band);

        Assert.Equal(new object[] { new object[] { -18.73f, 64.8f } }, layers[1].Data);
        Assert.Equal(new object[] { new object[] { 10f, 51f } }, layers[2].Data);
        // Points are grouped by how many spots share a location, given as longitude then latitude.
        // The single TF spot lands in layer 1, the two DL spots in layer 2 and the five JA spots
        // in layer 3, and layer 4 stays hidden.
        Assert.Equal(new object[] { new object[] { 138.38f, 36.4f } }, layers[3].Data);
        Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(1, 4).Select(i => layers[i].Visible));
        object[] lines = (object[])layers[0].Data;
        Assert.True(layers[0].Visible);
        // Seven lines: two DL plus five JA. The TF spot is past the line lifetime and the VK spot
        // is not mapped, so each line ends at latitude 51 or 36.4.
        Assert.Equal(7, lines.Length);
        Assert.All(lines, l => Assert.Contains(((object[])((object[])l)[1])[1], new object[] { 51f, 36.4f }));

        band.IsEnabled = false;
        layer.Process(now, null, band);

        // Once the band is disabled, Process hides the line layer and all four point layers.
        Assert.DoesNotContain(Enumerable.Range(0, 5), i => layers[i].Visible);
    }
}
