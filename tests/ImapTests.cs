using Jaltevo.PhotoBooth.WinForm.Properties;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Jaltevo.PhotoBooth.WinForm.Tests
{
    /// <summary>
    /// Runs against the local IMAPS server that stubs/imap-server.sh starts with App.config's defaults.
    /// </summary>
    public class ImapTests
    {
        /// <summary>
        /// Connects with the App.config settings, empties the Inbox and appends the given mails
        /// with their flags; the caller disposes the returned client.
        /// </summary>
        static ImapClient EmptyInbox(params (MimeMessage mail, MessageFlags flags)[] mails)
        {
            var client = new ImapClient();
            client.Connect(Settings.Default.ImapHost, Settings.Default.ImapPort, SecureSocketOptions.SslOnConnect);
            client.Authenticate(Settings.Default.ImapUsername, Settings.Default.ImapPassword);
            client.Inbox.Open(FolderAccess.ReadWrite);
            // IMAP removes mail in two steps: flagging it Deleted leaves it in place until
            // Expunge.
            client.Inbox.AddFlags(client.Inbox.Search(SearchQuery.All), MessageFlags.Deleted, true);
            client.Inbox.Expunge();
            foreach (var m in mails)
                client.Inbox.Append(m.mail, m.flags);
            return client;
        }

        [Fact]
        public void AttachmentsOfUnreadMailAreSavedAndTheMailIsMarkedRead()
        {
            var dir = TestFiles.NewFolder();
            byte[] a = { 1, 2, 3 }, b = { 4, 5 }, c = { 6 };
            using (var client = EmptyInbox(
                (TestFiles.Mail("Alice", ("a.jpg", a), ("b.png", b)), MessageFlags.None),
                (TestFiles.Mail("Bob", ("c.jpg", c)), MessageFlags.None),
                (TestFiles.Mail("Carol", ("old.jpg", c)), MessageFlags.Seen),
                (TestFiles.Mail("Dave"), MessageFlags.None)))
            {
                var downloader = new ImapMessageDownloader(dir);

                var saved = downloader.GetAttachments().OrderBy(t => Path.GetFileName(t.Item1)).ToList();

                Assert.Equal(new[] { "Alice", "Alice", "Bob" }, saved.Select(t => t.Item2));
                Assert.Equal(new[] { a, b, c }, saved.Select(t => File.ReadAllBytes(t.Item1)));
                Assert.All(saved, t => Assert.Equal(dir, Path.GetDirectoryName(t.Item1)));
                // Each saved name keeps the attachment's stem before a dot, though the rest of the
                // name differs.
                Assert.Equal(new[] { "a.", "b.", "c." }, saved.Select(t => Path.GetFileName(t.Item1).Substring(0, 2)));
                Assert.All(saved, t => Assert.Equal(new DateTime(2026, 6, 1), t.Item3));
                client.Inbox.Check();
                Assert.Empty(client.Inbox.Search(SearchQuery.NotSeen));
                // The downloader marked the mails read, so a second pass finds nothing.
                Assert.Empty(downloader.GetAttachments());
            }
        }

        [Fact]
        public void ANewPhotoIsCaptionedAndShownBeforeThePhotosInRotation()
        {
            var dir = TestFiles.NewFolder();
            TestFiles.Photo(Path.Combine(dir, "Modified", "old.jpg"), 100, 60);
            var photo = File.ReadAllBytes(TestFiles.Photo(Path.Combine(TestFiles.NewFolder(), "new.jpg"), 150, 60));
            // Only the mail left in the Inbox matters here, so the client is disposed at once.
            EmptyInbox((TestFiles.Mail("Eve", ("broken.jpg", new byte[] { 65 }), ("new.jpg", photo), ("notes.txt", new byte[] { 65 })), MessageFlags.None)).Dispose();
            var shown = new List<(Size size, int interval)>();
            // Downloading every second lets the new mail arrive within the first few pictures.
            var show = PhotoShowTests.Show(dir, shown, downloadSeconds: 1, showPhotosSeconds: 2);
            var log = new List<string>();
            show.LogStatus = log.Add;

            show.ShowForm(true);
            TestFiles.Pump(() => shown.Count >= 3);
            show.CloseForm();

            // The unreadable photo is logged; first the new photo, then the rotation, which holds it too.
            Assert.Single(log);
            // The new photo shows before any photo of the rotation.
            Assert.Equal(150, shown[0].size.Width);
            Assert.Equal(new[] { 100, 150 }, shown.Take(3).Select(p => p.size.Width).Distinct().OrderBy(w => w));
            var modified = Directory.GetFiles(Path.Combine(dir, "Modified")).Select(Path.GetFileName).OrderBy(n => n).ToList();
            Assert.Equal(2, modified.Count);
            Assert.StartsWith("new.", modified[0]);
            Assert.EndsWith(".jpg", modified[0]);
        }

        [Fact]
        public void AFailedFetchIsLoggedAndTheShowGoesOn()
        {
            var dir = TestFiles.NewFolder();
            TestFiles.Photo(Path.Combine(dir, "Modified", "a.jpg"), 100, 60);
            TestFiles.Photo(Path.Combine(dir, "Modified", "b.jpg"), 110, 60);
            var shown = new List<(Size size, int interval)>();
            var show = PhotoShowTests.Show(dir, shown, downloadSeconds: 1);
            ((ImapMessageDownloader)show.Downloader).Port = 1;
            var log = new List<string>();
            show.LogStatus = log.Add;

            show.ShowForm(true);
            TestFiles.Pump(() => log.Count >= 2 && shown.Count >= 3);
            show.CloseForm();

            Assert.True(log.Count >= 2, "each failed fetch is logged");
            Assert.True(shown.Count >= 3, "the photos go on turning");
        }
    }
}
