/*
 * Exposes a COM-visible object that renders an HTML page, given as a URL, a file path or raw
 * markup, into an image. Callers first set properties such as HIQK, Source, Destination,
 * ImgageType and DestinationFormat, then call ConvertHtmlToImage, which checks the inputs,
 * resolves the source, sets up an HtmlToImage converter, and then writes the image to a file, a
 * base64 string, or both. Failures are reported as a false return, with the message left in
 * RetObjErr. GetImageFormat maps the type name to a GDI+ format and a file extension.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using HiQPdf;
using System.IO;
using System.Text;

namespace BraleFen
{
    /// <summary>
    /// Classe pour convertir une page HTML en image
    /// </summary>
    [Guid("7D080798-E7A3-45C2-8356-B7C4D7A5EEFD")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Description("Objet pour HiQPdf")]
    public class ImgMngr
    {
        /// <summary>
        /// Holds the message of the last failure from ConsolideHIQK or ConvertHtmlToImage; a
        /// successful call does not clear it.
        /// </summary>
        [ComVisible(true)]
        public string RetObjErr { get; set; }

        /// <summary>
        /// Passed to the converter as its SerialNumber; ConvertHtmlToImage refuses to run when this
        /// is null or empty.
        /// </summary>
        [ComVisible(true)]
        public string HIQK { get; set; }

        [ComVisible(true)]
        public bool TransparentImage { get; set; } = true;

        /// <summary>
        /// Bit flags: bit 1 saves to the Destination file and bit 2 fills Base64Result, so 3 does
        /// both; only the exact value 2 skips the Destination checks.
        /// </summary>
        [ComVisible(true)]
        public int DestinationFormat { get; set; } = 1;

        // encodage du fichier html
        private int _HtmlFileEncoding = Encoding.UTF8.CodePage;

        /// <summary>
        /// Code page identifier given to Encoding.GetEncoding when a source file is read; an
        /// unknown code page surfaces as the source-file read error.
        /// </summary>
        [ComVisible(true)]
        public int HtmlFileEncoding
        {
            get { return _HtmlFileEncoding; }
            set { _HtmlFileEncoding = value; }
        }

        [ComVisible(true)]
        public int BrowserWidth { get; set; } = 1;

        [ComVisible(true)]
        public int HtmlLoadedTimeout { get; set; } = 15;

        /// <summary>
        /// Set only when DestinationFormat has bit 2; the image is encoded in its RawFormat while
        /// the prefix always names GIF.
        /// </summary>
        [ComVisible(true)]
        public string Base64Result { get; set; }

        /// <summary>
        /// Ajoute la clé HIQPDF Web Services
        /// </summary>
        [ComVisible(true)]
        public bool ConsolideHIQK(String hiqk)
        {
            // Any exception from the write is caught and turned into a false return, with its
            // message kept in RetObjErr.
            try
            {
                // Ecrit la Licence
                PdfMngrFactory.WriteHIQK(hiqk);
                return true;
            }
            catch (Exception ex)
            {
                RetObjErr = ex.Message;
                return false;
            }
        }

        [ComVisible(true)]
        public string Destination { get; set; }

        [ComVisible(true)]
        public string Source { get; set; }

        /// <summary>
        /// Format name read by GetImageFormat; it decides both the saved format and the extension
        /// forced onto Destination.
        /// </summary>
        [ComVisible(true)]
        public string ImgageType { get; set; }

        private HiQPdf.ConversionTriggerMode _TriggerMode;

        [ComVisible(true)]
        [Description("0 (auto) : Le render du PDF se fait Immediatement, 1 (WaitTime) : Le render du PDF se fait après la valeur de WaitBeforeConvert, 2 (Manual) : Le render se fait lorsque la fonction javascript hiqPdfConverter.startConversion() est executée.")]
        public int TriggerMode
        {
            get
            {
                return ((int)_TriggerMode);
            }
            set
            {
                // Values outside 0 to 2 fall back to Auto, so setting 7 and reading it back gives
                // 0.
                switch (value)
                {
                    case 0: _TriggerMode = ConversionTriggerMode.Auto; break;
                    case 1: _TriggerMode = ConversionTriggerMode.WaitTime; break;
                    case 2: _TriggerMode = ConversionTriggerMode.Manual; break;
                    default: _TriggerMode = ConversionTriggerMode.Auto; break;
                }
            }
        }

        [ComVisible(true)]
        [Description("Temps en seconde avant le render du pdf (uniquement si TriggerMode=1")]
        public int WaitBeforeConvert { get; set; }

        [ComVisible(true)]
        public string BaseUrl { get; set; }

        [ComVisible(true)]
        public bool ConvertHtmlToImage()
        {
            if (string.IsNullOrEmpty(HIQK))
            {
                RetObjErr = "Serial Number is Missing.";
                return false;
            }

            // conversion url / fichier
            if (DestinationFormat != 2)
            {

                if (string.IsNullOrEmpty(Destination))
                {
                    RetObjErr = "Destination filename is empty.";
                    return false;
                }

                // check if destination directory exist
                string destDir = Path.GetDirectoryName(Destination);
                // A bare file name such as "page.png" has no directory part, so GetDirectoryName
                // returns an empty string and the call fails here.
                if (string.IsNullOrEmpty(destDir))
                {
                    RetObjErr = "Destination directory is empty : " + Destination + ".";
                    return false;
                }
                if (!Directory.Exists(destDir))
                {
                    RetObjErr = "Destination directory not found : " + Destination + ".";
                    return false;
                }
            }

            // check html source
            if (string.IsNullOrEmpty(Source))
            {
                RetObjErr = "Html source is empty.";
                return false;
            }

            string htmlString = Source;
            bool isUrl = false;

            // url ou string
            if (Source.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                Source.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                isUrl = true;
            }


            // A non-URL Source shorter than 255 characters is treated as a file path and must
            // exist; longer text is passed on as HTML markup, so short inline markup is rejected
            // as a missing file.
            if (Source.Length < 255 && !isUrl)
            {
                // check if html source file exist
                if (File.Exists(Source))
                {
                    try
                    {
                        // read the html file
                        Encoding htmlEncoding = Encoding.GetEncoding(_HtmlFileEncoding);
                        htmlString = File.ReadAllText(Source, htmlEncoding);
                    }
                    catch (Exception)
                    {
                        RetObjErr = "Error reading source file " + Source + ".";
                        return false;
                    }
                }
                else
                {
                    RetObjErr = "Source file not found : " + Source + ".";
                    return false;
                }
            }
            // Declared outside the try so that the finally block can dispose it whichever way the
            // conversion ends.
            Image htmlImage = null;




            // convert
            try
            {
                // Create the HTML to Image converter
                HtmlToImage htmlToImageConverter = new HtmlToImage
                {
                    SerialNumber = HIQK,
                    HtmlLoadedTimeout = HtmlLoadedTimeout,
                    TransparentImage = TransparentImage,
                    BrowserWidth = BrowserWidth,
                    TriggerMode = _TriggerMode,
                    WaitBeforeConvert = WaitBeforeConvert
                };


                ImageFormat format = null;
                // The format is resolved before rendering only when a file is written; with
                // DestinationFormat 2 it stays null and is never used.
                if ((DestinationFormat & 1) == 1)
                {
                    string extension;
                    format = GetImageFormat(ImgageType, out extension);

                    // Transparency is kept only for GIF and PNG output; every other format turns
                    // it off on the converter, whatever TransparentImage holds.
                    if (format != ImageFormat.Gif && format != ImageFormat.Png)
                    {
                        htmlToImageConverter.TransparentImage = false;
                    }

                    // The extension always follows the resolved format, so "out\page.html" with
                    // type "jpeg" is saved as "out\page.jpg".
                    Destination = Path.ChangeExtension(Destination, extension);
                }

                // render the Image
                if (isUrl)
                {
                    // The converter returns an array of images, and only the first one is kept.
                    htmlImage = htmlToImageConverter.ConvertUrlToImage(htmlString)[0];
                }
                else
                {
                    htmlImage = htmlToImageConverter.ConvertHtmlToImage(htmlString, BaseUrl)[0];
                }



                // save destination file
                if ((DestinationFormat & 1) == 1)
                {
                    htmlImage.Save(Destination, format);
                }

                // Checked on its own, separately from the file branch, so DestinationFormat 3
                // writes the file and also fills Base64Result.
                if ((DestinationFormat & 2) == 2)
                {
                    using (var m = new MemoryStream())
                    {
                        htmlImage.Save(m, htmlImage.RawFormat);
                        var imageBytes = m.ToArray();

                        Base64Result = "data:image/gif;base64," + Convert.ToBase64String(imageBytes);
                    }
                }




            }
            catch (Exception ex)
            {
                RetObjErr = "Image conversion error : " + ex.Message;
                return false;
            }
            finally
            {
                // Releases the GDI+ image after a success and after a failed save alike.
                if (htmlImage != null)
                {
                    htmlImage.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Matching ignores case and null is read as an empty string, so "Jpg" gives Jpeg with
        /// "jpg", while null or any unknown name gives Png with "png".
        /// </summary>
        public ImageFormat GetImageFormat(string strFormat, out string extension)
        {
            ImageFormat format = ImageFormat.Png;

            switch ((strFormat ?? "").ToUpper())
            {
                case "BMP":
                    format = ImageFormat.Bmp;
                    extension = "bmp";
                    break;
                case "EMF":
                    format = ImageFormat.Emf;
                    extension = "emf";
                    break;
                case "EXIF":
                    format = ImageFormat.Exif;
                    extension = "exif";
                    break;
                case "GIF":
                    format = ImageFormat.Gif;
                    extension = "gif";
                    break;
                case "ICON":
                    format = ImageFormat.Icon;
                    extension = "ico";
                    break;
                case "JPEG":
                    format = ImageFormat.Jpeg;
                    extension = "jpg";
                    break;
                case "JPG":
                    format = ImageFormat.Jpeg;
                    extension = "jpg";
                    break;
                case "PNG":
                    format = ImageFormat.Png;
                    extension = "png";
                    break;
                case "TIFF":
                    format = ImageFormat.Tiff;
                    extension = "tiff";
                    break;
                case "WMF":
                    format = ImageFormat.Wmf;
                    extension = "wmf";
                    break;
                default:
                    format = ImageFormat.Png;
                    extension = "png";
                    break;
            }

            return format;
        }

        /// <summary>
        /// Walks the installed GDI+ decoders and returns the first whose FormatID equals the format
        /// Guid, or null when none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

    }
}
