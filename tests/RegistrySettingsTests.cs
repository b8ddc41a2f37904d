/*
 * Exercises the registry-backed settings for display image size, language and launch mode through
 * RegistryControlForVBAdminTools. xUnit builds a new instance for each test and disposes it
 * afterwards. The field initializer therefore snapshots the three touched values before each test,
 * and Dispose writes them back or deletes them.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Selnevel.Common.Tools;
using Xunit;
using Reg = Selnevel.Common.Tools.RegistryControlForVBAdminTools;

namespace Selnevel.Tests
{
    // Through the real registry helper (Mono keeps the registry in files); the values the tests
    // touch are put back as they were.
    public class RegistrySettingsTests : IDisposable
    {
        /// <summary>
        /// Every value a test writes must be listed here, or Dispose will not put it back.
        /// </summary>
        private static readonly string[] Names = { "DisplayStatusAdminTool", "LangMode", "LaunchMode" };
        /// <summary>
        /// A null entry means the value did not exist before the test.
        /// </summary>
        private readonly object[] saved = Names.Select(Reg.ReadRegistryValue).ToArray();

        public void Dispose()
        {
            for (int i = 0; i < Names.Length; i++)
            {
                // An absent value is deleted again. Otherwise it is rewritten as a DWord for an
                // int or as a String for anything else.
                if (saved[i] == null)
                    Reg.DeleteRegistryValue(Names[i]);
                else
                    Reg.WriteRegistryValue(Names[i], saved[i], saved[i] is int ? RegistryValueKind.DWord : RegistryValueKind.String);
            }
        }

        [Fact]
        public void StoresTheLargeDisplaySizeAndGivesItsReceiveSize()
        {
            // The large display size is 960x540. With HD720 video it receives 640x360.
            ImageSizeForVBAdminTools.SetDisplayImageSize(new Size(960, 540));
            Size display = ImageSizeForVBAdminTools.GetDisplayImageSize();
            Assert.Equal(new Size(960, 540), display);
            Assert.Equal(new Size(640, 360), ImageSizeForVBAdminTools.GetRecvImageSize(display, ImageSizeForVBAdminTools.VideoSeriesType.HD720));
        }

        [Fact]
        public void AnUnknownDisplaySizeIsStoredAsTheSmallOne()
        {
            // Writing the large size first makes sure the second call really overwrites the stored
            // value, as the text "480x270".
            ImageSizeForVBAdminTools.SetDisplayImageSize(new Size(960, 540));
            ImageSizeForVBAdminTools.SetDisplayImageSize(new Size(800, 600));
            Assert.Equal("480x270", Reg.ReadRegistryValue("DisplayStatusAdminTool"));
        }

        // Anything but the large size, malformed text included, reads as the small size.
        [Theory]
        [InlineData("960x")]
        [InlineData("nine x five")]
        [InlineData("800x600")]
        [InlineData(960)]
        public void AStoredValueOtherThanTheLargeSizeReadsAsSmall(object stored)
        {
            // Even 960 stored as a DWord reads as the small size.
            Reg.WriteRegistryValue("DisplayStatusAdminTool", stored, stored is int ? RegistryValueKind.DWord : RegistryValueKind.String);
            Assert.Equal(new Size(480, 270), ImageSizeForVBAdminTools.GetDisplayImageSize());
        }

        [Theory]
        [InlineData(480, ImageSizeForVBAdminTools.VideoSeriesType.FullHD, 480, 270)]
        [InlineData(960, ImageSizeForVBAdminTools.VideoSeriesType.FullHD, 960, 540)]
        [InlineData(480, ImageSizeForVBAdminTools.VideoSeriesType.HD720, 320, 180)]
        [InlineData(960, ImageSizeForVBAdminTools.VideoSeriesType.QUAD_VGA, 640, 480)]
        public void ReceiveSizeFollowsDisplaySizeAndSeries(int displayWidth, ImageSizeForVBAdminTools.VideoSeriesType series, int width, int height)
        {
            // Height is width * 9 / 16, so 480 gives 270 and 960 gives 540. The receive size then
            // depends on the series, for example 320x180 for small HD720 and 640x480 for large
            // QUAD_VGA.
            var display = new Size(displayWidth, displayWidth * 9 / 16);
            Assert.Equal(new Size(width, height), ImageSizeForVBAdminTools.GetRecvImageSize(display, series));
        }

        [Fact]
        public void StoresReadsAndClearsTheLanguage()
        {
            LanguageModeOnRegistry.SetLanguageData("fr");
            Assert.Equal("fr", LanguageModeOnRegistry.GetLanguageData());
            LanguageModeOnRegistry.ClearLanguageData();
            Assert.Equal("", LanguageModeOnRegistry.GetLanguageData());
        }

        [Fact]
        public void AnEmptyLanguageIsIgnoredAndANonTextValueReadsAsEmpty()
        {
            LanguageModeOnRegistry.SetLanguageData("de");
            // An empty language leaves the stored "de" in place instead of clearing it.
            LanguageModeOnRegistry.SetLanguageData("");
            Assert.Equal("de", LanguageModeOnRegistry.GetLanguageData());
            // A DWord under LangMode reads as "", not as its number.
            Reg.WriteRegistryValue("LangMode", 3, RegistryValueKind.DWord);
            Assert.Equal("", LanguageModeOnRegistry.GetLanguageData());
        }

        // Only a defined number is taken; a missing, undefined or text value gives Normal.
        [Theory]
        [InlineData(1, LaunchModeOnRegistry.LaunchMode.MessageDebug)]
        [InlineData(null, LaunchModeOnRegistry.LaunchMode.Normal)]
        [InlineData(7, LaunchModeOnRegistry.LaunchMode.Normal)]
        [InlineData("1", LaunchModeOnRegistry.LaunchMode.Normal)]
        public void ReadsTheLaunchMode(object stored, LaunchModeOnRegistry.LaunchMode expected)
        {
            // A null row deletes the value so the missing case is read.
            if (stored == null)
                Reg.DeleteRegistryValue("LaunchMode");
            else
                Reg.WriteRegistryValue("LaunchMode", stored, stored is int ? RegistryValueKind.DWord : RegistryValueKind.String);
            Assert.Equal(expected, LaunchModeOnRegistry.GetLaunchMode());
        }
    }
}
