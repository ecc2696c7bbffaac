// Stand-in for HiQPdf, a commercial HTML-to-PDF library that NuGet doesn't serve and whose engine is Windows-only.
// Only the members that BraleFen calls. It hands on to PDFsharp 6.2.4 to open, edit, merge and write PDF files,
// with PDFsharp's FailsafeFontResolver for the fonts. Its HTML renderer is a plain stand-in: the HTML's text, tags
// removed and entities decoded, laid out line by line in the font given or a default one; an http(s) source is
// downloaded first. Units are points, drawn in each page's own (unrotated) coordinates, from its top left corner;
// angles turn counterclockwise, as BraleFen's turns on rotated pages imply.
// It verifies no serial number: as HiQPdf without a valid one, it runs in evaluation mode, and every page that it
// renders or writes carries a short evaluation notice.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Snippets.Font;

namespace HiQPdf
{
    public enum ConversionTriggerMode { Auto, WaitTime, Manual }

    public enum PdfPageOrientation { Portrait, Landscape }

    public enum PdfPageRotation { Normal = 0, Landscape90 = 90, Landscape180 = 180, Landscape270 = 270 }

    public enum PdfStandard { Pdf }

    // same order as PDFsharp's XStringAlignment
    public enum PdfTextHAlign { Left, Center, Right }

    public delegate void PdfPageCreatingDelegate(PdfPageCreatingParams eventParams);

    public class PdfMargins
    {
        public PdfMargins()
        {
        }

