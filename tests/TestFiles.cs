using MimeKit;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Every test that shows a window pumps the one message loop of its thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jaltevo.PhotoBooth.WinForm.Tests
{
    static class TestFiles
    {
        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "photobooth-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Writes a white picture; with orientation6 the JPEG gets a little-endian EXIF block whose
        /// orientation tag says the camera was turned, so the upright picture is height x width.
        /// </summary>
        public static string Photo(string path, int width, int height, bool orientation6 = false)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.White);
                bitmap.Save(ms, path.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
                var bytes = ms.ToArray();
                if (orientation6)
                {
                    byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                        (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0 };
                    bytes = bytes.Take(2).Concat(exif).Concat(bytes.Skip(2)).ToArray();
                }
                File.WriteAllBytes(path, bytes);
            }
            return path;
        }

        public static MimeMessage Mail(string sender, params (string name, byte[] data)[] files)
        {
            var body = new BodyBuilder { TextBody = "Bonjour" };
            foreach (var file in files)
                body.Attachments.Add(file.name, file.data);
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(sender, sender.ToLower() + "@example.org"));
            message.To.Add(new MailboxAddress("Photo Booth", "photobooth@localhost"));
            message.Subject = "Photos";
            message.Date = new DateTimeOffset(2026, 6, 1, 14, 30, 0, TimeSpan.FromHours(2));
            message.Body = body.ToMessageBody();
            return message;
        }

        /// <summary>
        /// Runs the show's message loop until done() holds, for at most the given seconds.
        /// </summary>
        public static void Pump(Func<bool> done, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
