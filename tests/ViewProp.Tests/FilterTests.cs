/*
 * Checks how spot filters decide matches: the default band and bearing-sector filters, the SNR
 * criterion's handling of CW speed, OR-joined criteria, trailing-plus prefix tokens, and the
 * frequency-to-band lookup. Most tests first load the prefix and state tables through ShippedData,
 * then build a Filter or the default filter set and parse a cluster line into a Spot. They then
 * compare Filter.IsMatch results against the expected outcome. Because Filter.Filters and
 * Band.Bands are static, each test rebuilds them before use.
 */
using System.Linq;
using Xunit;
using ViewProp;

[Collection("Spots")]
public class FilterTests
{
    [Theory]
    [InlineData("14025.0", "TF3VPT", null, "Total 20m 342°")]
    [InlineData("7025.0", "F5VPT", null, "Total 40m 342°")]
    [InlineData("21025.0", "UR5VPT", null, "Total 15m 22°")]
    [InlineData("28025.0", "EA8VPT", null, "Total 10m 322°")]
    [InlineData("3525.0", "ZS6VPT", null, "Total 80m 110°")]
    [InlineData("5357.0", "K1VPT", null, "Total 304°")]
    [InlineData("475.0", "JA1VPT", null, "Total 38°")]
    [InlineData("10125.0", "DL7VPT", "30m", "Total 342°")]
    public void DefaultFiltersMatchBandAndBearingSector(string freq, string dx, string disabledBand, string expected)
    {
        // The prefix data must be loaded before a Spot is parsed, or the DX call gets no location
        // and so no bearing.
        ShippedData.Load();
        var bands = Band.CreateDefaultBands();
        // Only the band named by the row is disabled; a null disabledBand matches no band, so the
        // other rows keep every default band enabled.
        foreach (Band b in bands.Where(b => b.BandName == disabledBand))
        {
            b.IsEnabled = false;
        }
        // Filters are built after the enable flags are set, so the 30m row expects no band filter
        // name, only Total and the sector.
        Filter.CreateDefaultFilters(bands);

        Spot spot = new Spot("DX de K9VPT-#: " + freq + " " + dx + " CW 12 dB 25 WPM CQ 1234Z");

        // The expected text is the Name of each matching filter, joined with spaces in
        // Filter.Filters order: for 14025.0 to TF3VPT that is the total filter, the 20m band
        // filter and the 342° sector.
        Assert.Equal(expected, string.Join(" ", Filter.Filters.SelectMany(f => f).Where(f => f.IsMatch(spot)).Select(f => f.Name)));
    }

    [Theory]
    [InlineData("CW 12 dB 25 WPM CQ", "", false, true)]
    [InlineData("CW 12 dB 0 WPM CQ", "", false, false)]
    [InlineData("CW 12 dB 0 WPM CQ", "+", false, false)]
    [InlineData("CW 12 dB 0 WPM CQ", "", true, true)]
    [InlineData("FT8 12 dB", "", false, true)]
    [InlineData("CW -3 dB 25 WPM CQ", "", false, false)]
    public void SnrCriterionSkipsCwWithoutSpeed(string rest, string typeSuffix, bool ignoreSnrWpm, bool expected)
    {
        ShippedData.Load();
        // Only the SNR criterion is enabled, so the match depends on that criterion alone.
        Filter filter = new Filter("SNR", 0, 0);
        filter.SNR.IsEnabled = true;
        Spot spot = new Spot("DX de K9VPT-#: 14025.0 DL7VPT " + rest + " 1234Z");
        // The "+" row shows that adding to the type string does not make a zero-speed CW spot
        // pass.
        spot.Type += typeSuffix;
        // The rows show the rule: CW with 0 WPM fails unless IgnoreSnrWpm is set, FT8 with no
        // speed passes, and -3 dB fails.
        spot.IgnoreSnrWpm = ignoreSnrWpm;

        Assert.Equal(expected, filter.IsMatch(spot));
    }

    [Theory]
    [InlineData("ZS6VPT", true)]
    [InlineData("JA1VPT", false)]
    public void OrCriteriaNeedOneHit(string dx, bool expected)
    {
        ShippedData.Load();
        Filter filter = new Filter("DX or AF", 0, 0);
        filter.DX.IsEnabled = true;
        filter.DX.IsAnd = false;
        // VK2GR never matches the spotted calls, so any hit has to come from the continent
        // criterion; ZS6VPT resolves to AF and JA1VPT does not.
        filter.DX.Params = "VK2GR";
        filter.Cont.IsEnabled = true;
        filter.Cont.IsAnd = false;
        filter.Cont.Params = "AF";
        Spot spot = new Spot("DX de K9VPT-#: 14025.0 " + dx + " CW 12 dB 25 WPM CQ 1234Z");

        Assert.Equal(expected, filter.IsMatch(spot));
    }

    [Theory]
    [InlineData("K+", "CW", "K1VPT", true)]
    [InlineData("K+", "CW", "DL7VPT", false)]
    [InlineData("DL7VPT", "C+", "DL7VPT", true)]
    public void PlusTokensMatchByPrefix(string dxParams, string typeParams, string dx, bool expected)
    {
        ShippedData.Load();
        Filter filter = new Filter("Plus", 0, 0);
        filter.DX.IsEnabled = true;
        // "K+" takes K1VPT but not DL7VPT, and a full call with no plus matches only that call; in
        // the same way, "C+" in the type criterion takes CW.
        filter.DX.Params = dxParams;
        filter.Types.IsEnabled = true;
        filter.Types.Params = typeParams;
        Spot spot = new Spot("DX de K9VPT-#: 14025.0 " + dx + " CW 12 dB 25 WPM CQ 1234Z");

        Assert.Equal(expected, filter.IsMatch(spot));
    }

    [Theory]
    [InlineData(475.0, "kHz")]
    [InlineData(1810.0, "160m")]
    [InlineData(3799.9, "80m")]
    [InlineData(5357.0, "60m")]
    [InlineData(10136.0, "30m")]
    [InlineData(24915.0, "12m")]
    [InlineData(28074.0, "10m")]
    [InlineData(50313.0, "6m")]
    [InlineData(2500.0, null)]
    public void BandLookupKeysOnWholeMegahertz(double freq, string expected)
    {
        // Only the band table is needed here, so the prefix data is not loaded.
        Band.CreateDefaultBands();

        Band band = Band.Lookup(freq);

        // Lookup goes by whole megahertz, so 3799.9 still gives 80m, while 2500.0 falls between
        // bands and gives null.
        Assert.Equal(expected, band == null ? null : band.BandName);
    }
}
