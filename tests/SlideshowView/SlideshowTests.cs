using System.Collections.Generic;
using Nokia.NokiaPhotos.Slideshow;
using Xunit;

namespace NokiaPhotos.Tests.SlideshowView
{
    /// <summary>
    /// Slide show (027 MainWindow.SlideShow and its OnIdle pump) through the slideshow view of 034:
    /// the window plays once shown, and the pump stops once the main window destroys it.
    /// </summary>
    public class SlideshowTests
    {
        [Fact]
        public void ShownSlideshowKeepsThePumpGoingUntilItsWindowIsDestroyed()
        {
            using (Slideshow show = new Slideshow())
            {
                show.Init(new List<string> { "{A}", "{B}", "{C}" }, null, false, "{B}", false);
                Assert.False(show.OnIdle());

                show.ShowWindow();
                Assert.True(show.OnIdle());

                show.Destroy();
                Assert.False(show.OnIdle());
            }
        }
    }
}
