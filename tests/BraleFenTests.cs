/*
 * Exercises PdfMngr, ImgMngr and ConvertPoint end to end. Each test writes its inputs into its own
 * temporary directory and runs one conversion or page edit. It then reopens the output with PdfPig
 * to read text, letter positions and images, and with PDFsharp to read page sizes and rotations.
 * Positions are checked in points, against ranges worked out from centimetres at about 28.34
 * points per cm, the factor the last test pins. Page selectors are strings such as "*", "3", "4*",
 * "*2" and "2*3", and the rotation theory shows which pages each one picks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BraleFen;
using PdfSharp.Pdf.IO;
using UglyToad.PdfPig.Content;
using Xunit;
using Pig = UglyToad.PdfPig.PdfDocument;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace Tests
{
    public class BraleFenTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory named
        /// from a fresh GUID and sees no other test's files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "brale" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Receives the error text from the methods that report through a ref string; the
        /// assertions pass it on as their failure message.
        /// </summary>
        private string msg = "";

        public BraleFenTests()
        {
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Shadows System.IO.File inside this class, which is why the tests that write inputs spell
        /// System.IO.File out in full.
        /// </summary>
        private string File(string name)
        {
            return Path.Combine(dir, name);
        }

        /// <summary>A PDF of blank A4 pages, made with PDFsharp</summary>
        private string Blank(string name, int pages)
        {
            // The pages carry no content, so any text that Texts later finds on them came from the
            // call under test.
            var doc = new SharpDocument();
            for (int i = 0; i < pages; i++)
                doc.AddPage().Size = PdfSharp.PageSize.A4;
            doc.Save(File(name));
            return File(name);
        }

        private static string Paragraphs(int count)
        {
            // Paragraphs are numbered from 1 so the first and last can be found by their text; the
            // &amp; entity should come out as a plain ampersand in the PDF.
            return "<html><body><h1>Report &amp; summary</h1>" + string.Concat(Enumerable.Range(1, count).Select(i =>
                $"<p>Paragraph {i}: lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor.</p>")) + "</body></html>";
        }

        private static string[] Texts(string pdf)
        {
            // Gives one string per page, with words joined by single spaces, so pieces drawn with
            // no gap between them, such as a watermark and its counter, read as one word.
            using (Pig doc = Pig.Open(pdf))
                return doc.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
        }

        // left of the body text of each page: its lowest x, the notice of the stand-in at the top right left aside
        private static double[] Lefts(string pdf)
        {
            // Min throws if a page has no letter below that top band, so every page checked must
            // carry body text.
            using (Pig doc = Pig.Open(pdf))
                return doc.GetPages().Select(p => p.Letters.Where(l => l.BoundingBox.Top < p.Height - 12).Min(l => l.StartBaseLine.X)).ToArray();
        }

        private static int[] Rotations(string pdf)
        {
            return PdfReader.Open(pdf, PdfDocumentOpenMode.Import).Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => p.Rotate).ToArray();
        }

        [Fact]
        public void ConvertHtmlToPdfLaysTheTextOnA4PagesWithFooters()
        {
            // Footers are left off the first page unless FooterOnFirstPage is set; {CrtPage} and
            // {PageCount} should become the current page number and the total, and a "Page n of m"
            // text appears beside the custom ones.
            var pdf = new PdfMngr { WithFooter = true, FooterTextLeft = "Left {CrtPage}", FooterHtml = "<b>Total {PageCount}</b>", Margins = 1 };
            Assert.True(pdf.ConvertHtmlToPdf(Paragraphs(80), File("out.pdf")), pdf.MsgErr);

            string[] pages = Texts(File("out.pdf"));
            // Eighty paragraphs are meant to overflow one page, so page breaks and the numbering
            // on a later page can be checked.
            Assert.True(pages.Length > 1);
            Assert.Contains("Report & summary Paragraph 1:", pages[0]);
            Assert.Contains("Paragraph 80:", pages.Last());
            Assert.DoesNotContain("Page 1 of", pages[0]);
            Assert.Contains($"Page 2 of {pages.Length}", pages[1]);
            Assert.Contains("Left 2", pages[1]);
            Assert.Contains($"Total {pages.Length}", pages.Last());
            PdfSharp.Pdf.PdfPage first = PdfReader.Open(File("out.pdf"), PdfDocumentOpenMode.Import).Pages[0];
            // 595 by 842 points is A4 portrait.
            Assert.Equal(new[] { 595.0, 842.0 }, new[] { first.MediaBox.Width, first.MediaBox.Height });
        }

        [Fact]
        public void ConvertHtmlFileToPdfFollowsOrientationAndFooterOnFirstPage()
        {
            System.IO.File.WriteAllText(File("page.html"), Paragraphs(3));
            // PageOrientation 1 is expected to give landscape, which is the same A4 size with
            // width and height swapped.
            var pdf = new PdfMngr { WithFooter = true, FooterOnFirstPage = true, PageOrientation = 1, MediaType = "print", TriggerMode = 1 };
            Assert.True(pdf.ConvertHtmlFileToPdf(File("page.html"), File("out.pdf")), pdf.MsgErr);
            // Three paragraphs fit on one page, so "Page 1 of 1" can only appear because the
            // footer was asked for on the first page.
            Assert.Contains("Page 1 of 1", Texts(File("out.pdf"))[0]);
            PdfSharp.Pdf.PdfPage first = PdfReader.Open(File("out.pdf"), PdfDocumentOpenMode.Import).Pages[0];
            Assert.Equal(new[] { 842.0, 595.0 }, new[] { first.MediaBox.Width, first.MediaBox.Height });
        }

        [Fact]
        public void FirstPageMarginsAndMarginDefinitions()
        {
            // FirstPageMarginLeft holds for page 1 only: 2 cm is 2 × 28.34 ≈ 56.7 points, inside
            // 56–60. Page 2 falls back to the 1 cm MarginLeft, about 28.3 points.
            var pdf = new PdfMngr { MarginLeft = 1, FirstPageMarginLeft = 2 };
            Assert.True(pdf.ConvertHtmlToPdf(Paragraphs(80), File("first.pdf")), pdf.MsgErr);
            double[] lefts = Lefts(File("first.pdf"));
            Assert.InRange(lefts[0], 56, 60);
            Assert.InRange(lefts[1], 28, 31);

            // With this definition, pages 1 and 2 expect 3 cm (≈ 85 points) and page 3 falls back
            // to the 1 cm MarginLeft. Page 5 expects 0.5 cm (≈ 14.2 points), while page 4 and the
            // last entry are not checked; the 300 paragraphs must reach at least five pages.
            pdf = new PdfMngr { MarginLeft = 1, MarginLeftDefinition = "1-2#3|5#0.5|x#2" };
            Assert.True(pdf.ConvertHtmlToPdf(Paragraphs(300), File("detail.pdf")), pdf.MsgErr);
            lefts = Lefts(File("detail.pdf"));
            Assert.InRange(lefts[0], 85, 88);
            Assert.InRange(lefts[1], 85, 88);
            Assert.InRange(lefts[2], 28, 31);
            Assert.InRange(lefts[4], 14, 16);
        }

        [Fact]
        public void ConvertErrors()
        {
            var pdf = new PdfMngr();
            // The missing directory is reported before anything is written, as the directory path
            // followed by the message text.
            Assert.False(pdf.ConvertHtmlToPdf("<p>x</p>", File("missing/out.pdf")));
            Assert.Equal(File("missing") + " Destination directory not exist", pdf.MsgErr);
            Assert.False(pdf.ConvertHtmlFileToPdf(File("none.html"), File("out.pdf")));
            Assert.Equal(File("none.html") + " not found.", pdf.MsgErr);
        }

        [Fact]
        public void AddWaterMarkToPDFNumbersTheSelectedPages()
        {
            string src = Blank("src.pdf", 4);
            // The AddWaterInc pattern should append the page number padded to the count of #
            // signs, so page 2 gives N°002.
            var pdf = new PdfMngr { AddWaterInc = "N°###" };
            // Selector "2*3" limits the mark to pages 2 and 3, and colour FF0000 should come back
            // from PdfPig as pure red, RGB (1, 0, 0).
            Assert.True(pdf.AddWaterMarkToPDF(src, File("wm.pdf"), "DRAFT", 2, 3, 1, "Arial", true, false, 0, 50, "FF0000", "2*3", ref msg), msg);
            string[] pages = Texts(File("wm.pdf"));
            Assert.DoesNotContain("DRAFT", pages[0]);
            Assert.Contains("DRAFTN°002", pages[1]);
            Assert.Contains("DRAFTN°003", pages[2]);
            Assert.DoesNotContain("DRAFT", pages[3]);
            using (Pig doc = Pig.Open(File("wm.pdf")))
            {
                Letter d = doc.GetPage(2).Letters.First(l => l.Value == "D");
                // The range 56–58 points brackets 2 cm (≈ 56.7 points) from the left edge.
                Assert.InRange(d.StartBaseLine.X, 56, 58);
                Assert.Equal("RGB: (1, 0, 0)", d.Color.ToString());
            }

            pdf = new PdfMngr { AddWaterInc = "V" };
            // "V" has no # signs and still gets the page number, unpadded, so page 1 gives V1;
            // selector "4" touches only the last page.
            Assert.True(pdf.AddWaterMarkToPDF(src, File("one.pdf"), "COPY", 2, 3, 1, "Arial", false, true, 0, 100, "", "4", ref msg), msg);
            Assert.Contains("COPY", Texts(File("one.pdf"))[3]);
            // An empty selector marks every page, just as "*" does.
            Assert.True(pdf.AddWaterMarkToPDF(src, File("all.pdf"), "COPY", 2, 3, 1, "Arial", false, true, 0, 100, "", "", ref msg), msg);
            Assert.Equal(new[] { "COPYV1", "COPYV2", "COPYV3", "COPYV4" }, Texts(File("all.pdf")).Select(t => t.Split(' ').First(w => w.StartsWith("COPY"))));
        }

        [Fact]
        public void AddWaterMarkToPDFFollowsThePageRotation()
        {
            string src = Blank("src.pdf", 2);
            var pdf = new PdfMngr();
            // Source and destination are the same path, so each call rewrites the file in place,
            // the rotation coming before the watermark.
            Assert.True(pdf.Rotate90(src, src, "2", ref msg), msg);
            Assert.True(pdf.AddWaterMarkToPDF(src, src, "TOP", 2, 3, 1, "Arial", false, false, 0, 100, "000000", "*", ref msg), msg);
            // as it is shown, the turned page has its watermark at the same place, upright
            using (Pig doc = Pig.Open(src))
            {
                Page first = doc.GetPage(1), turned = doc.GetPage(2);
                Letter t1 = first.Letters.First(l => l.Value == "T"), t2 = turned.Letters.First(l => l.Value == "T");
                Assert.Equal(90, turned.Rotation.Value);
                Assert.Equal(TextOrientation.Horizontal, t1.TextOrientation);
                Assert.Equal(TextOrientation.Horizontal, t2.TextOrientation);
                Assert.Equal(t1.StartBaseLine.X, t2.StartBaseLine.X, 1);
                // The distance from the top is Height − Y, since PDF y grows upward; both x and
                // that distance must agree to one decimal place.
                Assert.Equal(first.Height - t1.StartBaseLine.Y, turned.Height - t2.StartBaseLine.Y, 1);
            }
        }

        [Fact]
        public void AddWaterMarkImgToPDF()
        {
            string src = Blank("src.pdf", 2);
            // A solid blue PNG of 200 by 100 pixels is written to disk because
            // AddWaterMarkImgToPDF takes an image path.
            using (var image = new Bitmap(200, 100))
            {
                using (Graphics g = Graphics.FromImage(image))
                    g.Clear(Color.Blue);
                image.Save(File("logo.png"), ImageFormat.Png);
            }
            var pdf = new PdfMngr();
            // Selector "2" puts the image on page 2 only, so page 1 must stay without images.
            Assert.True(pdf.AddWaterMarkImgToPDF(src, File("img.pdf"), File("logo.png"), 1, 1, 4, 50, 0, "2", ref msg), msg);
            using (Pig doc = Pig.Open(File("img.pdf")))
            {
                Assert.Empty(doc.GetPage(1).GetImages());
                IPdfImage image = doc.GetPage(2).GetImages().Single();
                // The expected box is about 113 by 57 points, that is 4 cm by 2 cm, which keeps
                // the bitmap's 2:1 ratio.
                Assert.InRange(image.BoundingBox.Width, 112, 115);
                Assert.InRange(image.BoundingBox.Height, 55, 58);
            }
            // A missing image fails with its own message even though the source PDF exists.
            Assert.False(pdf.AddWaterMarkImgToPDF(src, File("img.pdf"), File("none.png"), 1, 1, 4, 50, 0, "2", ref msg));
            Assert.Equal("Image Path " + File("none.png") + " not found", msg);
        }

        /// <summary>
        /// Five blank pages make each selector's reach visible page by page: "4*" runs from page 4
        /// to the end, "*2" from the start to page 2, and "2*3" covers pages 2 and 3.
        /// </summary>
        [Theory]
        [InlineData("*", new[] { 90, 90, 90, 90, 90 })]
        [InlineData("3", new[] { 0, 0, 90, 0, 0 })]
        [InlineData("4*", new[] { 0, 0, 0, 90, 90 })]
        [InlineData("*2", new[] { 90, 90, 0, 0, 0 })]
        [InlineData("2*3", new[] { 0, 90, 90, 0, 0 })]
        public void RotateTurnsTheSelectedPages(string selector, int[] expected)
        {
            string src = Blank("src.pdf", 5);
            Assert.True(new PdfMngr().Rotate90(src, File("rot.pdf"), selector, ref msg), msg);
            Assert.Equal(expected, Rotations(File("rot.pdf")));
        }

        [Fact]
        public void RotateInPlaceAndToEachAngle()
        {
            string src = Blank("src.pdf", 3);
            var pdf = new PdfMngr();
            Assert.True(pdf.Rotate180(src, src, "1", ref msg), msg);
            Assert.True(pdf.Rotate270(src, src, "2", ref msg), msg);
            Assert.True(pdf.Rotate90(src, src, "3", ref msg), msg);
            Assert.Equal(new[] { 180, 270, 90 }, Rotations(src));
            // Rotate0 over "*" brings pages at 180, 270 and 90 back to 0, so it sets the angle
            // rather than adding to it.
            Assert.True(pdf.Rotate0(src, src, "*", ref msg), msg);
            Assert.Equal(new[] { 0, 0, 0 }, Rotations(src));
            // A missing source returns false, with the path followed by " not found." in msg.
            Assert.False(pdf.Rotate90(File("none.pdf"), src, "*", ref msg));
            Assert.Equal(File("none.pdf") + " not found.", msg);
        }

        [Fact]
        public void SetOrientationOfTheSelectedPages()
        {
            string src = Blank("src.pdf", 3);
            var pdf = new PdfMngr();
            // "2*" turns pages 2 and 3 to landscape; a page counts as landscape when its width is
            // greater than its height.
            Assert.True(pdf.SetToLandscape(src, File("land.pdf"), "2*", ref msg), msg);
            Assert.Equal(new[] { false, true, true }, PdfReader.Open(File("land.pdf"), PdfDocumentOpenMode.Import).Pages
                .Cast<PdfSharp.Pdf.PdfPage>().Select(p => p.MediaBox.Width > p.MediaBox.Height));
            // SetToPortrait reads and writes the same file and turns only page 3 back, so page 2
            // stays landscape.
            Assert.True(pdf.SetToPortrait(File("land.pdf"), File("land.pdf"), "3", ref msg), msg);
            Assert.Equal(new[] { false, true, false }, PdfReader.Open(File("land.pdf"), PdfDocumentOpenMode.Import).Pages
                .Cast<PdfSharp.Pdf.PdfPage>().Select(p => p.MediaBox.Width > p.MediaBox.Height));
        }

        [Fact]
        public void GetPageCount()
        {
            var pdf = new PdfMngr();
            // GetPageCount also stores the count in PageCount.
            Assert.Equal(3, pdf.GetPageCount(Blank("src.pdf", 3), ref msg));
            Assert.Equal(3, pdf.PageCount);
            // Failures return -1 and explain themselves in msg, with one message for an empty path
            // and another for a missing file.
            Assert.Equal(-1, pdf.GetPageCount("", ref msg));
            Assert.Equal("Pdf Path File is empty", msg);
            Assert.Equal(-1, pdf.GetPageCount(File("none.pdf"), ref msg));
            Assert.Equal("Pdf File " + File("none.pdf") + " not found.", msg);
        }

        [Fact]
        public void MergeAppendsTheFilesFound()
        {
            var pdf = new PdfMngr();
            // The watermark marks both pages of a.pdf so that its pages can be told apart from
            // those of b.pdf after merging.
            Assert.True(pdf.AddWaterMarkToPDF(Blank("a.pdf", 2), File("a.pdf"), "FIRST", 2, 3, 1, "Arial", false, false, 0, 100, "0", "*", ref msg), msg);
            // The missing file in the middle is skipped: 2 pages from a.pdf plus 3 from b.pdf give
            // 5, with a's last page at index 1 and b's first at index 2.
            Assert.True(pdf.Merge(new object[] { File("a.pdf"), File("none.pdf"), Blank("b.pdf", 3) }, File("merged.pdf"), ref msg), msg);
            string[] pages = Texts(File("merged.pdf"));
            Assert.Equal(5, pages.Length);
            Assert.Contains("FIRST", pages[1]);
            Assert.DoesNotContain("FIRST", pages[2]);
            // Merge fails only when none of the listed files exists.
            Assert.False(pdf.Merge(new object[] { File("none.pdf") }, File("merged.pdf"), ref msg));
            Assert.Equal("All files not found", msg);
        }

        [Fact]
        public void AddHtmlToPdfPage()
        {
            string src = Blank("src.pdf", 2);
            System.IO.File.WriteAllText(File("add.html"), "<div>Added &eacute;t&eacute; text</div>");
            var pdf = new PdfMngr();
            // Page 2 of 2 only. This method reports its errors through RetObjErr rather than a ref
            // string.
            Assert.True(pdf.AddHtmlToPdfPage(src, File("added.pdf"), File("add.html"), 2, 2, 3, 10, 0), pdf.RetObjErr);
            string[] pages = Texts(File("added.pdf"));
            Assert.DoesNotContain("Added", pages[0]);
            Assert.Contains("Added été text", pages[1]);
            using (Pig doc = Pig.Open(File("added.pdf")))
                Assert.InRange(doc.GetPage(2).Letters.First(l => l.Value == "A").StartBaseLine.X, 56, 58);
            // Page number 0 is expected to add the HTML to every page.
            Assert.True(pdf.AddHtmlToPdfPage(src, File("all.pdf"), File("add.html"), 0, 2, 3, 10, 5), pdf.RetObjErr);
            Assert.All(Texts(File("all.pdf")), page => Assert.Contains("Added", page));
        }

        [Fact]
        public void AddHtmlToPdfPageErrors()
        {
            string src = Blank("src.pdf", 1);
            var pdf = new PdfMngr();
            // Each call changes one input, so the checks fire in turn: missing HTML, page 9 beyond
            // a one-page file, missing source PDF, and missing destination directory.
            Assert.False(pdf.AddHtmlToPdfPage(src, File("out.pdf"), File("none.html"), 1, 0, 0, 0, 0));
            Assert.Equal("Html path not found", pdf.RetObjErr);
            System.IO.File.WriteAllText(File("add.html"), "<p>x</p>");
            Assert.False(pdf.AddHtmlToPdfPage(src, File("out.pdf"), File("add.html"), 9, 0, 0, 0, 0));
            Assert.Equal("Page not match", pdf.RetObjErr);
            Assert.False(pdf.AddHtmlToPdfPage(File("none.pdf"), File("out.pdf"), File("add.html"), 1, 0, 0, 0, 0));
            Assert.Equal("pdfFileOrigine " + File("none.pdf") + " not found.", pdf.RetObjErr);
            Assert.False(pdf.AddHtmlToPdfPage(src, File("missing/out.pdf"), File("add.html"), 1, 0, 0, 0, 0));
            Assert.Equal("Destination directory not found : " + File("missing/out.pdf") + ".", pdf.RetObjErr);
        }

        [Fact]
        public void LicenceKeyIsCheckedBeforeItIsKept()
        {
            // The HIQK setter checks the key and leaves "Invalid Key" in RetObjErr for a short or
            // blank value.
            var pdf = new PdfMngr { HIQK = "too-short" };
            Assert.Equal("Invalid Key", pdf.RetObjErr);
            pdf.HIQK = " ";
            Assert.Equal("Invalid Key", pdf.RetObjErr);
            // ConsolideHIQK makes the same check and returns false; ImgMngr treats an empty key
            // the same way.
            Assert.False(pdf.ConsolideHIQK("too-short"));
            Assert.Equal("Invalid Key", pdf.RetObjErr);
            var img = new ImgMngr();
            Assert.False(img.ConsolideHIQK(""));
            Assert.Equal("Invalid Key", img.RetObjErr);
        }

        [Fact]
        public void HtmlToImageRefusesWithoutItsSerialNumber()
        {
            System.IO.File.WriteAllText(File("img.html"), "<p>x</p>");
            var img = new ImgMngr { Source = File("img.html"), Destination = File("img.png"), ImgageType = "PNG" };
            // Without a serial number the conversion is refused before any output, so there is no
            // image file and no Base64Result.
            Assert.False(img.ConvertHtmlToImage());
            Assert.Equal("Serial Number is Missing.", img.RetObjErr);
            Assert.False(System.IO.File.Exists(File("img.png")));
            Assert.Null(img.Base64Result);

            string extension;
            // GetImageFormat ignores case, gives a lower-case extension, and falls back to PNG for
            // an unknown or null name.
            Assert.Equal(ImageFormat.Jpeg, img.GetImageFormat("jpg", out extension));
            Assert.Equal("jpg", extension);
            Assert.Equal(ImageFormat.Tiff, img.GetImageFormat("TIFF", out extension));
            Assert.Equal("tiff", extension);
            Assert.Equal(ImageFormat.Png, img.GetImageFormat("other", out extension));
            Assert.Equal("png", extension);
            Assert.Equal(ImageFormat.Png, img.GetImageFormat(null, out extension));
        }

        [Fact]
        public void ConvertPointBetweenPointsAndCentimetres()
        {
            // The factor is pinned exactly. 56.685714 is twice it, so it reads back as 2 cm to
            // four decimals, and 0 maps to 0.
            Assert.Equal(28.342857f, ConvertPoint.CmToPoint(1));
            Assert.Equal(2, ConvertPoint.PointToCm(56.685714f), 4);
            Assert.Equal(0f, ConvertPoint.PointToCm(0));
        }
    }
}
