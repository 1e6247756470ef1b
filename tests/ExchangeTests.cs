/*
 * Checks ExchangeMessageDownloader.GetAttachments on per-test mailbox folders: saved attachments
 * get distinct names and carry sender and send time, handled mails move from Inbox to Done, and a
 * mailbox without Done throws.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Jaltevo.PhotoBooth.WinForm.Tests
{
    /// <summary>
    /// Runs through the Exchange stand-in of stubs/, whose mailbox is a folder laid out by each test.
    /// </summary>
    public class ExchangeTests
    {
        static ExchangeMessageDownloader Downloader(string dir, string mailbox)
        {
            // Status messages go to an empty handler; the service URL then points at the test's
            // mailbox folder.
            var downloader = new ExchangeMessageDownloader(dir) { LogStatus = s => { } };
            downloader.Service.Url = new Uri(mailbox);
            return downloader;
        }

        [Fact]
        public void FileAttachmentsAreSavedAndEveryMailIsMovedToDone()
        {
            var dir = TestFiles.NewFolder();
            var mailbox = TestFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(mailbox, "Inbox"));
            Directory.CreateDirectory(Path.Combine(mailbox, "Done"));
            byte[] a = { 1, 2, 3 }, b = { 4, 5 };
            // Both attachments share one file name with different bytes, so the saved names must
            // differ; Bob's mail has none but must still be moved.
            TestFiles.Mail("Alice", ("cake.jpg", a), ("cake.jpg", b)).WriteTo(Path.Combine(mailbox, "Inbox", "1.eml"));
            TestFiles.Mail("Bob").WriteTo(Path.Combine(mailbox, "Inbox", "2.eml"));
            var downloader = Downloader(dir, mailbox);

            var saved = downloader.GetAttachments().ToList();

            Assert.Equal(new[] { a, b }, saved.Select(t => File.ReadAllBytes(t.Item1)));
            Assert.NotEqual(saved[0].Item1, saved[1].Item1);
            // A saved name is the original stem, a dot, 36 hex digits and hyphens as a Guid
            // prints, then the extension.
            Assert.All(saved, t => Assert.Matches(@"^cake\.[0-9a-f-]{36}\.jpg$", Path.GetFileName(t.Item1)));
            Assert.All(saved, t => Assert.Equal(dir, Path.GetDirectoryName(t.Item1)));
            Assert.All(saved, t => Assert.Equal("Alice", t.Item2));
            // TestFiles.Mail dates each mail 14:30 at UTC+2; the expected value is that instant in
            // local time.
            Assert.All(saved, t => Assert.Equal(new DateTimeOffset(2026, 6, 1, 14, 30, 0, TimeSpan.FromHours(2)).LocalDateTime, t.Item3));
            Assert.Empty(Directory.GetFiles(Path.Combine(mailbox, "Inbox")));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(mailbox, "Done")).Length);
            // A second run sees an empty Inbox and yields nothing.
            Assert.Empty(downloader.GetAttachments());
        }

        [Fact]
        public void MailWithoutADoneFolderIsAnError()
        {
            var mailbox = TestFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(mailbox, "Inbox"));
            Directory.CreateDirectory(Path.Combine(mailbox, "Archive"));
            TestFiles.Mail("Alice", ("cake.jpg", new byte[] { 1 })).WriteTo(Path.Combine(mailbox, "Inbox", "1.eml"));

            var error = Assert.Throws<Exception>(() => Downloader(TestFiles.NewFolder(), mailbox).GetAttachments());

            Assert.Equal("Cannot find 'Done' Exchange folder...", error.Message);
            // The mail is still in the Inbox, so the error came before any move.
            Assert.Single(Directory.GetFiles(Path.Combine(mailbox, "Inbox")));
        }
    }
}