        public PdfMargins(float all)
        {
            Left = Right = Top = Bottom = all;
        }

        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }
    }

    public class PdfPageSize
    {
        public static readonly PdfPageSize A4 = new PdfPageSize(595, 842);

        private PdfPageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; private set; }
        public float Height { get; private set; }
    }

    public class PdfLayoutInfo
    {
    }

    public class PdfFont
    {
        internal readonly XFont Font;

        internal PdfFont(Font font)
        {
            Font = Render.Font(font);
        }
    }

    public abstract class PdfPageObject
    {
        /// <summary>Draws the object in the area (the page or the footer); fill replaces the placeholders of a footer</summary>
        internal abstract void Draw(XGraphics g, XRect area, Func<string, string> fill);
    }

    public class PdfText : PdfPageObject
    {
        private readonly float x, y;
        private readonly string text;
        private readonly Font systemFont;
        private readonly PdfFont pdfFont;

        public PdfText(float x, float y, string text, Font font) : this(x, y, text)
        {
            systemFont = font;
        }

        public PdfText(float x, float y, string text, PdfFont font) : this(x, y, text)
        {
            pdfFont = font;
        }

        private PdfText(float x, float y, string text)
        {
            this.x = x;
            this.y = y;
            this.text = text;
            ForeColor = Color.Black;
            Opacity = 100;
        }

        public PdfTextHAlign HorizontalAlign { get; set; }
        /// <summary>
        /// EmbedSystemFont is stored but never read in this stub; in HiQPdf it decides whether the
        /// system font is embedded in the PDF.
        /// </summary>
        public bool EmbedSystemFont { get; set; }
        public Color ForeColor { get; set; }
        public float DestWidth { get; set; }
        public float DestHeight { get; set; }
        public bool Cropping { get; set; }
        public int Opacity { get; set; }
        public float RotationAngle { get; set; }

        internal override void Draw(XGraphics g, XRect area, Func<string, string> fill)
        {
            XFont font = pdfFont != null ? pdfFont.Font : Render.Font(systemFont);
            XGraphicsState state = g.Save();
            g.TranslateTransform(area.X + x, area.Y + y);
            g.RotateTransform(-RotationAngle);
            if (Cropping && DestWidth > 0 && DestHeight > 0)
                g.IntersectClip(new XRect(0, 0, DestWidth, DestHeight));
            var brush = new XSolidBrush(XColor.FromArgb(Opacity * 255 / 100, ForeColor.R, ForeColor.G, ForeColor.B));
            var format = new XStringFormat { Alignment = (XStringAlignment)HorizontalAlign, LineAlignment = XLineAlignment.Near };
            double width = DestWidth > 0 ? DestWidth : area.Width - x, top = 0;
            foreach (string line in fill(text).Split('\n'))
            {
                g.DrawString(line, font, brush, new XRect(0, top, width, font.GetHeight()), format);
                top += font.GetHeight();
            }
            g.Restore(state);
        }
    }

    public class PdfImage : PdfPageObject
    {
        private readonly float x, y, width;
        private readonly string path;
        private readonly List<Action<XGraphics>> transforms = new List<Action<XGraphics>>();

        /// <summary>The image at x, y, width wide, its height in proportion</summary>
        public PdfImage(float x, float y, float width, string imagePath)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            path = imagePath;
            Opacity = 100;
        }

        public bool AlphaBlending { get; set; }
        public int Opacity { get; set; }

        public void SetTranslation(float x, float y)
        {
            transforms.Add(g => g.TranslateTransform(x, y));
        }

        public void SetRotationAngle(float angle)
        {
            transforms.Add(g => g.RotateTransform(-angle));
        }

        internal override void Draw(XGraphics g, XRect area, Func<string, string> fill)
        {
            using (Image image = Image.FromFile(path))
            using (var faded = new Bitmap(image.Width, image.Height))
            using (var png = new MemoryStream())
            {
                using (Graphics draw = Graphics.FromImage(faded))
                {
                    var attributes = new ImageAttributes();
                    attributes.SetColorMatrix(new ColorMatrix { Matrix33 = Opacity / 100f });
                    draw.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }
                faded.Save(png, ImageFormat.Png);
                png.Position = 0;
                XGraphicsState state = g.Save();
                transforms.ForEach(transform => transform(g));
                g.DrawImage(XImage.FromStream(png), area.X + x, area.Y + y, width, width * image.Height / image.Width);
                g.Restore(state);
            }
        }
    }

    public class PdfHtml : PdfPageObject
    {
        private readonly string html;

        /// <summary>The page at the url</summary>
        public PdfHtml(string url)
        {
            html = Render.Download(url);
        }

        /// <summary>
        /// baseUrl is ignored in this stub, so nothing relative to it is loaded; HiQPdf resolves
        /// the HTML's relative images, style sheets and links against it.
        /// </summary>
        public PdfHtml(string html, string baseUrl)
        {
            this.html = html;
        }

        public float DestX { get; set; }
        public float DestY { get; set; }
        public float DestWidth { get; set; }
        public float DestHeight { get; set; }
        /// <summary>
        /// These four settings are stored but never read here: no script runs and nothing is waited
        /// for, unlike HiQPdf, whose browser engine loads and runs the page before converting it.
        /// </summary>
        public bool RenderImagesWithTransparency { get; set; }
        public ConversionTriggerMode TriggerMode { get; set; }
        public int WaitBeforeConvert { get; set; }
        public int HtmlLoadedTimeout { get; set; }

        internal override void Draw(XGraphics g, XRect area, Func<string, string> fill)
        {
            var paragraphs = fill(Render.Text(html)).Split('\n').ToList();
            Render.Lines(g, Render.Font(12), paragraphs, new XRect(area.X + DestX, area.Y + DestY,
                DestWidth > 0 ? DestWidth : area.Width - DestX, DestHeight > 0 ? DestHeight : area.Height - DestY));
        }
    }

    public class PdfHtmlWithPlaceHolders : PdfHtml
    {
        public PdfHtmlWithPlaceHolders(float x, float y, string html, string baseUrl) : base(html, baseUrl)
        {
            DestX = x;
            DestY = y;
        }
    }

    public class PdfPage
    {
        internal readonly PdfSharp.Pdf.PdfPage Page;

        internal PdfPage(PdfSharp.Pdf.PdfPage page)
        {
            Page = page;
            Margins = new PdfMargins(0);
            DisplayFooter = true;
        }

        public PdfMargins Margins { get; set; }
        public bool DisplayFooter { get; set; }

        public SizeF Size
        {
            get { return new SizeF((float)Page.MediaBox.Width, (float)Page.MediaBox.Height); }
        }

        public PdfPageRotation Rotation
        {
            get { return (PdfPageRotation)((Page.Rotate % 360 + 360) % 360); }
            set { Page.Rotate = (int)value; }
        }

        public PdfPageOrientation Orientation
        {
            get { return Size.Width > Size.Height ? PdfPageOrientation.Landscape : PdfPageOrientation.Portrait; }
            set
            {
                if (value != Orientation)
                    Page.MediaBox = new PdfRectangle(new XRect(0, 0, Size.Height, Size.Width));
            }
        }

        /// <summary>
        /// For a PdfHtml, only the text that fits on this page is drawn, because Render.Lines
        /// leaves the rest in a list that is then dropped; HiQPdf lays an HTML object out onto as
        /// many new pages as it needs. The PdfLayoutInfo returned here carries nothing.
        /// </summary>
        public PdfLayoutInfo Layout(PdfPageObject pageObject)
        {
            Draw(g => pageObject.Draw(g, new XRect(0, 0, Size.Width, Size.Height), text => text));
            return new PdfLayoutInfo();
        }

        internal void Draw(Action<XGraphics> draw)
        {
            using (XGraphics g = XGraphics.FromPdfPage(Page))
                draw(g);
        }
    }

    public class PdfPageCollection
    {
        private readonly List<PdfPage> pages = new List<PdfPage>();

        public int Count
        {
            get { return pages.Count; }
        }

        public PdfPage this[int index]
        {
            get { return pages[index]; }
        }

        internal void Add(PdfPage page)
        {
            pages.Add(page);
        }
    }

    public class PdfDocument
    {
        internal readonly PdfSharp.Pdf.PdfDocument Document;
        private Stream source;

        public PdfDocument() : this(new PdfSharp.Pdf.PdfDocument())
        {
        }

        private PdfDocument(PdfSharp.Pdf.PdfDocument document)
        {
            Document = document;
            Pages = new PdfPageCollection();
            foreach (PdfSharp.Pdf.PdfPage page in document.Pages)
                Pages.Add(new PdfPage(page));
        }

        public string SerialNumber { get; set; }

        public PdfPageCollection Pages { get; private set; }

        /// <summary>Opens the PDF of the stream, from its start; Close closes the stream</summary>
        public static PdfDocument FromStream(Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new PdfDocument(PdfReader.Open(copy, PdfDocumentOpenMode.Modify)) { source = stream };
        }

        internal PdfPage AddPage(float width, float height, PdfMargins margins)
        {
            PdfSharp.Pdf.PdfPage page = Document.AddPage();
            page.MediaBox = new PdfRectangle(new XRect(0, 0, width, height));
            var added = new PdfPage(page) { Margins = new PdfMargins { Left = margins.Left, Right = margins.Right, Top = margins.Top, Bottom = margins.Bottom } };
            Pages.Add(added);
            return added;
        }

        /// <summary>
        /// embedFont is ignored in this stub; in HiQPdf it chooses whether the font is embedded in
        /// the document.
        /// </summary>
        public PdfFont CreateFont(Font font, bool embedFont = true)
        {
            return new PdfFont(font);
        }

        /// <summary>Appends every page of the other document</summary>
        public void AddDocument(PdfDocument other)
        {
            var stream = new MemoryStream();
            other.Document.Save(stream, false);
            foreach (PdfSharp.Pdf.PdfPage page in PdfReader.Open(stream, PdfDocumentOpenMode.Import).Pages)
                Pages.Add(new PdfPage(Document.AddPage(page)));
        }

        public void WriteToFile(string path)
        {
            using (FileStream file = File.Create(path))
                WriteToStream(file);
        }

        public void WriteToStream(Stream stream)
        {
            XFont font = Render.Font(6);
            for (int i = 0; i < Pages.Count; i++)
                Pages[i].Draw(g => g.DrawString(Render.Notice, font, XBrushes.Gray, new XRect(0, 2, Pages[i].Size.Width - 4, 8), XStringFormats.TopRight));
            Document.Save(stream, false);
        }

        public void Close()
        {
            if (source != null)
                source.Dispose();
        }
    }

    public class PdfDocumentFooter
    {
        internal readonly List<PdfPageObject> Objects = new List<PdfPageObject>();

        public bool Enabled { get; set; }
        public float Height { get; set; }
        public Color BackgroundColor { get; set; }

        public void Layout(PdfPageObject pageObject)
        {
            Objects.Add(pageObject);
        }
    }

    public class PdfDocumentControl
    {
        public PdfDocumentControl()
        {
            PageSize = PdfPageSize.A4;
            Margins = new PdfMargins(0);
            Footer = new PdfDocumentFooter();
        }

        public PdfPageSize PageSize { get; set; }
        public PdfPageOrientation PageOrientation { get; set; }
        /// <summary>
        /// PdfStandard is never read in this stub; HiQPdf uses it to choose the standard the PDF
        /// follows, such as PDF/A.
        /// </summary>
        public PdfStandard PdfStandard { get; set; }
        public PdfMargins Margins { get; private set; }
        public PdfDocumentFooter Footer { get; private set; }
    }

    public class PdfPageCreatingParams
    {
        internal PdfPageCreatingParams(PdfPage page, int pageNumber)
        {
            PdfPage = page;
            PdfPageNumber = pageNumber;
        }

        public PdfPage PdfPage { get; private set; }
        public int PdfPageNumber { get; private set; }
    }

    public class HtmlToPdf
    {
        public HtmlToPdf()
        {
            Document = new PdfDocumentControl();
        }

        public string SerialNumber { get; set; }
        public PdfDocumentControl Document { get; private set; }
        /// <summary>
        /// BrowserWidth, BrowserHeight, TriggerMode, MediaType and WaitBeforeConvert are never read
        /// in this stub, so they don't change the layout; in HiQPdf they set the browser viewport,
        /// the CSS media type and when the conversion starts.
        /// </summary>
        public int BrowserWidth { get; set; }
        public int BrowserHeight { get; set; }
        public ConversionTriggerMode TriggerMode { get; set; }
        public string MediaType { get; set; }
        public int WaitBeforeConvert { get; set; }

        /// <summary>Raised for each new page (numbered from 1) before anything is laid out there</summary>
        public event PdfPageCreatingDelegate PageCreatingEvent;

        /// <summary>Lays the HTML's text out on as many pages as it takes, with their footers, and writes the PDF file</summary>
        public void ConvertHtmlToFile(string html, string baseUrl, string pdfFile)
        {
            // baseUrl is ignored here as well, so relative resources of the HTML are not loaded,
            // unlike in HiQPdf.
            var doc = new PdfDocument();
            bool landscape = Document.PageOrientation == PdfPageOrientation.Landscape;
            float width = landscape ? Document.PageSize.Height : Document.PageSize.Width;
            float height = landscape ? Document.PageSize.Width : Document.PageSize.Height;
            PdfDocumentFooter footer = Document.Footer;
            var paragraphs = Render.Text(html).Split('\n').ToList();
            XFont font = Render.Font(12);
            do
            {
                PdfPage page = doc.AddPage(width, height, Document.Margins);
                if (PageCreatingEvent != null)
                    PageCreatingEvent(new PdfPageCreatingParams(page, doc.Pages.Count));
                PdfMargins m = page.Margins;
                float bottom = height - m.Bottom - (footer.Enabled && page.DisplayFooter ? footer.Height : 0);
                page.Draw(g => Render.Lines(g, font, paragraphs, new XRect(m.Left, m.Top, width - m.Left - m.Right, bottom - m.Top)));
            }
            while (paragraphs.Count > 0);

            int count = doc.Pages.Count;
            for (int i = 0; i < count; i++)
            {
                PdfPage page = doc.Pages[i];
                if (!footer.Enabled || !page.DisplayFooter)
                    continue;
                PdfMargins m = page.Margins;
                var area = new XRect(m.Left, height - m.Bottom - footer.Height, width - m.Left - m.Right, footer.Height);
                string number = (i + 1).ToString();
                page.Draw(g =>
                {
                    g.DrawRectangle(new XSolidBrush(XColor.FromArgb(footer.BackgroundColor.ToArgb())), area);
                    foreach (PdfPageObject pageObject in footer.Objects)
                        pageObject.Draw(g, area, text => text.Replace("{CrtPage}", number).Replace("{PageCount}", count.ToString()));
                });
            }
            doc.WriteToFile(pdfFile);
        }
    }

    public class HtmlToImage
    {
        public string SerialNumber { get; set; }
        /// <summary>
        /// HtmlLoadedTimeout, TriggerMode and WaitBeforeConvert are never read in this stub, and
        /// BrowserWidth only sets a minimum width for the image; HiQPdf renders the page in a
        /// browser of that width after it loads.
        /// </summary>
        public int HtmlLoadedTimeout { get; set; }
        public bool TransparentImage { get; set; }
        public int BrowserWidth { get; set; }
        public ConversionTriggerMode TriggerMode { get; set; }
        public int WaitBeforeConvert { get; set; }

        public Image[] ConvertUrlToImage(string url)
        {
            return ConvertHtmlToImage(Render.Download(url), url);
        }

        /// <summary>One PNG image of the HTML's text, at least BrowserWidth wide</summary>
        public Image[] ConvertHtmlToImage(string html, string baseUrl)
        {
            string[] lines = (Render.Text(html) + "\n" + Render.Notice).Split('\n');
            using (var font = new Font(FontFamily.GenericSansSerif, 12))
            using (var probe = new Bitmap(1, 1))
            using (Graphics measure = Graphics.FromImage(probe))
            {
                int width = Math.Max(BrowserWidth, (int)lines.Max(line => measure.MeasureString(line, font).Width) + 8);
                using (var bitmap = new Bitmap(width, lines.Length * font.Height + 8))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(TransparentImage ? Color.Transparent : Color.White);
                        for (int i = 0; i < lines.Length; i++)
                            g.DrawString(lines[i], font, Brushes.Black, 4, 4 + i * font.Height);
                    }
                    var png = new MemoryStream();
                    bitmap.Save(png, ImageFormat.Png);
                    return new[] { Image.FromStream(png) };
                }
            }
        }
    }

    internal static class Render
    {
        internal const string Notice = "HiQPdf stand-in: evaluation mode";
        internal const string DefaultFamily = "Arial";

        static Render()
        {
            GlobalFontSettings.FontResolver = new FailsafeFontResolver();
        }

        internal static XFont Font(double size)
        {
            return new XFont(DefaultFamily, size);
        }

        internal static XFont Font(Font font)
        {
            return new XFont(font.FontFamily.Name, font.SizeInPoints, (XFontStyleEx)(int)font.Style);
        }

        internal static string Download(string url)
        {
            using (var web = new WebClient())
                return web.DownloadString(url);
        }

        /// <summary>The HTML's text: one paragraph a line</summary>
        internal static string Text(string html)
        {
            string text = Regex.Replace(html ?? "", @"<(script|style|head)\b.*?</\1\s*>|<!--.*?-->", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(Regex.Replace(text, @"\s+", " "), @"<br\s*/?>|</(p|div|h\d|li|tr|table|ul|ol)\s*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return string.Join("\n", text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
        }

        /// <summary>Draws the lines of the paragraphs that fit in the area, one at least, and leaves the others in paragraphs</summary>
        internal static void Lines(XGraphics g, XFont font, List<string> paragraphs, XRect area)
        {
            double lineHeight = font.GetHeight(), y = area.Y;
            while (paragraphs.Count > 0 && (y + lineHeight <= area.Bottom || y == area.Y))
            {
                var lines = new List<string> { "" };
                foreach (string word in paragraphs[0].Split(' '))
                {
                    string longer = lines[lines.Count - 1].Length == 0 ? word : lines[lines.Count - 1] + " " + word;
                    if (lines[lines.Count - 1].Length > 0 && g.MeasureString(longer, font).Width > area.Width)
                        lines.Add(word);
                    else
                        lines[lines.Count - 1] = longer;
                }
                int n = 0;
                for (; n < lines.Count && (y + lineHeight <= area.Bottom || y == area.Y); n++, y += lineHeight)
                    g.DrawString(lines[n], font, XBrushes.Black, new XRect(area.X, y, area.Width, lineHeight), XStringFormats.TopLeft);
                if (n == lines.Count)
                    paragraphs.RemoveAt(0);
                else
                    paragraphs[0] = string.Join(" ", lines.Skip(n));
            }
        }
    }
}
