/*
 * Checks the QRZ lookup cache and the stored QRZ password. The cache test writes a QRZ-style XML
 * answer into a temporary cache folder and ages it through its last-write time. It then points
 * Qrz.XmlCachePath at the folder and calls LookupCallFromCache to see whether the answer is
 * served, deleted or kept. The password test sets Qrz.Pass and reads back both the setting and the
 * property. Both tests restore the Settings values they change.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;
using ViewProp;
using ViewProp.Properties;

[Collection("Qrz")]
public class QrzTests
{
    [Theory]
    [InlineData("W1QA", "W1QA", "<Key>k1</Key>", 0, true, true)]
    [InlineData("W1QB", "W1QB", "<Key>k1</Key><Error>Not found: W1QB</Error>", 0, true, true)]
    [InlineData("W1QC", "W1QC", "<Key>k1</Key><Error>Session Timeout</Error>", 0, false, false)]
    [InlineData("W1QD", "W1QD", "", 0, false, false)]
    [InlineData("W1QE/MM", "W1QE", "<Key>k1</Key>", 0, false, true)]
    [InlineData("W1QF", "W1QF", "<Key>k1</Key>", 400, false, false)]
    [InlineData("W1QG", "W1QG", "<Key>k1</Key>", 400, true, true)]
    public void CacheServesOnlyFreshSessionAnswers(string call, string root, string session, int ageDays, bool served, bool kept)
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // The file sits in a subfolder named W, the first letter of every root call in the rows,
        // named after the root call.
        string file = Path.Combine(folder, "W", root + ".xml");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "<?xml version=\"1.0\"?><QRZDatabase xmlns=\"http://xmldata.qrz.com\"><Session>" + session +
            "</Session><Callsign><call>" + root + "</call><fname>JOHN</fname><grid>FN31pr</grid><lat>41.7</lat></Callsign></QRZDatabase>");
        // Rows with 400 days give a file old enough to count as stale; rows with 0 give a fresh
        // one.
        File.SetLastWriteTimeUtc(file, DateTime.UtcNow - TimeSpan.FromDays(ageDays));
        bool enableQrz = Settings.Default.EnableQrz;
        Qrz.XmlCachePath = folder;
        // A stale file is served only when QRZ is disabled (W1QG), and is deleted when QRZ is
        // enabled (W1QF).
        Settings.Default.EnableQrz = ageDays == 0 || !served;
        try
        {
            string rootCall, path;
            XmlNamespaceManager nsmgr;
            bool fromCache, notForLocation;
            // Session answers with a "Not found" error are still served, while a session timeout
            // or an empty session is deleted and not served.
            XmlDocument doc = Qrz.LookupCallFromCache(call, out rootCall, out nsmgr, out path, out fromCache, out notForLocation);

            Assert.Equal(root, rootCall);
            Assert.Equal(served, doc != null);
            Assert.Equal(served, fromCache);
            Assert.Equal(kept, File.Exists(file));
            // A suffixed call such as W1QE/MM is looked up under its root W1QE. The cached root
            // file is then not served, and notForLocation is set.
            Assert.Equal(call != root, notForLocation);
            if (served)
            {
                Assert.Equal(file, path);
                Assert.Equal("JOHN", Qrz.Query(doc, nsmgr, "fname"));
                Assert.Equal("FN31pr", Qrz.Query(doc, nsmgr, "grid"));
                // Query gives null for an element missing from the cached record.
                Assert.Null(Qrz.Query(doc, nsmgr, "lon"));
            }
        }
        finally
        {
            Settings.Default.EnableQrz = enableQrz;
            // The folder is deleted recursively together with the nested cache file.
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void PasswordIsStoredEncryptedAndReadBack()
    {
        string stored = Settings.Default.QrzPassword;
        try
        {
            // The key is set first so the test can show that assigning a password clears it.
            Qrz.SessionKey = "old";
            Qrz.Pass = "s3cr3t pass";

            Assert.Null(Qrz.SessionKey);
            Assert.NotEqual("", Settings.Default.QrzPassword);
            // The stored setting is non-empty and does not hold the plain text, yet Pass gives the
            // original back.
            Assert.DoesNotContain("s3cr3t", Settings.Default.QrzPassword);
            Assert.Equal("s3cr3t pass", Qrz.Pass);

            Settings.Default.QrzPassword = "";
            // An empty stored password reads back as an empty string.
            Assert.Equal("", Qrz.Pass);
        }
        finally
        {
            Settings.Default.QrzPassword = stored;
        }
    }
}
