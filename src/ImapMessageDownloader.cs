/*
 * Downloads attachments from unread messages in an IMAP inbox using MailKit. Each named MIME part
 * is saved into DirectoryPath, and one (path, sender name, date) tuple is returned per file. The
 * constructor copies host, port and credentials from application settings. GetAttachments then
 * opens an SSL connection, reads the unread messages and marks each one Seen, so the next call
 * skips it.
 */
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jaltevo.PhotoBooth.WinForm.Properties;

namespace Jaltevo.PhotoBooth.WinForm
{
    class ImapMessageDownloader : IMessageDownloader
    {
        public string DirectoryPath { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }

        public ImapMessageDownloader(string directoryPath)
        {
            this.DirectoryPath = directoryPath;
            this.Username = Settings.Default.ImapUsername;
            this.Password = Settings.Default.ImapPassword;
            this.Port = Settings.Default.ImapPort;
            this.Host = Settings.Default.ImapHost;
        }


        /// <summary>
        /// Opens a new connection for every call; the client is disposed when the call ends.
        /// </summary>
        public IEnumerable<Tuple<string, string, DateTime>> GetAttachments()
        {
            var results = new List<Tuple<string, string, DateTime>>();
            using (var client = new ImapClient())
            {
                // SslOnConnect starts TLS immediately, so the port must be an implicit-TLS port.
                client.Connect(this.Host, this.Port, SecureSocketOptions.SslOnConnect);
                client.Authenticate(this.Username, this.Password);

                // Read-write access is needed for the Seen flags set below.
                client.Inbox.Open(FolderAccess.ReadWrite);

                var uids = client.Inbox.Search(SearchQuery.NotSeen);

                foreach (var uid in uids)
                {
                    var message = client.Inbox.GetMessage(uid);
                    // Display name of the first From address, or null when the message has no From
                    // address.
                    var from = message.From.FirstOrDefault()?.Name;
                    // Any MIME part with a file name counts as an attachment, whatever its
                    // disposition.
                    var attachments = message.BodyParts.OfType<MimePart>().Where(m => !String.IsNullOrEmpty(m.FileName));
                    foreach (var attachment in attachments)
                    {
                        // For example, "photo.jpg" in message UID 42 becomes "photo.42.<new
                        // guid>.jpg".
                        var destFilename = Path.Combine(this.DirectoryPath,
                        $"{Path.GetFileNameWithoutExtension(attachment.FileName)}.{uid.Id}.{Guid.NewGuid()}{Path.GetExtension(attachment.FileName)}");
                        using (FileStream fs = new FileStream(destFilename, FileMode.Create, FileAccess.Write))
                        {
                            // Writes the decoded content, with its transfer encoding removed.
                            attachment.Content.DecodeTo(fs);
                        }
                        // Only the calendar date is kept, so the time of day is zero.
                        results.Add(new Tuple<string, string, DateTime>(destFilename, from, message.Date.Date));
                    }
                    // Flags the message only after all its parts are saved. If saving throws, the
                    // message stays unread and is read again on the next call.
                    client.Inbox.AddFlags(uid, MessageFlags.Seen, true);
                }
                client.Disconnect(true);
            }
            return results;
        }
    }

}
