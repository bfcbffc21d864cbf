/*
 * Checks that Settings.decrypt returns exactly what Settings.encrypt was given, including the
 * empty string and text with = and ;, and that the cipher differs from the plain text.
 */
using Xunit;

namespace nsLocal
{
    /// <summary>
    /// The project file's protected password.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void decryptReturnsWhatEncryptProtected()
        {
            string cipher = Settings.encrypt("s3cret=;");
            Assert.NotEqual("s3cret=;", cipher);
            Assert.Equal("s3cret=;", Settings.decrypt(cipher));
            Assert.Equal("", Settings.decrypt(Settings.encrypt("")));
        }
    }
}
