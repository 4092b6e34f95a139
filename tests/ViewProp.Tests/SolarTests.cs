/*
 * Checks how the solar wind and aurora feeds parse their downloaded files. Each test writes feed
 * text to a temporary file and passes its file URI to the feed constructor. It calls Process at a
 * fixed clock time and reads the resulting SortedLinkedList values in ascending key order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using ViewProp;

public class SolarTests
{
    /// <summary>
    /// Every test uses this fixed clock, so the seven-day cutoff and the next process time do not
    /// depend on when the tests run.
    /// </summary>
    static readonly DateTime Now = new DateTime(2025, 1, 10, 12, 0, 0);

    static Uri TempFile(string text)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return new Uri(path);
    }

    /// <summary>
    /// Gives the node values in list order, which is ascending by time key.
    /// </summary>
    static double[] Values(SortedLinkedList<DateTime, double> list)
    {
        return list.Cast<SortedLinkedListNode<DateTime, double>>().Select(n => n.Value).ToArray();
    }

    [Theory]
    [InlineData("")]
    [InlineData("th-TH")]
    public void WindKeepsSpeedsOfTheLastSevenDays(string culture)
    {
        CultureInfo machine = CultureInfo.CurrentCulture;
        // An empty name gives the invariant culture. The th-TH row repeats the parse under a
        // culture with a different calendar and number format, so parsing must not depend on the
        // current culture.
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        // The rows are out of time order. One row has a null speed and one is nine days before
        // Now.
        Uri uri = TempFile("[[\"time_tag\",\"density\",\"speed\",\"temperature\"]," +
            "[\"2025-01-09 11:00:00.000\",\"2.1\",\"480.5\",\"90000\"]," +
            "[\"2025-01-09 10:00:00.000\",\"2.0\",\"410.0\",\"90000\"]," +
            "[\"2025-01-09 12:00:00.000\",\"2.2\",null,\"90000\"]," +
            "[\"2025-01-01 10:00:00.000\",\"1.0\",\"900.0\",\"90000\"]]");
        SolarWind wind = new SolarWind(uri, null, null);

        wind.Process(Now, wind.DataUri);
        CultureInfo.CurrentCulture = machine;
        File.Delete(uri.LocalPath);

        Assert.False(wind.HadError);
        Assert.Equal(Now, wind.LastProcessed);
        // The null-speed row and the row older than seven days are dropped, leaving 410.0 at 10:00
        // and 480.5 at 11:00, sorted by time.
        Assert.Equal(new[] { 410.0, 480.5 }, Values(wind.SolarWindValues));
        Assert.Equal(new DateTime(2025, 1, 9, 11, 0, 0), wind.SolarWindValues.Tail.Key);
        // The next run is due one minute after the last one.
        Assert.Equal(Now + TimeSpan.FromMinutes(1), wind.NextProcessTime());
    }

    [Fact]
    public void AuroraMapsHemispherePowerToLevels()
    {
        // After the header and the # comment, the first data row maps north power 5.0 to level 3
        // and south 30.0 to level 7. The second row maps north 100.0 to 10, and its unreadable
        // south value "x" is skipped. The short row adds nothing.
        Uri uri = TempFile(":Product: hemispheric power\n# comment 1 2 3\n" +
            "2025-01-10_10:05 2025-01-10_10:35     5.0    30.0\n" +
            "2025-01-10_10:10 2025-01-10_10:40   100.0     x\n" +
            "2025-01-10_10:15 short line\n");
        SolarAurora aurora = new SolarAurora(uri, null, null);

        aurora.Process(Now, aurora.DataUri);
        File.Delete(uri.LocalPath);

        Assert.False(aurora.HadError);
        Assert.Equal(new[] { 3.0, 10.0 }, Values(aurora.AuroraNValues));
        Assert.Equal(new[] { 7.0 }, Values(aurora.AuroraSValues));
        // Entries are keyed by each row's first timestamp, so the newest north key is 10:10.
        Assert.Equal(new DateTime(2025, 1, 10, 10, 10, 0), aurora.AuroraNValues.Tail.Key);
    }
}
