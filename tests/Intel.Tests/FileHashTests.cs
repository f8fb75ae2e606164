/*
 * Checks that CalcSHA1 returns the SHA-1 digest of a file holding abc, as upper-case hex.
 */
using Intel;
using Xunit;

public class FileHashTests
{
    [Fact]
    public void CalcSHA1_GivesUpperCaseHexOfTheFile()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "abc");
        Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", FileHash.CalcSHA1(file));
        File.Delete(file);
    }
}
