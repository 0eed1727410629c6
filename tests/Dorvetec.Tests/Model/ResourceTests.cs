extern alias DorvetecApp;

using System.Drawing;
using DorvetecApp::App.Resources;
using DorvetecApp::App.Support2;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class ResourceTests
    {
        [Fact]
        public void Texts_and_images_come_back_from_the_Apps_embedded_resources()
        {
            // A time zone choice with no zone shows the localized "use the current device time zone" text.
            Assert.False(string.IsNullOrEmpty(new TimeZoneItem().ToString()));

            // The splash screen's logo: a Bitmap read through the preserialized resource reader.
            Bitmap logo = ImageResources.DorvetecSplashLogo();
            Assert.NotNull(logo);
            Assert.True(logo.Width > 0);
        }
    }
}
