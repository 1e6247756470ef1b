using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Jaltevo.PhotoBooth.WinForm.Tests
{
    public class PhotoShowTests
    {
        /// <summary>
        /// A show of the photo folder with no download due, which records the size of every picture
        /// it shows with the interval it is shown for.
        /// </summary>
        internal static PhotoShow Show(string dir, List<(Size size, int interval)> shown, int pubEachXPhotos = 3, int downloadSeconds = 3600, int showPhotosSeconds = 1)
        {
            // The pub folder sits inside the photo folder, and pub pictures show for 2 seconds,
            // read by the interval checks as 2000 ms.
            var show = new PhotoShow(dir, Path.Combine(dir, "Pub"), pubEachXPhotos, new ImapMessageDownloader(dir), downloadSeconds, showPhotosSeconds, 2);
            // The timer's interval is read as the picture changes, so it records how long that
            // picture is set to stay.
            show.MainForm.BackgroundImageChanged += (s, e) => shown.Add((show.MainForm.BackgroundImage.Size, show.ShowPhotosTimer.Interval));
            return show;
        }

        [Fact]
        public void ShowFormCoversTheChosenScreenWithoutBorderAndCloseFormClosesIt()
        {
            var show = Show(TestFiles.NewFolder(), new List<(Size, int)>());
            show.ShowForm(false);
            TestFiles.Pump(() => false, 1);

            Assert.True(show.MainForm.Visible);
            Assert.Equal(FormBorderStyle.None, show.MainForm.FormBorderStyle);
            // ShowForm(false) takes the last screen of Screen.AllScreens.
            Assert.Equal(Screen.AllScreens.Last().Bounds, show.MainForm.Bounds);
            Assert.Equal(Color.Black, show.MainForm.BackColor);
            Assert.True(show.DownloadPhotosTimer.Enabled && show.ShowPhotosTimer.Enabled);

            show.CloseForm();
            Assert.False(show.MainForm.Visible);
            Assert.False(show.DownloadPhotosTimer.Enabled || show.ShowPhotosTimer.Enabled);
        }

        [Fact]
        public void PhotosOfModifiedAreReloadedAndShownInTurnUpright()
        {
            var dir = TestFiles.NewFolder();
            TestFiles.Photo(Path.Combine(dir, "Modified", "a.jpg"), 100, 60);
            TestFiles.Photo(Path.Combine(dir, "Modified", "b.png"), 120, 60);
            // With orientation 6 the 60x140 file shows as 140 wide and 60 high, so all three
            // photos share a height of 60.
            TestFiles.Photo(Path.Combine(dir, "Modified", "c.jpg"), 60, 140, orientation6: true);
            File.WriteAllText(Path.Combine(dir, "Modified", "notes.txt"), "not a photo");
            File.WriteAllText(Path.Combine(dir, "Modified", "broken.jpg"), "not a photo");
            var shown = new List<(Size size, int interval)>();
            var show = Show(dir, shown);
            var images = new List<Image>();
            show.MainForm.BackgroundImageChanged += (s, e) => images.Add(show.MainForm.BackgroundImage);

            show.ShowForm(true);
            TestFiles.Pump(() => shown.Count >= 4);
            show.CloseForm();

            // The two files that are not readable photos are skipped, leaving widths 100, 120 and
            // 140 in any order.
            Assert.Equal(new[] { 100, 120, 140 }, shown.Take(3).Select(p => p.size.Width).OrderBy(w => w));
            Assert.All(shown, p => Assert.Equal(60, p.size.Height));
            Assert.All(shown, p => Assert.Equal(1000, p.interval));
            // Three readable photos make one round, so the fourth picture is the first one again.
            Assert.Equal(shown[0], shown[3]);
            // An unreadable photo is passed over; each picture is released once the next one shows.
            Assert.All(images.Take(images.Count - 1), i => Assert.Throws<ArgumentException>(() => i.Width));
        }

        [Fact]
        public void SponsorPicturesComeBetweenThePhotosNeverTwiceInARow()
        {
            var dir = TestFiles.NewFolder();
            TestFiles.Photo(Path.Combine(dir, "Modified", "a.jpg"), 100, 60);
            TestFiles.Photo(Path.Combine(dir, "Modified", "b.jpg"), 110, 60);
            TestFiles.Photo(Path.Combine(dir, "Pub", "sponsor1.jpg"), 200, 60);
            TestFiles.Photo(Path.Combine(dir, "Pub", "sponsor2.jpg"), 210, 60);
            var shown = new List<(Size size, int interval)>();
            var show = Show(dir, shown, pubEachXPhotos: 2);

            show.ShowForm(true);
            TestFiles.Pump(() => shown.Count >= 7);
            show.CloseForm();

            // A sponsor picture, then two photos, and again; the sponsors take turns.
            var isPub = shown.Select(p => p.size.Width >= 200).ToList();
            // With pubEachXPhotos at 2 the cycle is one sponsor picture, then two photos, so
            // sponsors fall at 0, 3 and 6.
            Assert.Equal(new[] { true, false, false, true, false, false, true }, isPub.Take(7));
            Assert.All(shown.Where(p => p.size.Width >= 200), p => Assert.Equal(2000, p.interval));
            Assert.All(shown.Where(p => p.size.Width < 200), p => Assert.Equal(1000, p.interval));
            // The two sponsor pictures take turns: 0 and 3 differ, 0 and 6 match.
            Assert.NotEqual(shown[0].size, shown[3].size);
            Assert.Equal(shown[0].size, shown[6].size);
            // The two photos of one round are different photos.
            Assert.NotEqual(shown[1].size, shown[2].size);
        }

        [Fact]
        public void ModifyImageWritesBothCaptionsOnAnUprightCopyInModified()
        {
            var dir = TestFiles.NewFolder();
            var photo = TestFiles.Photo(Path.Combine(dir, "cake.jpg"), 300, 600, orientation6: true);

            var copy = PhotoShow.ModifyImage(photo, "Photo envoyée par Alice ", 2.5f, "Mariage");

            Assert.Equal(Path.Combine(dir, "Modified", "cake.jpg"), copy);
            using (var image = new Bitmap(copy))
            {
                // The 300x600 file with orientation 6 comes out upright as 600x300.
                Assert.Equal(new Size(600, 300), image.Size);
                // The copy is already upright, so the EXIF Orientation tag must be gone or a
                // viewer would turn it again.
                Assert.DoesNotContain(274, image.PropertyIdList);
                // Rows 270 to 299 are the bottom 30 of the 300-pixel height, and a pixel under 0.7
                // brightness counts as caption text.
                bool Marked(int left, int right) => Enumerable.Range(left, right - left)
                    .Any(x => Enumerable.Range(270, 30).Any(y => image.GetPixel(x, y).GetBrightness() < 0.7));
                Assert.True(Marked(0, 200), "event text at the bottom left");
                Assert.True(Marked(400, 600), "sender at the bottom right");
                // No dark pixel on row 100: the captions sit only at the bottom.
                Assert.DoesNotContain(Enumerable.Range(0, 600), x => image.GetPixel(x, 100).GetBrightness() < 0.7);
            }
        }
    }
}
