/*
 * Checks, in process, how Localization picks strings by language and region and sets a form's
 * right-to-left mode, and how CommandLineParser reads the launch link. The assembly attribute
 * turns off parallel runs. This matters because Localization.Instance and CommandLineParser keep
 * static state, and the end-to-end tests share registry keys and files.
 */
using System.Windows.Forms;
using HPWPD.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void LocalizationPicksTheLanguagesVariantAndFallsBackToEnglish()
        {
            // The region chooses the variant: pt with br gives one Portuguese text, PT with PT
            // another, so the language matches in any case.
            Localization.Instance.Initialize("pt", "br");
            Assert.Equal("Cancelar", Localization.Instance.GetTranslationFromKey("Cancel"));
            Assert.Equal("Detectando os dispositivos deste computador...", Localization.Instance.GetTranslationFromKey("Detecting"));
            Localization.Instance.Initialize("PT", "PT");
            Assert.Equal("A detetar os dispositivos deste computador...", Localization.Instance.GetTranslationFromKey("Detecting"));
            // An unknown language, or fr here, falls back to English, and a key with no entry
            // comes back unchanged.
            Localization.Instance.Initialize("xx", "us");
            Assert.Equal("Device Detection", Localization.Instance.GetTranslationFromKey("Title"));
            Localization.Instance.Initialize("fr", "fr");
            Assert.Equal("Device Detection", Localization.Instance.GetTranslationFromKey("Title"));
            Assert.Equal("NoSuchKey", Localization.Instance.GetTranslationFromKey("NoSuchKey"));
        }

        [Theory]
        [InlineData("ar", RightToLeft.Yes)]
        [InlineData("he", RightToLeft.Yes)]
        [InlineData("en", RightToLeft.No)]
        public void OnlyArabicAndHebrewTurnTheWindowRightToLeft(string language, RightToLeft expected)
        {
            // The region is empty, so only the language decides the mode.
            Localization.Instance.Initialize(language, string.Empty);
            using (Form window = new Form())
            {
                Localization.Instance.SetRTLMode(window);
                Assert.Equal(expected, window.RightToLeft);
                // RightToLeftLayout is on exactly when RightToLeft is Yes.
                Assert.Equal(expected == RightToLeft.Yes, window.RightToLeftLayout);
            }
        }

        [Fact]
        public void CommandLineParserReadsTheLaunchLink()
        {
            // The link is split over two arguments and both parts are read; names match in any
            // case, %20 becomes a space, and TRUE counts as true.
            CommandLineParser.Parse(new[] { "hpwpd:?sessionid=S%201&Source=web&Context=c1&TIMEOUT=45", "CC=us&LC=en-us&Refresh=TRUE&Protocol=2" });
            Assert.Equal(new object[] { "S 1", "web", "c1", 45, "us", "en-us", true, false },
                new object[] { CommandLineParser.SessionId, CommandLineParser.Source, CommandLineParser.Context, CommandLineParser.Timeout,
                    CommandLineParser.CC, CommandLineParser.LC, CommandLineParser.Refresh, CommandLineParser.ProtocolIsOld });

            // A non-numeric Timeout gives 0, Refresh=yes gives false, absent fields become empty
            // strings, and Protocol=1 counts as old.
            CommandLineParser.Parse(new[] { "hpwpd:?Timeout=soon&Refresh=yes&Protocol=1" });
            Assert.Equal(new object[] { "", "", "", 0, "", "", false, true },
                new object[] { CommandLineParser.SessionId, CommandLineParser.Source, CommandLineParser.Context, CommandLineParser.Timeout,
                    CommandLineParser.CC, CommandLineParser.LC, CommandLineParser.Refresh, CommandLineParser.ProtocolIsOld });
            CommandLineParser.Parse(new[] { "hpwpd:?LC=en" });
            // A link with no Protocol at all also counts as old.
            Assert.True(CommandLineParser.ProtocolIsOld);
        }
    }
}
