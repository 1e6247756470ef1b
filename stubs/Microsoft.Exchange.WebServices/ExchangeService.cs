// Stand-in for the Exchange Web Services managed API: only the types and members that
// ExchangeMessageDownloader calls. No Exchange server can be had here, so the mailbox is a folder
// on this machine named by ExchangeService.Url (a file: URI): Inbox/ holds the Inbox's mails as
// .eml files, read with MimeKit, and every other direct subfolder is a top-level mail folder such
// as Done/. Credentials are taken and not checked.
using MimeKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2013 }

    public enum WellKnownFolderName { MsgFolderRoot, Inbox }

    public class WebCredentials
    {
        public WebCredentials(string username, string password) { }
    }

    public class ExchangeService
    {
        /// <summary>
        /// The requested version is dropped here, while the real service keeps it as
        /// RequestedServerVersion.
        /// </summary>
        public ExchangeService(ExchangeVersion requestedServerVersion) { }

        public WebCredentials Credentials { get; set; }
        public Uri Url { get; set; }

        internal string FolderPath(WellKnownFolderName name)
        {
            return name == WellKnownFolderName.Inbox ? Path.Combine(Url.LocalPath, "Inbox") : Url.LocalPath;
        }

        // Every .eml file is an email, so "Kind:email" keeps them all.
        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, string queryString, ItemView view)
        {
            var files = Directory.GetFiles(FolderPath(parentFolderName), "*.eml").OrderBy(f => f, StringComparer.Ordinal).ToList();
            return new FindItemsResults<Item>(files.Count, files.Take(view.PageSize).Select(f => new EmailMessage(f)).ToList<Item>());
        }
    }

    public abstract class PagedView
    {
        protected PagedView(int pageSize) { PageSize = pageSize; }
        public int PageSize { get; }
    }

    public class ItemView : PagedView
    {
        public ItemView(int pageSize) : base(pageSize) { }
    }

    public class FolderView : PagedView
    {
        public FolderView(int pageSize) : base(pageSize) { }
    }

    public class FindItemsResults<TItem>
    {
        internal FindItemsResults(int totalCount, IList<TItem> items)
        {
            TotalCount = totalCount;
            Items = new Collection<TItem>(items);
        }

        public int TotalCount { get; }
        public Collection<TItem> Items { get; }
    }

    public class FindFoldersResults : Collection<Folder>
    {
        internal FindFoldersResults(IList<Folder> folders) : base(folders) { }
    }

    // The stand-in always loads every property, so a property set only names what the caller wants.
    public class PropertyDefinitionBase { }

    public class PropertySet
    {
        public PropertySet(params PropertyDefinitionBase[] properties) { }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinitionBase Attachments = new PropertyDefinitionBase();
        public static readonly PropertyDefinitionBase DateTimeSent = new PropertyDefinitionBase();
    }

    public static class EmailMessageSchema
    {
        public static readonly PropertyDefinitionBase Sender = new PropertyDefinitionBase();
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinitionBase DisplayName = new PropertyDefinitionBase();
        public static readonly PropertyDefinitionBase ChildFolderCount = new PropertyDefinitionBase();
        public static readonly PropertyDefinitionBase FolderClass = new PropertyDefinitionBase();
        public static readonly PropertyDefinitionBase Id = new PropertyDefinitionBase();
    }

    public class Item
    {
        public string Subject { get; protected set; }
    }

    public class EmailMessage : Item
    {
        private readonly string path;

        internal EmailMessage(string path) { this.path = path; }

        internal EmailMessage(MimeMessage message) { Fill(message); }

        public EmailAddress Sender { get; private set; }
        public DateTime DateTimeSent { get; private set; }
        public List<Attachment> Attachments { get; } = new List<Attachment>();

        public void Load(PropertySet propertySet)
        {
            Fill(MimeMessage.Load(path));
        }

        private void Fill(MimeMessage message)
        {
            Subject = message.Subject;
            var from = message.From.Mailboxes.FirstOrDefault();
            Sender = from == null ? null : new EmailAddress(String.IsNullOrEmpty(from.Name) ? from.Address : from.Name, from.Address);
            DateTimeSent = message.Date.LocalDateTime;
            Attachments.Clear();
            foreach (var part in message.BodyParts)
            {
                if (part is MessagePart item && part.IsAttachment)
                    Attachments.Add(new ItemAttachment(item));
                else if (part is MimePart file && (part.IsAttachment || file.FileName != null))
                    Attachments.Add(new FileAttachment(file));
            }
        }

        // The mail's file goes into the folder; a file of the same name already there keeps its place.
        public Item Move(FolderId destinationFolderId)
        {
            var destination = Path.Combine(destinationFolderId.Path, Path.GetFileName(path));
            if (File.Exists(destination))
                destination = Path.Combine(destinationFolderId.Path, Guid.NewGuid() + "." + Path.GetFileName(path));
            File.Move(path, destination);
            return new EmailMessage(destination);
        }
    }

    public class EmailAddress
    {
        private readonly string address;

        internal EmailAddress(string name, string address)
        {
            Name = name;
            this.address = address;
        }

        public string Name { get; }

        public override string ToString()
        {
            return $"{Name} <{address}>";
        }
    }

    public abstract class Attachment { }

    public class FileAttachment : Attachment
    {
        private readonly MimePart part;

        internal FileAttachment(MimePart part)
        {
            this.part = part;
            Name = part.FileName;
        }

        public string Name { get; }

        // The whole mail was read by EmailMessage.Load, so there is nothing more to fetch.
        public void Load() { }

        public void Load(Stream stream)
        {
            part.Content.DecodeTo(stream);
        }
    }

    public class ItemAttachment : Attachment
    {
        private readonly MessagePart part;

        internal ItemAttachment(MessagePart part) { this.part = part; }

        public Item Item { get; private set; }

        public void Load()
        {
            Item = new EmailMessage(part.Message);
        }
    }

    public class FolderId
    {
        internal FolderId(string path) { Path = path; }

        internal string Path { get; }
    }

    public class Folder
    {
        private readonly string path;

        private Folder(string path)
        {
            this.path = path;
            Id = new FolderId(path);
            DisplayName = System.IO.Path.GetFileName(path);
        }

        public FolderId Id { get; }
        public string DisplayName { get; }
        public int ChildFolderCount { get; private set; }

        /// <summary>
        /// Binding makes no request and does not check that the folder exists, unlike the real
        /// Folder.Bind, which fetches the folder from the server.
        /// </summary>
        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return new Folder(service.FolderPath(name));
        }

        public void Load(PropertySet propertySet)
        {
            ChildFolderCount = Directory.GetDirectories(path).Length;
        }

        public FindFoldersResults FindFolders(FolderView view)
        {
            return new FindFoldersResults(Directory.GetDirectories(path).OrderBy(d => d, StringComparer.Ordinal)
                .Take(view.PageSize).Select(d => new Folder(d)).ToList());
        }
    }
}
