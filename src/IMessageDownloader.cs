/*
 * Supplies attachments as tuples of file path, caption name and DateTime.
 */
using System;
using System.Collections.Generic;
namespace Jaltevo.PhotoBooth.WinForm
{
    interface IMessageDownloader
    {
        IEnumerable<Tuple<string, string, DateTime>> GetAttachments();
    }
}
