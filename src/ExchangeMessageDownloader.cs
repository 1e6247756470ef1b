/*
 * Fetches email attachments from an Exchange inbox through the EWS managed API and saves each file
 * attachment into DirectoryPath under a unique name. It returns one (saved path, sender name, sent
 * time) tuple per saved file. The constructor configures the ExchangeService from application
 * settings. GetAttachments and GetAttachments_OLD both search the inbox, load each message's
 * attachments, write them to disk and then move messages into a folder named "Done", which
 * GetChildFolders looks up among the mailbox root's child folders. Progress text goes through
 * LogStatus, which starts as Console.WriteLine.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jaltevo.PhotoBooth.WinForm.Properties;

namespace Jaltevo.PhotoBooth.WinForm
{
    class ExchangeMessageDownloader : IMessageDownloader
    {
        public ExchangeService Service { get; set; }
        /// <summary>
        /// Receives every progress message; assign another delegate to send the output elsewhere
        /// than the console.
        /// </summary>
        public Action<String> LogStatus { get; set; }
        public string DirectoryPath { get; set; }

        /// <summary>
        /// The service is only configured here; requests to the server are made later by the
        /// methods that use it.
        /// </summary>
        public ExchangeMessageDownloader(string directoryPath)
        {
            this.LogStatus = Console.WriteLine;
            this.DirectoryPath = directoryPath;
            this.Service = new ExchangeService(ExchangeVersion.Exchange2013);
            this.Service.Credentials = new WebCredentials(Settings.Default.ExchangeServiceUsername, Settings.Default.ExchangeServicePassword);
            this.Service.Url = new Uri(Settings.Default.ExchangeServiceUrl);
        }

        /// <summary>
        /// Handles at most 30 inbox items per call. Each email message is moved to "Done" after its
        /// file attachments are written, even when it had none. The result is empty when the inbox
        /// has no matching items.
        /// </summary>
        public IEnumerable<Tuple<string, string, DateTime>> GetAttachments()
        {
            var results = new List<Tuple<string, string, DateTime>>();
            var view = new ItemView(30);
            // The "Kind:email" query string limits the search to email items.
            var findResults = Service.FindItems(WellKnownFolderName.Inbox, "Kind:email", view);
            // Returning here, before the folder lookup, means an empty inbox never throws for a
            // missing "Done" folder.
            if (findResults.TotalCount == 0)
            {
                LogStatus("Nothing found!");
                return results;
            }
            // Matches the display name exactly among the root's first 100 child folders;
            // FirstOrDefault gives null when none matches.
            var done = GetChildFolders().Where(f => f.DisplayName == "Done").Select(f => f.Id).FirstOrDefault();
			if (done==null) throw new Exception("Cannot find 'Done' Exchange folder...");
            foreach (var message in findResults.Items)
            {
                if (message is EmailMessage)
                {
                    var email = message as EmailMessage;
                    // The attachments collection, sender and sent time must be loaded before they
                    // are read below.
                    email.Load(new PropertySet(ItemSchema.Attachments, EmailMessageSchema.Sender, ItemSchema.DateTimeSent));
                    foreach (var a in email.Attachments)
                    {
                        LogStatus("Loadading a file attachment in a mail from  " + email.Sender);
                        // Only file attachments are written; any other attachment is skipped
                        // without logging.
                        if (a is FileAttachment)
                        {
                            var f = (a as FileAttachment);
                            f.Load();
                            LogStatus("Load a file attachment with a name = " + f.Name);
                            // For example, "photo.jpg" becomes "photo.<new guid>.jpg", so equal
                            // names from different mails never collide.
                            var path = Path.Combine(this.DirectoryPath,
                                Path.GetFileNameWithoutExtension(f.Name) + "." +
                                Guid.NewGuid() + Path.GetExtension(f.Name));
                            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate,
                                FileAccess.ReadWrite))
                            {
                                // This Load overload writes the attachment content into the open
                                // stream.
                                f.Load(fs);
                            }
                            // Each tuple holds the saved path, the sender's display name and the
                            // time the mail was sent.
                            results.Add(new Tuple<string, string, DateTime>(path, email.Sender.Name, email.DateTimeSent));
                        }
                        else
                        {
                            continue;
                        }
                    }
                    LogStatus("Moving mail...");
                    // Moving the message out of the inbox keeps the next call from finding it
                    // again.
                    email = email.Move(done) as EmailMessage;

                }
            }
            return results;
        }

        /// <summary>
        /// Reads only the first inbox item. Item attachments are loaded and their subject is
        /// logged, but they are not saved. The mail is moved only when at least one file was
        /// written and "Done" exists; otherwise it stays in the inbox and nothing reports why.
        /// </summary>
        public IEnumerable<Tuple<string, string, DateTime>> GetAttachments_OLD()
        {
            var results = new List<Tuple<string, string, DateTime>>();
            var view = new ItemView(1);
            var findResults = Service.FindItems(WellKnownFolderName.Inbox, "Kind:email", view);
            if (findResults.TotalCount == 0)
            {
                LogStatus("Nothing found!");
                return results;
            }
            var email = (findResults.Items[0] as EmailMessage);
            email.Load(new PropertySet(ItemSchema.Attachments, EmailMessageSchema.Sender, ItemSchema.DateTimeSent));
            foreach (var a in email.Attachments)
            {
                if (a is FileAttachment)
                {
                    var f = (a as FileAttachment);
                    LogStatus("Loadading a file attachment in a mail from  " + email.Sender);
                    f.Load();
                    LogStatus("Load a file attachment with a name = " + f.Name);
                    var path = Path.Combine(this.DirectoryPath, 
                        Path.GetFileNameWithoutExtension(f.Name) + "." + 
                        Guid.NewGuid() + Path.GetExtension(f.Name));
                    results.Add(new Tuple<string, string, DateTime>(path, 
                        email.Sender.Name, email.DateTimeSent));
                    LogStatus(path);
                    using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, 
                        FileAccess.ReadWrite))
                    {
                        f.Load(fs);
                    }
                }
                else 
                {
                    var f = (a as ItemAttachment);
                    f.Load();
                    LogStatus("Loaded an item attachment with Subject = " + f.Item.Subject);
                }
            }
            // A message with no saved file attachments is left in the inbox.
            if (results.Count > 0)
            {
                var done = GetChildFolders().Where(f => f.DisplayName == "Done").Select(f => f.Id).FirstOrDefault();
                if (done != null)
                {
                    LogStatus("Moving mail...");
                    email = email.Move(done) as EmailMessage;
                }
            }
            return results;
        }

        /// <summary>
        /// Binds to the mailbox's message folder root and returns up to 100 of its direct child
        /// folders.
        /// </summary>
        private FindFoldersResults GetChildFolders()
        {
            var rootFolder = Folder.Bind(Service, WellKnownFolderName.MsgFolderRoot);

            PropertySet properties = new PropertySet(
                FolderSchema.DisplayName,
                FolderSchema.ChildFolderCount,
                FolderSchema.FolderClass,
                FolderSchema.Id
                );

            rootFolder.Load(properties);

            // Caps the folder view at 100. For example, 250 child folders gives a view of 100 and
            // 7 gives 7.
            int resultsToReturn =
                rootFolder.ChildFolderCount <= 100 ?
                rootFolder.ChildFolderCount : 100;

            return rootFolder.FindFolders(
                new FolderView(resultsToReturn));
        }


    }
}
