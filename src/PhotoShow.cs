/*
 * Runs a borderless full-screen slideshow fed by an IMessageDownloader, using two WinForms timers
 * whose handlers both run on the UI thread and so share the photo lists without locking. The
 * download timer pulls attachments with an image extension, stamps each with a caption and the
 * event text through ModifyImage, and queues the copies in NewPhotosToShow. The show timer
 * displays queued photos first, moving each into AllPhotosToShow, and otherwise cycles through
 * that list, slipping in a pub photo every PubEachXPhotos steps. PrepareForm must run before
 * StartForm; RunForm and ShowForm chain them for a blocking or a non-blocking host.
 */
using Jaltevo.PhotoBooth.WinForm.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Jaltevo.PhotoBooth.WinForm
{
    class PhotoShow
    {
        public Form MainForm { get; set; }
        public Timer DownloadPhotosTimer { get; set; }
        public Timer ShowPhotosTimer { get; set; }
        /// <summary>
        /// Paths of captioned copies not yet shown; ShowPhotos_Tick takes them oldest first and
        /// moves each into AllPhotosToShow.
        /// </summary>
        public List<string> NewPhotosToShow { get; set; }
        public List<string> AllPhotosToShow { get; set; }
        /// <summary>
        /// Advanced before use, so from its start value of 0 the first regular photo of the
        /// rotation is at index 1 when the list holds more than one.
        /// </summary>
        public int AllPhotosToShowIndex { get; set; }

        public List<string> PubPhotosToShow { get; set; }
        public int PubPhotosToShowIndex { get; set; }
        /// <summary>
        /// Used as a modulus in ShowPhotos_Tick, so zero throws DivideByZeroException once a photo
        /// is in the rotation.
        /// </summary>
        public int PubEachXPhotos { get; set; }
        /// <summary>
        /// Set after a pub photo so the next tick shows a regular one, because a pub tick leaves
        /// the index unchanged and the modulus test would pass again.
        /// </summary>
        public bool PubPhotoShownLastRoundtrip { get; set; }

        public string DirectoryPath { get; set; }
        public string PubDirectoryPath { get; set; }
        public int DownloadPhotosIntervalSeconds { get; set; }
        public int ShowPhotosIntervalSeconds { get; set; }
        public int ShowPubPhotosIntervalSeconds { get; set; }

        public string EventText { get; set; }
        public IMessageDownloader Downloader { get; set; }

        public Action<string> LogStatus { get; set; }

        private static readonly string[] allowedExtensions = { ".JPG", ".PNG", ".JPEG"};

        public PhotoShow(string directoryPath, string pubDirectoryPath, int pubEachXPhotos, IMessageDownloader downloader, int downloadPhotosIntervalSeconds, int showPhotosIntervalSeconds, int showPubPhotosIntervalSeconds)
        {
            LogStatus = Console.WriteLine;
            this.DirectoryPath = directoryPath;
            this.PubDirectoryPath = pubDirectoryPath;
            this.PubEachXPhotos = pubEachXPhotos;
            this.MainForm = new Form();
            this.DownloadPhotosTimer = new Timer();
            this.ShowPhotosTimer = new Timer();
            this.NewPhotosToShow = new List<string>();
            this.AllPhotosToShow = new List<string>();
            this.PubPhotosToShow = new List<string>();

            this.DownloadPhotosIntervalSeconds = downloadPhotosIntervalSeconds;
            this.ShowPhotosIntervalSeconds = showPhotosIntervalSeconds;
            this.ShowPubPhotosIntervalSeconds = showPubPhotosIntervalSeconds;

            this.Downloader = downloader;
            // Creating the folders first lets the enumerations below run on a first start;
            // CreateDirectory does nothing for a folder already present.
            Directory.CreateDirectory(directoryPath);
            Directory.CreateDirectory(Path.Combine(directoryPath, "Modified"));

            // The photos of every type that downloads accept are reloaded at startup.
            AllPhotosToShow.AddRange(Directory.EnumerateFiles(Path.Combine(directoryPath, "Modified")).Where(img => allowedExtensions.Contains(Path.GetExtension(img).ToUpper())));            

            Directory.CreateDirectory(pubDirectoryPath);
            // Pub photos are limited to .jpg, matched without regard to case, while regular photos
            // also accept .png and .jpeg.
            PubPhotosToShow.AddRange(Directory.EnumerateFiles(pubDirectoryPath).Where(img => Path.GetExtension(img).Equals(".JPG", StringComparison.InvariantCultureIgnoreCase)));            
        }

        /// <summary>
        /// Callback used to validate the redirection URL.
        /// 
        /// Source: https://msdn.microsoft.com/fr-fr/library/office/dn594039(v=exchg.150).aspx
        /// </summary>
        /// <param name="redirectionUrl">Redirection URL being validated.</param>
        /// <returns>True if the redirection URL is OK to use, false otherwise.</returns>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;

            Uri redirectionUri = new Uri(redirectionUrl);
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Sets up the window, the intervals and the Tick handlers without starting the timers;
        /// call it once per instance, since each call subscribes both handlers again.
        /// </summary>
        public void PrepareForm(bool firstScreen)
        {
            // Paramétres du formulaire

            //étend le formulaite sur l'écran
            this.MainForm.FormBorderStyle = FormBorderStyle.None;
            this.MainForm.WindowState = FormWindowState.Normal;
            this.MainForm.StartPosition = FormStartPosition.Manual;

            if (firstScreen)
                this.MainForm.Bounds = Screen.AllScreens.First().Bounds;
            else
                this.MainForm.Bounds = Screen.AllScreens.Last().Bounds;

            this.MainForm.Show();
            this.MainForm.Activate();

            //Affecte l'image de Fond d'écran
            this.MainForm.BackColor = Color.Black;
            this.MainForm.BackgroundImageLayout = ImageLayout.Zoom;
            
            // Paramétres du DownloadPhotosTimer
            DownloadPhotosTimer.Interval = this.DownloadPhotosIntervalSeconds * 1000;
            // The interval just set is in milliseconds; a setting of zero seconds throws
            // ArgumentOutOfRangeException, as a WinForms Timer needs at least one.
            DownloadPhotosTimer.Tick += new System.EventHandler(this.DownloadPhotos_Tick);
            // Paramétres du ShowPhotosTimer
            ShowPhotosTimer.Interval = this.ShowPhotosIntervalSeconds * 1000;
            ShowPhotosTimer.Tick += new System.EventHandler(this.ShowPhotos_Tick);
        }

        /// <summary>
        /// Blocks in Application.Run until the form is closed, then stops the timers; ShowForm
        /// returns at once for a host whose message loop is already running.
        /// </summary>
        public void RunForm(bool firstScreen)
        {
            PrepareForm(firstScreen);
            StartForm();
            Application.Run(this.MainForm);
            StopForm();
        }

        public void ShowForm(bool firstScreen)
        {
            PrepareForm(firstScreen);
            this.MainForm.Show();
            StartForm();
        }

        public void StopForm()
        {
            this.DownloadPhotosTimer.Stop();
            this.ShowPhotosTimer.Stop();
        }
        public void StartForm()
        {
            this.DownloadPhotosTimer.Start();
            this.ShowPhotosTimer.Start();
        }
        public void CloseForm()
        {
            StopForm();
            this.MainForm.Close();
        }

        /// <summary>
        /// Stopping the timer for the whole fetch means the next download waits a full interval
        /// after this one ends, however long it took.
        /// </summary>
        private void DownloadPhotos_Tick(object sender, EventArgs e)
        {
            Timer T = sender as Timer;
            T.Stop();
            // Fetches again after each batch until one yields no image, so a backlog is drained in
            // one tick; an exception outside the per-photo handler ends the loop until the next
            // tick.
            while (true)
            {
                try
                {
                    // An attachment with a null path gets a null extension through ?. and is
                    // dropped, since the extension list holds no null.
                    IEnumerable<Tuple<string, string, DateTime>> newAttachments = this.Downloader.GetAttachments().Where(img => allowedExtensions.Contains(Path.GetExtension(img.Item1)?.ToUpper()));

                    if (newAttachments.Count() == 0)
                        break;

                    List<string> imgsModified = new List<string>();                    
                    // The third tuple item is passed to Format but has no placeholder, so the
                    // caption shows only the sender. A photo that cannot be read is logged and
                    // the others of the fetch are still shown.
                    newAttachments.ToList().ForEach(t =>
                    {
                        try
                        {
                            imgsModified.Add(ModifyImage(t.Item1, string.Format("Photo envoyée par {0} ", t.Item2, t.Item3), 2.5f, EventText));
                        }
                        catch (Exception ex)
                        {
                            LogStatus(ex.Message);
                        }
                    });
                    NewPhotosToShow.AddRange(imgsModified);
                }
                catch (Exception ex)
                {
                    LogStatus(ex.Message);
                    break;
                }
            }
            T.Start();
        }

        /// <summary>
        /// Picks at most one picture per tick and sets the interval to how long it stays: a queued
        /// new photo first, otherwise the next step of the rotation.
        /// </summary>
        private void ShowPhotos_Tick(object sender, EventArgs e)
        {
            String imgToShow = null;
            Timer T = sender as Timer;
            T.Stop();

            if (NewPhotosToShow.Count > 0)
            {
                imgToShow = NewPhotosToShow.First();
                AllPhotosToShow.Add(imgToShow);
                NewPhotosToShow.Remove(imgToShow);
                // A new photo is shown once from the queue and afterwards only through the
                // rotation; AllPhotosToShowIndex is left unchanged.
                T.Interval = ShowPhotosIntervalSeconds * 1000;
            }
            if (imgToShow == null)
            {
                if (AllPhotosToShow.Count > 0)
                {
                    // Example, PubEachXPhotos 3 and five photos, index starting at 0: pub, 1, 2,
                    // 3, pub, 4, 0, pub, 1, 2, 3, so the gaps between pub photos are not always
                    // three.
                    if (AllPhotosToShowIndex % PubEachXPhotos == 0 && !PubPhotoShownLastRoundtrip && PubPhotosToShow.Count > 0)
                    {
                        PubPhotoShownLastRoundtrip = true;
                        // Advanced before use, so with several pub photos the first one shown is
                        // at index 1.
                        PubPhotosToShowIndex = (PubPhotosToShowIndex + 1) % PubPhotosToShow.Count();
                        imgToShow = PubPhotosToShow[PubPhotosToShowIndex];
                        T.Interval = ShowPubPhotosIntervalSeconds * 1000;
                    }
                    else
                    {
                        PubPhotoShownLastRoundtrip = false;
                        AllPhotosToShowIndex = (AllPhotosToShowIndex + 1) % AllPhotosToShow.Count();
                        imgToShow = AllPhotosToShow[AllPhotosToShowIndex];
                        T.Interval = ShowPhotosIntervalSeconds * 1000;
                    }                    
                }
            }
            if (imgToShow != null)
            {
                // Every image is EXIF-rotated again at display time because the stored copy may
                // still carry the orientation tag. A photo that cannot be read is logged and the
                // previous picture stays until the next tick; else the previous one is released.
                try
                {
                    Image previousImage = this.MainForm.BackgroundImage;
                    this.MainForm.BackgroundImage = Rotate(new Bitmap(imgToShow));
                    previousImage?.Dispose();
                }
                catch (Exception ex)
                {
                    LogStatus(ex.Message);
                }
            }
            T.Start();
        }

        /// <summary>
        /// Turns the image in place to match its EXIF orientation and drops the tag, returning the
        /// same instance, so a second call on that image changes nothing.
        /// </summary>
        private static Image Rotate(Image img)
        {
            if (Array.IndexOf(img.PropertyIdList, 274) > -1) //274 is exif orientation tag
            {

                var orientation = (int)img.GetPropertyItem(274).Value[0]; //value[0] has orientation data

                // Values 2 to 8 map to the flips and turns that bring the picture upright; 1 and
                // any value outside 1 to 8 leave the pixels alone, yet the tag is still removed
                // below.
                switch (orientation)
                {
                    case 1:
                        // No rotation required.                
                        break;
                    case 2:
                        img.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        break;
                    case 3:
                        img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case 4:
                        img.RotateFlip(RotateFlipType.Rotate180FlipX);
                        break;
                    case 5:
                        img.RotateFlip(RotateFlipType.Rotate90FlipX);
                        break;
                    case 6:
                        img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case 7:
                        img.RotateFlip(RotateFlipType.Rotate270FlipX);
                        break;
                    case 8:
                        img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                }
                    // This EXIF data is now invalid and should be removed.
                img.RemovePropertyItem(274);
            
            }
            return img;
        }

        /// <summary>
        /// Méthode permettant l'ajout de texte sur une image
        /// </summary>
        /// <param name="fileNameWithPath">image sur lequel il est nécessaire d'ajouter du texte</param>
        /// <param name="TextToAdd">texte a ajouter</param>
        /// <param name="TextSizeFactor">pourcentage permetant de déterminer la taille de la police</param>
        /// <param name="eventText">texte a ajouter en bas à gauche</param>
        /// <returns>le chemin de l'image modifiée</returns>
        public static String ModifyImage(string fileNameWithPath, string TextToAdd, float TextSizeFactor, string eventText)
        {
            string fileDir = Path.GetDirectoryName(fileNameWithPath);
            // The copy keeps the source file name in a Modified folder beside the source, which is
            // the folder the constructor reloads when the source lies in DirectoryPath.
            string outPutFilePath = Path.Combine(fileDir, "Modified", Path.GetFileName(fileNameWithPath));
            // The right caption is faint white under a darker black shadow; the left event text is
            // opaque green with a red shadow.
            Color TextColor = Color.FromArgb(90, 255, 255, 255);
            Color TextShadow = Color.FromArgb(180, 0, 0, 0);
            Color TextColorLeft = Color.FromArgb(255, 0, 255, 0); //ARGB 100% Green
            Color TextShadowLeft = Color.FromArgb(255, 255, 0, 0); //ARGB 100% Red
            float lPos, tPos, vOffset, fontSize;

            TextToAdd = TextToAdd.Replace("(C)", "\u00a9");

            Directory.CreateDirectory(Path.Combine(fileDir, "Modified"));

            if (File.Exists(outPutFilePath))
                File.Delete(outPutFilePath);

            using (Image image = Image.FromFile(fileNameWithPath))
            {
                // Rotating before Graphics.FromImage makes the captions upright and sized from the
                // turned width and height; the return value can be ignored because the turn is
                // done in place.
                Rotate(image); //Auto-rotate
                using (StringFormat format = new StringFormat())
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    // Far alignment puts the anchor point at the end of the text, so the right
                    // caption ends at the right edge of the picture.
                    format.Alignment = StringAlignment.Far;
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;

                    #region Imprime le texte en bas à droite
                    //font size
                    fontSize = image.Size.Width * (TextSizeFactor / 100.0f);
                    //Left Position
                    lPos = image.Size.Width;

                    // Example with TextSizeFactor 2.5 on a 4000 by 3000 picture: font 100 px, text
                    // top at 3000 - 130 = 2870, shadow shifted 5 px right and down, drawn after
                    // and so over the text.
                    vOffset = fontSize * 1.3F;
                    //Top Position
                    tPos = image.Size.Height - vOffset;
                    //Offset of the drop shadow effect
                    float effectOffset = fontSize / 20;
                    //draw the text on the image
                    using (Font font = new Font("Verdana", fontSize, FontStyle.Regular, GraphicsUnit.Pixel))
                    using (SolidBrush textBrush = new SolidBrush(TextColor), shadowBrush = new SolidBrush(TextShadow))
                    {
                        graphics.DrawString(TextToAdd, font, textBrush, new PointF(lPos, tPos), format);
                        graphics.DrawString(TextToAdd, font, shadowBrush, new PointF(lPos + effectOffset, tPos + effectOffset), format);
                    }
                    #endregion

                    #region  Imprime le texte en bas à gauche
                    //font size
                    fontSize = image.Size.Width * (TextSizeFactor / 100.0f);
                    //Left Position
                    lPos = (float)(image.Size.Width * 0.01);

                    // Same sizes as the right caption; the left one starts 1% of the width in, 40
                    // px for a 4000 px picture, with default near alignment.
                    vOffset = fontSize * 1.3F;
                    //Top Position
                    tPos = image.Size.Height - vOffset;
                    //Offset of the drop shadow effect
                    effectOffset = fontSize / 20;
                    //draw the text on the image
                    using (Font font = new Font("Verdana", fontSize, FontStyle.Regular, GraphicsUnit.Pixel))
                    using (SolidBrush textBrush = new SolidBrush(TextColorLeft), shadowBrush = new SolidBrush(TextShadowLeft))
                    {
                        graphics.DrawString(eventText, font, textBrush, new PointF(lPos, tPos));
                        graphics.DrawString(eventText, font, shadowBrush, new PointF(lPos + effectOffset, tPos + effectOffset));
                    }
                    #endregion
                }

                //save to disk
                image.Save(outPutFilePath);
            }

            // Returns the copy's path for DownloadPhotos_Tick to queue; exceptions, such as from
            // an unreadable file or from Graphics.FromImage on an indexed-pixel image, reach that
            // caller.
            return outPutFilePath;
        }
    }
}
