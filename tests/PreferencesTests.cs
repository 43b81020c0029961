/*
 * Tests the static Preferences store against a settings file in a fresh per-test folder. The
 * constructor points PreferenceDirectory at that folder. Because the store is static, its values
 * last between reads, and each test calls ReadXMLPrefs before asserting. Write builds the file as
 * output_config child elements, and WriteXMLPrefs followed by ReadXMLPrefs must round-trip the
 * values.
 */
using System;
using System.IO;
using ObsaDex.Snagit.ScreencastOutput;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The settings file rules that every output rests on.
    /// </summary>
    public class PreferencesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid());

        public PreferencesTests()
        {
            // PreferenceDirectory is static, so this is set again for every test instance before
            // any read or write.
            Preferences.PreferenceDirectory = _dir;
        }

        public void Dispose()
        {
            // The folder is created only by Write or by a save, so the deletion is guarded.
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        private void Write(string elements)
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, "ScreencastOutputSettings.xml"), "<output_config>" + elements + "</output_config>");
        }

        [Fact]
        public void MissingFileGivesDefaultsAndWrittenValuesReadBack()
        {
            // With no file at all, every value is expected to take its default.
            Preferences.ReadXMLPrefs();
            Assert.Equal(Preferences.ClipboardEnum.Url, Preferences.ClipboardType);
            Assert.False(Preferences.RememberMe);
            Assert.True(Preferences.ShowComments);
            Assert.Equal("", Preferences.Email);
            Assert.Equal(new Uri("http://screencast.com/redirect.ashx?target=resetpw"), Preferences.ForgotPassword);

            Preferences.Email = "me@example.org";
            Preferences.ClipboardType = Preferences.ClipboardEnum.Html;
            Preferences.RememberMe = true;
            Preferences.DefaultFolder = "Work";
            Preferences.WriteXMLPrefs();
            Preferences.ReadXMLPrefs();

            Assert.Equal("me@example.org", Preferences.Email);
            Assert.Equal(Preferences.ClipboardEnum.Html, Preferences.ClipboardType);
            Assert.True(Preferences.RememberMe);
            Assert.Equal("Work", Preferences.DefaultFolder);
        }

        [Fact]
        public void BadBooleanResetsEveryValueButUnknownClipboardOnlyItself()
        {
            // "yes" is not a valid boolean. The test expects the whole read to fall back to
            // defaults, so even the valid email becomes empty.
            Write("<email value=\"me@example.org\" /><remember_me value=\"yes\" />");
            Preferences.ReadXMLPrefs();
            Assert.Equal("", Preferences.Email);
            Assert.False(Preferences.RememberMe);

            // An unknown clipboard name resets only that value to Url. The email and remember_me
            // from the same file are still read.
            Write("<email value=\"me@example.org\" /><clipboard value=\"Bogus\" /><remember_me value=\"True\" />");
            Preferences.ReadXMLPrefs();
            Assert.Equal(Preferences.ClipboardEnum.Url, Preferences.ClipboardType);
            Assert.Equal("me@example.org", Preferences.Email);
            Assert.True(Preferences.RememberMe);
        }
    }
}
