/*
 * Reads the application settings, builds the mail downloader they name, and passes it with the
 * photo and pub folders and the three interval settings to a PhotoShow, whose window then takes
 * over.
 */
using System;
using Jaltevo.PhotoBooth.WinForm.Properties;

namespace Jaltevo.PhotoBooth.WinForm
{
    static class Program
    {
        /// <summary>
        /// Creates the downloader named by the settings and runs the show until its window closes.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var settings = Settings.Default;
            IMessageDownloader downloader;
            // The match is exact and case-sensitive, so any other value, including the default
            // "Imap", gives the IMAP downloader.
            if (settings.Downloader == "Exchange")
                downloader = new ExchangeMessageDownloader(settings.DirectoryPath);
            else
                downloader = new ImapMessageDownloader(settings.DirectoryPath);

            var show = new PhotoShow(settings.DirectoryPath, settings.PubDirectoryPath, settings.PubEachXPhotos, downloader,
                settings.DownloadPhotosIntervalSeconds, settings.ShowPhotosIntervalSeconds, settings.ShowPubPhotosIntervalSeconds);
            show.EventText = settings.EventText;
            show.RunForm(settings.FirstScreen);
        }
    }
}
