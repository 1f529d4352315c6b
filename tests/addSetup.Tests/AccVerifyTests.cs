/*
 * Unit tests for the AccVerify helpers: scrambling must round-trip, bad or unsigned keys must
 * fail, the log must name the outcome without echoing the key, and the signed text must change
 * with each part.
 */
using System.IO;
using System.Text;
using addUtil;
using Xunit;

namespace addSetup.Tests
{
  public class AccVerifyTests
  {
    private const string Product = "Addin Manager (c) 2010 by RalveVo";

    [Fact]
    public void ScrambleRoundTrips()
    {
      string strKey = "G123 4567 ABCD EFGH JKMN";
      string strScrambled = AccVerify.StrScramble(strKey);
      // Every character is XORed with a value from 0x10 to 0x1F, never zero, so no character maps
      // to itself.
      Assert.NotEqual(strKey, strScrambled);
      Assert.Equal(strKey, AccVerify.StrUnscramble(strScrambled));
    }

    /// <summary>
    /// The last case parses, so its refusal comes from the RSA comparison, not from DecodeKey.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("G123 4567")] // short
    [InlineData("G123 4567 ABCD EFGH JKMN P")] // long
    [InlineData("1123 4567 ABCD EFGH JKMN")] // another version letter
    [InlineData("G123 4567 ABCD EFGH JKM0")] // 0 is not Base32
    [InlineData("G123 4567 ABCD EFGH JKMN")] // well-formed, wrong
    public void VerifyLicenseKeyRefuses(string strKey)
    {
      // Verification compares against the modulus that RsaInit loads.
      AccVerify.RsaInit();
      Assert.False(AccVerify.VerifyLicenseKey(AccVerify.StrLicenseSrc("Test User", Product, "works"), strKey, null));
    }

    [Fact]
    public void VerifyLicenseKeyLogsOutcomeWithoutKey()
    {
      AccVerify.RsaInit();
      MemoryStream stream = new MemoryStream();
      using (StreamWriter log = new StreamWriter(stream))
        AccVerify.VerifyLicenseKey(AccVerify.StrLicenseSrc("Test User", Product, "works"), "G123 4567 ABCD EFGH JKMN", log);
      string strLog = Encoding.UTF8.GetString(stream.ToArray());
      Assert.Contains("signature mismatch", strLog);
      // JKMN ends the key, so its absence shows the key text stays out of the log.
      Assert.DoesNotContain("JKMN", strLog);
    }

    [Fact]
    public void LicenseSrcDependsOnEachPart()
    {
      string strSrc = AccVerify.StrLicenseSrc("Test User", Product, "works");
      Assert.NotEqual(strSrc, AccVerify.StrLicenseSrc("Other User", Product, "works"));
      Assert.NotEqual(strSrc, AccVerify.StrLicenseSrc("Test User", "Other product", "works"));
      Assert.NotEqual(strSrc, AccVerify.StrLicenseSrc("Test User", Product, "sheet"));
    }
  }
}
