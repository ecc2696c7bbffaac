using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using HiQPdf;


namespace BraleFen
{
    /// <summary>
    /// Converts HTML to A4 PDF and edits existing PDF files. Public lengths go through
    /// ConvertPoint.CmToPoint on set and PointToCm on get, and the private fields hold the
    /// converted values. ConvertHtmlToPdf reports errors in MsgErr, while the other methods use
    /// RetObjErr and, where present, bigRetMsg.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5D1B4A3B-33F1-440E-9367-F64C2B6C7D90")]
    [System.ComponentModel.Description("Objet pour HiQPdf")]
    public class PdfMngr
    {
        /// <summary>
        /// Largeur du navigateur internet, par defaut = 1200
        /// </summary>
        [ComVisible(true)]
        public int BrowserWidth { get; set; } = 1200;

        /// <summary>
        /// Hauteur du navigateur internet, par defaut = -1 (non utilise)
        /// </summary>
        public int BrowserHeight { get; set; } = -1;

        /// <summary>
        /// Increment pour ajout Watermark
        /// </summary>
        [ComVisible(true)]
        public string AddWaterInc { get; set; } = "";

        /// <summary>
        /// FooterFontFamily, par defaut = Times New Roman
        /// </summary>
        [ComVisible(true)]
        public string FooterFontFamily { get; set; } = "Times New Roman";

        /// <summary>
        /// Taille de police ,par defaut = 8
        /// </summary>
        [ComVisible(true)]
        public int FooterFontSize { get; set; } = 8;


        [ComVisible(true)]
        private int _PageCount;

        /// <summary>
        /// Encodage du fichier html passe en argument, par defaut utf8 (65001)
        /// </summary>
        private int _HtmlFileEncoding = Encoding.UTF8.CodePage;

        [ComVisible(true)]
        private string _FooterTextCenter = "Page {CrtPage} of {PageCount}";

        private float _FooterHtmlX;

        [ComVisible(true)]
        private float _FooterHtmlY;

        /// <summary>
        /// Held in converted units; FooterHeight exposes it through PointToCm.
        /// </summary>
        private float _FooterHeight = 50;

        private string _MarginLeftDefinition = "";

        private string _MarginRightDefinition = "";

        private string _MarginBottomDefinition = "";

        private string _MarginTopDefinition = "";

        /// <summary>
        /// Per-page margins keyed by the page number the page event receives, where 1 is the first
        /// page. Entries only accumulate for the life of the object.
        /// </summary>
        private Dictionary<int, PdfMargins> _MarginDetail = new Dictionary<int, PdfMargins>();

        private PdfMargins _PdfMargins = new PdfMargins(0);

        /// <summary>
        /// -1 on a side means "not set"; the page event then uses the base margin for that side on
        /// page 1.
        /// </summary>
        private PdfMargins _FirstPagePdfMargins = new PdfMargins(-1);

        private ConversionTriggerMode _TriggerMode = ConversionTriggerMode.Auto;

        private PdfPageOrientation _PageOrientation = PdfPageOrientation.Portrait;


        public PdfMngr()
        {
        }


        /// <summary>
        /// La clé de licence
        /// </summary>
        [ComVisible(true)]
        public string HIQK
        {
            // The getter always returns an empty string. The setter clears RetObjErr first, so
            // right after an assignment RetObjErr is empty unless that assignment threw.
            private get
            {
                return "";
            }
            set
            {
                try
                {
                    RetObjErr = "";
                    PdfMngrFactory.SerialNumber = value;
                }
                catch (Exception ex)
                {
                    RetObjErr = ex.Message;
                }
            }
        }

        /// <summary>
        /// Ecriture de la HIQK
        /// </summary>
        /// <param name="hiqk"></param>
        /// <returns></returns>
        [ComVisible(true)]
        public bool ConsolideHIQK(string hiqk)
        {
            try
            {
                PdfMngrFactory.WriteHIQK(hiqk);
                return true;
            }
            catch (Exception ex)
            {
                RetObjErr = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Message d'erreur de la derniere action
        /// </summary>
        public String MsgErr { get; set; }

        /// <summary>
        /// Nombre de pages du PDF genere
        /// </summary>
        public int PageCount
        {
            get
            {
                return _PageCount;
            }
            private set
            {
                _PageCount = value;
            }
        }

        /// <summary>
        /// Message de l'erreur.
        /// </summary>
        [ComVisible(true)]
        public string RetObjErr { get; set; }

        /// <summary>
        /// Html à mettre dans le pied de page, si il contient du texte alors le passage des arguments footerTextLeft, footerTextCenter et footerTextRight ne fonctionne pas (mais pas d'erreur)
        /// Penser à remplacer les i par i\ pour les différents appels (probleme de BaseUrl)
        /// </summary>
        [ComVisible(true)]
        public string FooterHtml { get; set; }

        /// <summary>
        /// Position X du Html de FooterHtml
        /// </summary>
        [ComVisible(true)]
        public float FooterHtmlX
        {
            get
            {
                return ConvertPoint.PointToCm(_FooterHtmlX);
            }
            set
            {
                _FooterHtmlX = ConvertPoint.CmToPoint(value);
            }
        }


        public float FooterHtmlY
        {
            get
            {
                return ConvertPoint.PointToCm(_FooterHtmlY);
            }
            set
            {
                _FooterHtmlY = ConvertPoint.CmToPoint(value);
            }
        }

        /// <summary>
        /// Texte aligné à gauche dans le footer
        /// </summary>
        [ComVisible(true)]
        public string FooterTextLeft { get; set; }

        /// <summary>
        /// Texte aligné à droite dans le footer
        /// </summary>
        [ComVisible(true)]
        public string FooterTextRight { get; set; }

        /// <summary>
        /// Texte aligné à droite dans le footer
        /// </summary>
        [ComVisible(true)]
        public string FooterTextRight2 { get; set; }

        /// <summary>
        /// Texte centré dans le footer tel que si il contient le texte "{CrtPage}" il est remplacer par le numero de page
        /// Par defaut "Page {CrtPage} of {PageCount}".
        /// </summary>
        public string FooterTextCenter
        {
            get
            {
                return _FooterTextCenter;
            }
            set
            {
                _FooterTextCenter = value;
            }
        }

        /// <summary>
        /// Si true alors avec footer
        /// </summary>
        [ComVisible(true)]
        public bool WithFooter { get; set; }

        /// <summary>
        /// Taille du footer
        /// </summary>
        [ComVisible(true)]
        public float FooterHeight
        {
            get
            {
                return ConvertPoint.PointToCm(_FooterHeight);
            }
            set
            {
                _FooterHeight = ConvertPoint.CmToPoint(value);
            }
        }

        /// <summary>
        /// Footer sur la premiere page du document.
        /// </summary>
        [ComVisible(true)]
        public bool FooterOnFirstPage { get; set; }

        /// <summary>
        /// Each assignment parses the string and merges it into the per-page margins at once, and
        /// earlier entries are never removed. A page met for the first time copies its other three
        /// sides from the base margins as they are now. Set MarginLeft, MarginTop and the other
        /// base sides before any definition string, because later base changes do not reach pages
        /// already listed. Items are "page#value" joined by "|", and the page may be a range, e.g.
        /// "1#2.5|3-5#1". The value must not be null.
        /// </summary>
        [ComVisible(true)]
        public string MarginLeftDefinition
        {
            get
            {
                return _MarginLeftDefinition;
            }
            set
            {
                _MarginLeftDefinition = value;
                BuildMarginDetail(_MarginLeftDefinition, MarginType.Left);
            }
        }

        [ComVisible(true)]
        public string MarginRightDefinition
        {
            get
            {
                return _MarginRightDefinition;
            }
            set
            {
                _MarginRightDefinition = value;
                BuildMarginDetail(_MarginRightDefinition, MarginType.Right);
            }
        }

        [ComVisible(true)]
        public string MarginBottomDefinition
        {
            get
            {
                return _MarginBottomDefinition;
            }
            set
            {
                _MarginBottomDefinition = value;
                BuildMarginDetail(_MarginBottomDefinition, MarginType.Bottom);
            }
        }

        [ComVisible(true)]
        public string MarginTopDefinition
        {
            get
            {
                return _MarginTopDefinition;
            }
            set
            {
                _MarginTopDefinition = value;
                BuildMarginDetail(_MarginTopDefinition, MarginType.Top);
            }
        }

        private void BuildMarginDetail(string toAdd, MarginType marginType)
        {
            string[] buffer = toAdd.Split('|');
            if (buffer.Length == 0)
            {
                return;
            }
            for (int i = 0; i < buffer.Length; i++)
            {
                // Items without exactly one "#", such as "2" or "2#1#3", are skipped.
                string[] buff2 = buffer[i].Split('#');
                if (buff2.Length != 2)
                {
                    continue;
                }
                // A range like "3-5#1" is expanded to "3#1|4#1|5#1" and parsed again. A reversed
                // range such as "5-3" is skipped, and a negative bound splits into three parts and
                // is ignored.
                if (buff2[0].Contains("-"))
                {
                    string[] buff3 = buff2[0].Split('-');
                    if (buff3.Length == 2)
                    {
                        int debut;
                        int fin;
                        if (int.TryParse(buff3[0], out debut) && int.TryParse(buff3[1], out fin))
                        {
                            if (fin < debut)
                            {
                                continue;
                            }
                            string tmp = "";
                            string sep = "";
                            for (int j = debut; j < fin + 1; j++)
                            {
                                tmp = tmp + sep + j.ToString() + "#" + buff2[1];
                                sep = "|";
                            }
                            if (tmp != "")
                            {
                                BuildMarginDetail(tmp, marginType);
                            }
                        }
                    }
                }
                else
                {
                    int key;
                    float valeur;
                    // Only digits and a point are accepted for the value: "2.5" works, while
                    // "2,5", "-1" and " 2.5" are rejected, so a definition cannot give a negative
                    // margin.
                    if (int.TryParse(buff2[0], out key) && float.TryParse(buff2[1], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out valeur))
                    {
                        UpdateMarginDetail(marginType, key, valeur);
                    }
                }
            }
        }

        /// <summary>
        /// Example: with MarginTop = 1 and then MarginLeftDefinition = "2#3", page 2 gets left 3
        /// and top 1, with right and bottom taken from the base margins. A later
        /// MarginTopDefinition = "2#4" then changes only its top.
        /// </summary>
        private void UpdateMarginDetail(MarginType marginType, int pageNumber, float marginCm)
        {
            if (!_MarginDetail.ContainsKey(pageNumber))
            {
                PdfMargins item = new PdfMargins();
                switch (marginType)
                {
                    case MarginType.Left:
                        item.Left = ConvertPoint.CmToPoint(marginCm);
                        item.Right = _PdfMargins.Right;
                        item.Bottom = _PdfMargins.Bottom;
                        item.Top = _PdfMargins.Top;
                        break;

                    case MarginType.Right:
                        item.Right = ConvertPoint.CmToPoint(marginCm);
                        item.Left = _PdfMargins.Left;
                        item.Bottom = _PdfMargins.Bottom;
                        item.Top = _PdfMargins.Top;
                        break;

                    case MarginType.Bottom:
                        item.Bottom = ConvertPoint.CmToPoint(marginCm);
                        item.Left = _PdfMargins.Left;
                        item.Right = _PdfMargins.Right;
                        item.Top = _PdfMargins.Top;
                        break;

                    case MarginType.Top:
                        item.Top = ConvertPoint.CmToPoint(marginCm);
                        item.Left = _PdfMargins.Left;
                        item.Right = _PdfMargins.Right;
                        item.Bottom = _PdfMargins.Bottom;
                        break;
                }
                _MarginDetail.Add(pageNumber, item);
            }
            else
            {
                PdfMargins item = _MarginDetail[pageNumber];
                switch (marginType)
                {
                    case MarginType.Left:
                        item.Left = ConvertPoint.CmToPoint(marginCm);
                        break;

                    case MarginType.Right:
                        item.Right = ConvertPoint.CmToPoint(marginCm);
                        break;

                    case MarginType.Bottom:
                        item.Bottom = ConvertPoint.CmToPoint(marginCm);
                        break;

                    case MarginType.Top:
                        item.Top = ConvertPoint.CmToPoint(marginCm);
                        break;
                }
            }
        }

        /// <summary>
        /// Marge gauche du PDF genere, par defaut = 0
        /// </summary>
        [ComVisible(true)]
        public float MarginLeft
        {
            get
            {
                return ConvertPoint.PointToCm(_PdfMargins.Left);
            }
            set
            {
                _PdfMargins.Left = ConvertPoint.CmToPoint(value);
            }
        }

        /// <summary>
        /// Marge droite du PDF genere, par defaut = 0
        /// </summary>
        [ComVisible(true)]
        public float MarginRight
        {
            get
            {
                return ConvertPoint.PointToCm(_PdfMargins.Right);
            }
            set
            {
                _PdfMargins.Right = ConvertPoint.CmToPoint(value);
            }
        }

        /// <summary>
        /// Marge haute du PDF genere, par defaut = 0
        /// </summary>
        [ComVisible(true)]
        public float MarginTop
        {
            get
            {
                return ConvertPoint.PointToCm(_PdfMargins.Top);
            }
            set
            {
                _PdfMargins.Top = ConvertPoint.CmToPoint(value);
            }
        }

        /// <summary>
        /// Marge basse du PDF genere, par defaut = 0
        /// </summary>
        [ComVisible(true)]
        public float MarginBottom
        {
            get
            {
                return ConvertPoint.PointToCm(_PdfMargins.Bottom);
            }
            set
            {
                _PdfMargins.Bottom = ConvertPoint.CmToPoint(value);
            }
        }

        /// <summary>
        /// Sets all four base sides at once, and the getter always returns 0. Pages already listed
        /// in the definitions keep their earlier values.
        /// </summary>
        [ComVisible(true)]
        public float Margins
        {
            private get
            {
                return 0;
            }
            set
            {
                _PdfMargins.Left = ConvertPoint.CmToPoint(value);
                _PdfMargins.Right = ConvertPoint.CmToPoint(value);
                _PdfMargins.Top = ConvertPoint.CmToPoint(value);
                _PdfMargins.Bottom = ConvertPoint.CmToPoint(value);
            }
        }

        /// <summary>
        /// Marge gauche du PDF genere pour la PREMIERE PAGE, par defaut = -1 => non definie
        /// </summary>
        [ComVisible(true)]
        public float FirstPageMarginLeft
        {
            get
            {
                return ConvertPoint.PointToCm(_FirstPagePdfMargins.Left);
            }
            set
            {
                // Any negative input stores the -1 marker, and the getter then returns
                // PointToCm(-1) rather than -1.
                _FirstPagePdfMargins.Left = ((value >= 0f) ? ConvertPoint.CmToPoint(value) : (-1f));
            }
        }

        /// <summary>
        /// Marge droite du PDF genere pour la PREMIERE PAGE, par defaut = -1 => non definie
        /// </summary>
        [ComVisible(true)]
        public float FirstPageMarginRight
        {
            get
            {
                return ConvertPoint.PointToCm(_FirstPagePdfMargins.Right);
            }
            set
            {
                _FirstPagePdfMargins.Right = ((value >= 0f) ? ConvertPoint.CmToPoint(value) : (-1f));
            }
        }

        /// <summary>
        /// Marge haute du PDF genere pour la PREMIERE PAGE, par defaut = -1 => non definie
        /// </summary>
        [ComVisible(true)]
        public float FirstPageMarginTop
        {
            get
            {
                return ConvertPoint.PointToCm(_FirstPagePdfMargins.Top);
            }
            set
            {
                _FirstPagePdfMargins.Top = ((value >= 0f) ? ConvertPoint.CmToPoint(value) : (-1f));
            }
        }

        /// <summary>
        /// Marge basse du PDF genere pour la PREMIERE PAGE, par defaut = -1 => non definie
        /// </summary>
        [ComVisible(true)]
        public float FirstPageMarginBottom
        {
            get
            {
                return ConvertPoint.PointToCm(_FirstPagePdfMargins.Bottom);
            }
            set
            {
                _FirstPagePdfMargins.Bottom = ((value >= 0f) ? ConvertPoint.CmToPoint(value) : (-1f));
            }
        }

        [ComVisible(true)]
        public float FirstPageMargins
        {
            private get
            {
                return 0;
            }
            set
            {
                _FirstPagePdfMargins.Left = ((value >= 0f) ? ConvertPoint.CmToPoint(value) : (-1f));
                _FirstPagePdfMargins.Right = ((value >= 0f) ? ConvertPoint.CmToPoint(value) : (-1f));
                _FirstPagePdfMargins.Top = ((value >= 0f) ? ConvertPoint.CmToPoint(value) : (-1f));
                _FirstPagePdfMargins.Bottom = ((value >= 0f) ? ConvertPoint.CmToPoint(value) : (-1f));
            }
        }

        /// <summary>
        /// 0 (auto) : Le render du PDF se fait Immediatement
        /// 1 (WaitTime) : Le render du PDF se fait après la valeur de WaitBeforeConvert
        /// 2 (Manual) : Le render se fait lorsque la fonction javascript hiqPdfConverter.startConversion() est executée 
        /// </summary>
        [ComVisible(true)]
        [System.ComponentModel.Description("0 (auto) : Le render du PDF se fait Immediatement, 1 (WaitTime) : Le render du PDF se fait après la valeur de WaitBeforeConvert, 2 (Manual) : Le render se fait lorsque la fonction javascript hiqPdfConverter.startConversion() est executée.")]
        public int TriggerMode
        {
            get
            {
                return ((int)_TriggerMode);
            }
            set
            {
                // Values outside 0 to 2 fall back to Auto.
                switch (value)
                {
                    case 0:
                        _TriggerMode = ConversionTriggerMode.Auto;
                        break;

                    case 1:
                        _TriggerMode = ConversionTriggerMode.WaitTime;
                        break;

                    case 2:
                        _TriggerMode = ConversionTriggerMode.Manual;
                        break;

                    default:
                        _TriggerMode = ConversionTriggerMode.Auto;
                        break;
                }
            }
        }

        /// <summary>
        /// Temps en seconde avant le render du pdf (uniquement si TriggerMode=1"
        /// </summary>
        [ComVisible(true)]
        [System.ComponentModel.Description("Temps en seconde avant le render du pdf (uniquement si TriggerMode=1")]
        public int WaitBeforeConvert { get; set; }

        [ComVisible(true)]
        public string BaseUrl { get; set; }

        /// <summary>
        /// Type de média utilise pour la sélection des CSS
        /// </summary>
        [ComVisible(true)]
        public string MediaType { get; set; }

        /// <summary>
        /// Encodage du fichier html passe en argument, par defaut utf8 (65001)
        /// </summary>
        [ComVisible(true)]
        public int HtmlFileEncoding
        {
            get => _HtmlFileEncoding;
            set => _HtmlFileEncoding = value;
        }

        /// <summary>
        /// Orientation du document PDF
        /// 0 => Portrait
        /// 1 => Landscape
        /// </summary>
        [ComVisible(true)]
        public int PageOrientation
        {
            get => (int)_PageOrientation;
            set
            {
                // Values other than 0 and 1 are ignored, and the previous orientation stays.
                switch (value)
                {
                    case 0:
                        _PageOrientation = PdfPageOrientation.Portrait;
                        break;

                    case 1:
                        _PageOrientation = PdfPageOrientation.Landscape;
                        break;
                }
            }
        }

        /// <summary>
        /// Sert à convertir en PDF un fichier html donné. Le fichier PDF généré est de format A4.
        /// </summary>
        /// <param name="htmlFile">fichier html source</param>
        /// <param name="pdfFileName">fichier PDF généré résultat</param>
        /// <returns>true si OK</returns>
        [ComVisible(true)]
        public bool ConvertHtmlFileToPdf(string htmlFile, string pdfFileName)
        {
            string htmlString = "";
            MsgErr = "";

            // Reading errors, such as an unknown code page in HtmlFileEncoding, are not caught
            // here and reach the caller.
            if (File.Exists(htmlFile))
            {
                var htmlEncoding = Encoding.GetEncoding(_HtmlFileEncoding);
                htmlString = File.ReadAllText(htmlFile, htmlEncoding);
                return ConvertHtmlToPdf(htmlString, pdfFileName);
            }
            else
            {
                MsgErr = htmlFile + " not found.";
                return false;
            }
        }

        /// <summary>
        /// Sert à convertir en PDF une chaine de code Html donnée. Le fichier PDF généré est de format A4
        /// </summary>
        /// <param name="htmlString">source à convertir</param>
        /// <param name="pdfFileName">fichier PDF généré résultat</param>
        /// <returns>true si OK</returns>
        [ComVisible(true)]
        [System.ComponentModel.Description("testconverter")]
        public bool ConvertHtmlToPdf(string htmlString, string pdfFileName)
        {
            // Marks the count as unknown. This method never sets a real count; only GetPageCount
            // and Merge do.
            _PageCount = -1;

            // test if destination directory exist
            FileInfo fiDest = new FileInfo(pdfFileName);
            if (!fiDest.Directory.Exists)
            {
                MsgErr = fiDest.Directory.FullName + " Destination directory not exist";
                return false;
            }

            // creation du convertisseur
            HtmlToPdf converter = PdfMngrFactory.Create();

            // set footer if enabled
            try
            {
                // The footer and the page event are set before the converter settings below. The
                // event later hides the footer on page 1 unless FooterOnFirstPage is true.
                if (WithFooter)
                {
                    SetFooter(converter.Document);
                }

                converter.PageCreatingEvent += HtmlToPdfConverter_PageCreatingEvent;
            }
            catch (Exception e1)
            {
                MsgErr = "MsgErr1 : " + e1.Message;
                return false;
            }

            // Attributs du convertisseur
            try
            {
                // Largeur de navigateur
                converter.BrowserWidth = BrowserWidth;
                // -1 keeps the converter's own height.
                if (BrowserHeight != -1)
                {
                    converter.BrowserHeight = BrowserHeight; // Hauteur de chargement, tout va bien ...
                }

                // Page size
                converter.Document.PageSize = PdfPageSize.A4;

                // Orientation de la page
                converter.Document.PageOrientation = _PageOrientation;

                // Standard PDF
                converter.Document.PdfStandard = PdfStandard.Pdf;

                // marge
                converter.Document.Margins.Right = _PdfMargins.Right;
                // Document-wide margins, which the page event then overrides page by page.
                converter.Document.Margins.Left = _PdfMargins.Left;
                converter.Document.Margins.Top = _PdfMargins.Top;
                converter.Document.Margins.Bottom = _PdfMargins.Bottom;

                // conversion mode
                converter.TriggerMode = _TriggerMode;

                // Select media type used for html convertion
                if (!string.IsNullOrEmpty(MediaType))
                {
                    // Matching ignores case, and any other value leaves the converter's media type
                    // as it is.
                    switch (MediaType.ToUpper())
                    {
                        case "SCREEN":
                            // Not necessary; Used to reset the media type if it was changed to "print"
                            converter.MediaType = null;
                            break;
                        case "PRINT":
                            // By setting "print" media css from html document is also loaded and used
                            converter.MediaType = "print";
                            break;
                    }
                }

                // attente avant le rendu
                converter.WaitBeforeConvert = WaitBeforeConvert;
            }
            catch (Exception e2)
            {
                MsgErr = "MsgErr2 : " + e2.Message;
                return false;
            }

            // conversion du html
            try
            {
                converter.ConvertHtmlToFile(htmlString, BaseUrl, pdfFileName);
            }
            catch (Exception e3)
            {
                // Appended to any message already in MsgErr, which this method does not clear.
                MsgErr = MsgErr + "MsgErr3 : " + e3.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Event de creation de chaque page lorsqu'aucunw marge personnalisee.
        /// Sert pour les marges des premières pages
        /// </summary>
        /// <param name="eventParams"></param>
        private void HtmlToPdfConverter_PageCreatingEvent(PdfPageCreatingParams eventParams)
        {
            PdfPage htmlToPdfPage = eventParams.PdfPage;
            int pageNumber = eventParams.PdfPageNumber;

            // desactivation du footer sur la premiere page
            if (!FooterOnFirstPage && pageNumber == 1)
            {
                htmlToPdfPage.DisplayFooter = false;
            }

            // A per-page entry replaces all four sides and returns early, so on page 1 it also
            // overrides every FirstPage margin. The footer hiding above runs first and applies
            // either way.
            if (_MarginDetail.ContainsKey(pageNumber))
            {
                htmlToPdfPage.Margins.Bottom = _MarginDetail[pageNumber].Bottom;
                htmlToPdfPage.Margins.Top = _MarginDetail[pageNumber].Top;
                htmlToPdfPage.Margins.Left = _MarginDetail[pageNumber].Left;
                htmlToPdfPage.Margins.Right = _MarginDetail[pageNumber].Right;
                return;
            }

            // bottom margins
            if (pageNumber == 1 && _FirstPagePdfMargins.Bottom != -1)
            {
                htmlToPdfPage.Margins.Bottom = _FirstPagePdfMargins.Bottom;
            }
            else
            {
                htmlToPdfPage.Margins.Bottom = _PdfMargins.Bottom;
            }

            // top margins
            if (pageNumber == 1 && _FirstPagePdfMargins.Top != -1)
            {
                htmlToPdfPage.Margins.Top = _FirstPagePdfMargins.Top;
            }
            else
            {
                htmlToPdfPage.Margins.Top = _PdfMargins.Top;
            }

            // left margins
            if (pageNumber == 1 && _FirstPagePdfMargins.Left != -1)
            {
                htmlToPdfPage.Margins.Left = _FirstPagePdfMargins.Left;
            }
            else
            {
                htmlToPdfPage.Margins.Left = _PdfMargins.Left;
            }

            // right margins
            if (pageNumber == 1 && _FirstPagePdfMargins.Right != -1)
            {
                htmlToPdfPage.Margins.Right = _FirstPagePdfMargins.Right;
            }
            else
            {
                htmlToPdfPage.Margins.Right = _PdfMargins.Right;
            }
        }

        /// <summary>
        /// Set du footer du document
        /// </summary>
        /// <param name="htmlToPdfDocument"></param>
        private void SetFooter(PdfDocumentControl htmlToPdfDocument)
        {
            // enable footer display
            htmlToPdfDocument.Footer.Enabled = true;

            // set the footer height in points
            htmlToPdfDocument.Footer.Height = _FooterHeight;

            // set white background color for footer area
            htmlToPdfDocument.Footer.BackgroundColor = Color.White;

            // calculate the footer contents height
            float footerContentHeight = htmlToPdfDocument.Footer.Height;

            // font of the footer texts
            var font = new Font(new FontFamily(FooterFontFamily), FooterFontSize, GraphicsUnit.Point);

            // Footer center text
            if (!string.IsNullOrWhiteSpace(_FooterTextCenter))
            {
                // y is measured from the top of the footer. With the default height of 50, the
                // left, centre and right texts sit at 38 and FooterTextRight2 at 32, 6 higher. All
                // of them use x 5 and rely on their alignment for placement. The default centre
                // text is not empty, so it shows unless it is set blank.
                var textSection1 = new PdfText(5, footerContentHeight - 12, _FooterTextCenter, font);
                textSection1.HorizontalAlign = PdfTextHAlign.Center;
                textSection1.EmbedSystemFont = true;
                textSection1.ForeColor = Color.Black;
                htmlToPdfDocument.Footer.Layout(textSection1);
            }

            // Footer right text
            if (!string.IsNullOrWhiteSpace(FooterTextRight))
            {
                var textSection1 = new PdfText(5, footerContentHeight - 12, FooterTextRight, font);
                textSection1.HorizontalAlign = PdfTextHAlign.Right;
                textSection1.EmbedSystemFont = true;
                textSection1.ForeColor = Color.Black;
                htmlToPdfDocument.Footer.Layout(textSection1);
            }

            // Footer right text
            if (!string.IsNullOrWhiteSpace(FooterTextRight2))
            {
                var textSection1 = new PdfText(5, footerContentHeight - 18, FooterTextRight2, font);
                textSection1.HorizontalAlign = PdfTextHAlign.Right;
                textSection1.EmbedSystemFont = true;
                textSection1.ForeColor = Color.Black;
                htmlToPdfDocument.Footer.Layout(textSection1);
            }

            // Footer left text
            if (!string.IsNullOrWhiteSpace(FooterTextLeft))
            {
                var textSection1 = new PdfText(5, footerContentHeight - 12, FooterTextLeft, font);
                textSection1.HorizontalAlign = PdfTextHAlign.Left;
                textSection1.EmbedSystemFont = true;
                textSection1.ForeColor = Color.Black;
                htmlToPdfDocument.Footer.Layout(textSection1);
            }

            // Footer HTML available variables : {CrtPage}, {PageCount}, {TotalPages}, {FromPage}, {ToPage}, {PdfDocument.X}, {PdfDocument.Y}, {PdfDocument.Width}, {PdfDocument.Height}
            if (!string.IsNullOrWhiteSpace(FooterHtml))
            {
                // Laid out after the texts, at the converted FooterHtmlX and FooterHtmlY.
                PdfHtmlWithPlaceHolders footerHtml = new PdfHtmlWithPlaceHolders(_FooterHtmlX, _FooterHtmlY, FooterHtml, BaseUrl);
                htmlToPdfDocument.Footer.Layout(footerHtml);
            }
        }

        /// <summary>
        /// Ajout d'un Watermark Texte
        /// </summary>
        public bool AddWaterMarkToPDF(string pdfFileOrigine, string pdfFileDestination, string texte, float x, float y, float fontSize, string fontFamily, bool bold, bool italic, int rotation, int opacity, string foreColor, string pageSelector,ref string bigRetMsg)
        {
            // set Forecolor in "#FFFFFF" if null or empty or incorect tex.
            if (string.IsNullOrWhiteSpace(foreColor))
            {
                // An empty colour gives white, and a missing "#" is added, so "FF0000" becomes
                // "#FF0000".
                foreColor = "#FFFFFF";
            }
            if (foreColor.Substring(0, 1) != "#")
            {
                foreColor = "#" + foreColor;
            }

            // Page selector is "*" in null or empty
            if (string.IsNullOrWhiteSpace(pageSelector))
            {
                // Unlike the rotation and orientation methods, an empty selector here means every
                // page.
                pageSelector = "*";
            }

            try
            {
                // Times are read before opening and written back onto the destination after
                // saving, so the output keeps the source file's timestamps.
                DateTime creationTime = File.GetCreationTime(pdfFileOrigine);
                DateTime lastWriteTime = File.GetLastWriteTime(pdfFileOrigine);
                DateTime lastAccessTime = File.GetLastAccessTime(pdfFileOrigine);

                // combine font options
                FontStyle fontStyle = FontStyle.Regular;
                if (bold)
                {
                    fontStyle = fontStyle | FontStyle.Bold;
                }
                if (italic)
                {
                    fontStyle = fontStyle | FontStyle.Italic;
                }

                // Open existing PDF document ready to be edited
                HiQPdf.PdfDocument pdfDocument = PdfMngrFactory.OpenDocument(pdfFileOrigine);

                // Pdf non-embedded TrueType fonts are used by default
                var fnt = new Font(fontFamily, ConvertPoint.CmToPoint(fontSize), fontStyle, GraphicsUnit.Point);

                PdfFont nonEmbeddedFont = pdfDocument.CreateFont(fnt);

                PdfFont embeddedFont = pdfDocument.CreateFont(fnt, true);

                var myWaterList = DecomposePageSelector(pageSelector, pdfDocument.Pages.Count);

                // add water on defined pages
                float tmp_rotation = rotation;
                float tmp_x = x;
                float tmp_y = y;
                for (int i = 0; i < pdfDocument.Pages.Count; i++)
                {
                    // Reset for each page so that the adjustments for one rotated page do not
                    // carry over to the next.
                    tmp_x = x;
                    tmp_y = y;
                    tmp_rotation = rotation;

                    if (myWaterList.Contains(i))
                    {
                        PdfPage pdfPage = pdfDocument.Pages[i];

                        // Modif par page selon orientation
                        var r = pdfDocument.Pages[i].Rotation;
                        float tmpf3;
                        // Maps the caller's position onto a rotated page. Landscape90 swaps x and
                        // y, then mirrors y: x 2, y 5 on a page 21 high gives x 5, y 19.
                        // Landscape180 mirrors both axes, and Landscape270 swaps, then mirrors x.
                        // The page rotation is added to the text angle.
                        switch (r)
                        {
                            case PdfPageRotation.Landscape90:
                                tmpf3 = tmp_y;
                                tmp_y = tmp_x;
                                tmp_x = tmpf3;

                                tmp_y = ConvertPoint.PointToCm(pdfDocument.Pages[i].Size.Height) - tmp_y;
                                tmp_rotation = tmp_rotation + 90;
                                break;

                            case PdfPageRotation.Landscape180:
                                tmp_y = ConvertPoint.PointToCm(pdfDocument.Pages[i].Size.Height) - tmp_y;

                                tmp_x = ConvertPoint.PointToCm(pdfDocument.Pages[i].Size.Width) - tmp_x;

                                tmp_rotation = tmp_rotation + 180;
                                break;

                            case PdfPageRotation.Landscape270:

                                tmpf3 = tmp_y;
                                tmp_y = tmp_x;
                                tmp_x = tmpf3;

                                tmp_x = ConvertPoint.PointToCm(pdfDocument.Pages[i].Size.Width) - tmp_x;
                                tmp_rotation = tmp_rotation + 270;
                                break;

                            default:
                                break;
                        }

                        // add text to existing page from existing document
                        PdfText pt = null;

                        // The appended number is i + 1, the 1-based page number, not a count of
                        // stamped pages, so with "3*" the first stamped page gets 3. When only one
                        // page is selected, the plain text is used.
                        if (string.IsNullOrEmpty(AddWaterInc) || myWaterList.Count == 1)
                        {
                            pt = new PdfText(ConvertPoint.CmToPoint(tmp_x), ConvertPoint.CmToPoint(tmp_y), texte ?? "", embeddedFont);
                        }
                        else
                        {
                            // Add increment value to watermark if AddWaterInc is defined and if more than 1 page wm
                            var tmp = FormatInc(i + 1);
                            pt = new PdfText(ConvertPoint.CmToPoint(tmp_x), ConvertPoint.CmToPoint(tmp_y), texte + tmp, embeddedFont);
                        }

                        // Set destWidth to define clip area
                        pt.DestWidth = pdfDocument.Pages[i].Size.Width;
                        pt.DestHeight = pdfDocument.Pages[i].Size.Height;
                        pt.Cropping = true;
                        pt.Opacity = opacity;
                        pt.RotationAngle = tmp_rotation;

                        Color c = ColorTranslator.FromHtml("#FFFFFF");
                        try
                        {
                            c = ColorTranslator.FromHtml(foreColor);
                        }
                        catch (Exception)
                        {
                            // A colour that ColorTranslator cannot read also falls back to white.
                            c = ColorTranslator.FromHtml("#FFFFFF");
                        }

                        // Ajout de la couleur de la police
                        pt.ForeColor = c;

                        // write the text to page
                        pdfPage.Layout(pt);
                    }
                }

                // save pdf document
                try
                {
                    // Same path: the document is written to memory, closed and reopened from that
                    // stream before writing, so the source file is not held open while it is
                    // overwritten. Only the strings are compared, ignoring case, so two different
                    // spellings of one file take the other branch.
                    if (pdfFileOrigine.Equals(pdfFileDestination, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Si c'est le meme fichier : Extraire dans un stream.
                        // Fermer le document
                        // Charger le stream  dans un nouveau document
                        // Et sauvegarder sur le disque
                        var myStreamTmp = new MemoryStream();
                        pdfDocument.WriteToStream(myStreamTmp);

                        // Fermer le document
                        pdfDocument.Close();

                        // Charger le document
                        pdfDocument = PdfMngrFactory.OpenDocument(myStreamTmp);

                        myStreamTmp.Close();
                        myStreamTmp.Dispose();

                        // The path of the PDF file is the first parameter of the WriteToFile method
                        pdfDocument.WriteToFile(pdfFileDestination);

                    }
                    else
                    {
                        // The path of the PDF file is the first parameter of the WriteToFile method
                        pdfDocument.WriteToFile(pdfFileDestination);
                    }
                    File.SetCreationTime(pdfFileDestination, creationTime);
                    File.SetLastWriteTime(pdfFileDestination, lastWriteTime);
                    File.SetLastAccessTime(pdfFileDestination, lastAccessTime);
                }
                catch (Exception ex)
                {
                    bigRetMsg = "Cannot create the PDF document. " + ex.Message;
                    RetObjErr = bigRetMsg;
                    return false;
                }
                finally
                {
                    // Closes whichever document is current; after a same-path save, that is the
                    // one reopened from memory.
                    pdfDocument.Close();
                }
            }
            catch (Exception ex2)
            {
                // Errors from opening or from layout land here, without the prefix used for save
                // errors.
                bigRetMsg = ex2.Message;
                RetObjErr = bigRetMsg;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rotation de la page selectionnee a 0 degree
        /// </summary>
        [ComVisible(true)]
        public bool Rotate0(string pdfFileOrigine, string pdfFileDestination, string pageSelector, ref string bigRetMsg)
        {
            return RotatePdf(pdfFileOrigine, pdfFileDestination, pageSelector, PdfPageRotation.Normal, ref bigRetMsg);
        }

        /// <summary>
        /// Rotation de la page selectionnee a 90 degre
        /// </summary>
        [ComVisible(true)]
        public bool Rotate90(string pdfFileOrigine, string pdfFileDestination, string pageSelector, ref string bigRetMsg)
        {
            return RotatePdf(pdfFileOrigine, pdfFileDestination, pageSelector, PdfPageRotation.Landscape90, ref bigRetMsg);
        }

        /// <summary>
        /// Rotation de la page selectionnee a 180 degre
        /// </summary>
        [ComVisible(true)]
        public bool Rotate180(string pdfFileOrigine, string pdfFileDestination, string pageSelector, ref string bigRetMsg)
        {
            return RotatePdf(pdfFileOrigine, pdfFileDestination, pageSelector, PdfPageRotation.Landscape180, ref bigRetMsg);
        }

        /// <summary>
        /// Rotation de la page selectionnee a 270 degre
        /// </summary>
        [ComVisible(true)]
        public bool Rotate270(string pdfFileOrigine, string pdfFileDestination, string pageSelector, ref string bigRetMsg)
        {
            return RotatePdf(pdfFileOrigine, pdfFileDestination, pageSelector, PdfPageRotation.Landscape270, ref bigRetMsg);
        }

        /// <summary>
        /// Shared by Rotate0 to Rotate270: opens the origin, sets the rotation on the selected
        /// pages and saves, keeping the origin's file times.
        /// </summary>
        private bool RotatePdf(string pdfFileOrigine, string pdfFileDestination, string pageSelector, PdfPageRotation pdfPageRotation, ref string bigRetMsg)
        {
            try
            {
                DateTime creationTime = File.GetCreationTime(pdfFileOrigine);
                DateTime lastWriteTime = File.GetLastWriteTime(pdfFileOrigine);
                DateTime lastAccessTime = File.GetLastAccessTime(pdfFileOrigine);

                // Open existing PDF document ready to be edited
                HiQPdf.PdfDocument pdfDocument = PdfMngrFactory.OpenDocument(pdfFileOrigine);

                // Traitement multi-pages
                List<int> selectedPages = DecomposePageSelector(pageSelector, pdfDocument.Pages.Count);
                // An empty or unreadable selector matches no page, yet the file is still
                // rewritten.
                for (int i = 0; i < pdfDocument.Pages.Count; i++)
                {
                    // Sets the rotation outright rather than adding to it, so Rotate90 on a page
                    // already at 90 leaves it at 90.
                    if (selectedPages.Contains(i))
                        pdfDocument.Pages[i].Rotation = pdfPageRotation;
                }

                // save pdf document
                try
                {
                    if (pdfFileOrigine.Equals(pdfFileDestination, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Si c'est le meme fichier : Extraire dans un stream.
                        // Fermer le document
                        // Charger le stream  dans un nouveau document
                        // Et sauvegarder sur le disque
                        var myStreamTmp = new MemoryStream();
                        pdfDocument.WriteToStream(myStreamTmp);

                        // Fermer le document
                        pdfDocument.Close();

                        // Charger le document
                        pdfDocument = PdfMngrFactory.OpenDocument(myStreamTmp);

                        myStreamTmp.Close();
                        myStreamTmp.Dispose();

                        // The path of the PDF file is the first parameter of the WriteToFile method
                        pdfDocument.WriteToFile(pdfFileDestination);

                    }
                    else
                    {
                        // The path of the PDF file is the first parameter of the WriteToFile method
                        pdfDocument.WriteToFile(pdfFileDestination);
                    }

                    File.SetCreationTime(pdfFileDestination, creationTime);
                    File.SetLastWriteTime(pdfFileDestination, lastWriteTime);
                    File.SetLastAccessTime(pdfFileDestination, lastAccessTime);
                }
                catch (Exception ex)
                {
                    bigRetMsg = "Cannot create the PDF document. " + ex.Message;
                    RetObjErr = bigRetMsg;
                    return false;
                }
                finally
                {
                    pdfDocument.Close();
                }
            }
            catch (Exception ex2)
            {
                bigRetMsg = ex2.Message;
                RetObjErr = bigRetMsg;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Modifier les pages sélectionnées page en format Paysage
        /// </summary>
        [ComVisible(true)]
        public bool SetToLandscape(string pdfFileOrigine, string pdfFileDestination, string pageSelector, ref string bigRetMsg)
        {
            return SetOrientation(pdfFileOrigine, pdfFileDestination, pageSelector, PdfPageOrientation.Landscape, ref bigRetMsg);
        }

        /// <summary>
        /// Modifier les pages sélectionnées page en format Portrait
        /// </summary>
        [ComVisible(true)]
        public bool SetToPortrait(string pdfFileOrigine, string pdfFileDestination, string pageSelector, ref string bigRetMsg)
        {
            return SetOrientation(pdfFileOrigine, pdfFileDestination, pageSelector, PdfPageOrientation.Portrait, ref bigRetMsg);
        }

        private bool SetOrientation(string pdfFileOrigine, string pdfFileDestination, string pageSelector, PdfPageOrientation pdfPageOrientation, ref string bigRetMsg)
        {
            try
            {
                DateTime creationTime = File.GetCreationTime(pdfFileOrigine);
                DateTime lastWriteTime = File.GetLastWriteTime(pdfFileOrigine);
                DateTime lastAccessTime = File.GetLastAccessTime(pdfFileOrigine);

                // Open existing PDF document ready to be edited
                HiQPdf.PdfDocument pdfDocument = PdfMngrFactory.OpenDocument(pdfFileOrigine);

                // Traitement multi-pages
                List<int> selectedPages = DecomposePageSelector(pageSelector, pdfDocument.Pages.Count);
                // An empty or unreadable selector matches no page, yet the file is still
                // rewritten.
                for (int i = 0; i < pdfDocument.Pages.Count; i++)
                {
                    if (selectedPages.Contains(i))
                        pdfDocument.Pages[i].Orientation = pdfPageOrientation;
                }

                // save pdf document
                try
                {
                    if (pdfFileOrigine.Equals(pdfFileDestination, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Si c'est le meme fichier : Extraire dans un stream.
                        // Fermer le document
                        // Charger le stream  dans un nouveau document
                        // Et sauvegarder sur le disque
                        var myStreamTmp = new MemoryStream();
                        pdfDocument.WriteToStream(myStreamTmp);

                        // Fermer le document
                        pdfDocument.Close();

                        // Charger le document
                        pdfDocument = PdfMngrFactory.OpenDocument(myStreamTmp);

                        myStreamTmp.Close();
                        myStreamTmp.Dispose();

                        // The path of the PDF file is the first parameter of the WriteToFile method
                        pdfDocument.WriteToFile(pdfFileDestination);

                    }
                    else
                    {
                        // The path of the PDF file is the first parameter of the WriteToFile method
                        pdfDocument.WriteToFile(pdfFileDestination);
                    }

                    File.SetCreationTime(pdfFileDestination, creationTime);
                    File.SetLastWriteTime(pdfFileDestination, lastWriteTime);
                    File.SetLastAccessTime(pdfFileDestination, lastAccessTime);
                }
                catch (Exception ex)
                {
                    bigRetMsg = "Cannot create the PDF document. " + ex.Message;
                    RetObjErr = bigRetMsg;
                    return false;
                }
                finally
                {
                    pdfDocument.Close();
                }
            }
            catch (Exception ex2)
            {
                bigRetMsg = ex2.Message;
                RetObjErr = bigRetMsg;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts every "#" in AddWaterInc, keeps only the text before the first one, and zero-pads
        /// the number to that many digits. Example: "Ex-###" with 7 gives "Ex-007", and "A#B#" with
        /// 7 gives "A07". With no "#", "Ex-" and 7 give "Ex-7". A number longer than the padding is
        /// not cut, so "##" with 1234 gives "1234".
        /// </summary>
        private String FormatInc(int cpt)
        {
            if (AddWaterInc.Contains("#"))
            {
                int nbi = 1;
                int currI = AddWaterInc.IndexOf("#");
                int firstIndex = currI;
                while (currI >= 0)
                {
                    currI = AddWaterInc.IndexOf("#", currI + 1);
                    if (currI == -1)
                    {
                        break;
                    }
                    nbi++;
                }

                string strF = "{0}{1:";
                for (int i = 0; i < nbi; i++)
                {
                    strF = strF + "0";
                }
                strF = strF + "}";

                return string.Format(strF, AddWaterInc.Substring(0, firstIndex), cpt);
            }
            return string.Format("{0}{1}", AddWaterInc, cpt);
        }

        /// <summary>
        /// Returns 0-based page indexes. With maxPage = 10: "3" gives 2, "*" gives 0 to 9, "*4"
        /// gives 0 to 3, "4*" gives 3 to 9 and "4*6" gives 3 to 5. A number after the star replaces
        /// maxPage and may exceed the real page count, since callers loop only over existing pages.
        /// Any other form, such as "2-5" or "1,3", gives an empty list.
        /// </summary>
        private List<int> DecomposePageSelector(string pageSelector, int maxPage)
        {
            List<int> ret_val = new List<int>();

            if (string.IsNullOrWhiteSpace(pageSelector))
            {
                return ret_val;
            }

            // Traitement si * dans pageSelector
            int p_etoile = pageSelector.IndexOf("*");

            // Si pas d'etoile, une page
            if (p_etoile == -1)
            {
                int p_x;
                bool b = int.TryParse(pageSelector, out p_x);
                if (b)
                {
                    // Selector pages are 1-based, so "1" gives index 0, and "0" gives -1, which
                    // matches no page.
                    ret_val.Add(p_x - 1);
                }
            }

            // Si etoile, 
            if (p_etoile == 0)
            {
                // Recuperation de MaxPage si youphall
                if (pageSelector.Length > 1)
                {
                    int p_maxPage;
                    bool b = int.TryParse(pageSelector.Substring(1), out p_maxPage);
                    if (b)
                    {
                        maxPage = p_maxPage;
                    }
                }

                // remplissage de la liste
                for (int x = 0; x < maxPage; x++)
                {
                    ret_val.Add(x);
                }
            }

            // Si etoile avec un nombre , ex : 4*    => "toutes les pages a partir de 4"
            if (p_etoile > 0)
            {
                // The text before the star must parse as a number; otherwise nothing is selected,
                // e.g. "a*" gives an empty list.
                string str = pageSelector.Substring(0, p_etoile);
                int d;
                bool b = int.TryParse(str, out d);
                if (b)
                {
                    // recuperation du parametre sup
                    var s2 = pageSelector.Substring(p_etoile + 1);
                    int t;
                    bool b2 = int.TryParse(s2, out t);
                    if (b2)
                    {
                        maxPage = t;
                    }

                    // Constition de la liste
                    for (int x = d - 1; x < maxPage; x++)
                    {
                        ret_val.Add(x);
                    }
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Ajout Watermark, image centree, ex : logo non coupe
        /// </summary>
        public bool AddWaterMarkImgToPDF(string pdfFileOrigine, string pdfFileDestination, String imgPath, float x, float y, float imgSize, int opacity, int rotation, string pageSelector,ref string bigRetMsg)
        {
            if (string.IsNullOrWhiteSpace(pageSelector))
            {
                pageSelector = "*";
            }

            // Checked before the PDF is opened, so a missing image leaves both files untouched.
            if (!File.Exists(imgPath))
            {
                bigRetMsg = "Image Path " + imgPath + " not found";
                RetObjErr = bigRetMsg;
                return false;
            }
            try
            {
                DateTime creationTime = File.GetCreationTime(pdfFileOrigine);
                DateTime lastWriteTime = File.GetLastWriteTime(pdfFileOrigine);
                DateTime lastAccessTime = File.GetLastAccessTime(pdfFileOrigine);

                // Open existing PDF document ready to be edited
                HiQPdf.PdfDocument pdfDocument = PdfMngrFactory.OpenDocument(pdfFileOrigine);

                // Build watermarklist
                var myWaterList = DecomposePageSelector(pageSelector, pdfDocument.Pages.Count);

                // add water on defined pages
                for (int i = 0; i < pdfDocument.Pages.Count; i++)
                {
                    if (myWaterList.Contains(i))
                    {
                        // A new image element is created for each selected page.
                        PdfPage pdfPage = pdfDocument.Pages[i];

                        // create a jpg
                        PdfImage jpgImage = new PdfImage(ConvertPoint.CmToPoint(x), ConvertPoint.CmToPoint(y), ConvertPoint.CmToPoint(imgSize), imgPath);

                        // enable alpha blending
                        jpgImage.AlphaBlending = true;
                        jpgImage.Opacity = opacity;

                        // Translate, rotate, translate back turns the image around (x + imgSize/2,
                        // y + imgSize/2), with imgSize used on both axes.
                        jpgImage.SetTranslation(
                            ConvertPoint.CmToPoint(x) + ConvertPoint.CmToPoint(imgSize ) / 2,
                            ConvertPoint.CmToPoint(y) + ConvertPoint.CmToPoint(imgSize ) / 2);

                        // The C# remainder keeps the sign: 450 gives 90, and -90 stays -90.
                        jpgImage.SetRotationAngle(rotation % 360);
                        jpgImage.SetTranslation(
                            -(ConvertPoint.CmToPoint(x) + ConvertPoint.CmToPoint(imgSize ) / 2),
                            -(ConvertPoint.CmToPoint(y) + ConvertPoint.CmToPoint(imgSize ) / 2));

                        // write the image to existing document page
                        pdfPage.Layout(jpgImage);
                    }
                }

                // save pdf document
                try
                {

                    if (pdfFileOrigine.Equals(pdfFileDestination, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Si c'est le meme fichier : Extraire dans un stream.
                        // Fermer le document
                        // Charger le stream  dans un nouveau document
                        // Et sauvegarder sur le disque
                        var myStreamTmp = new MemoryStream();
                        pdfDocument.WriteToStream(myStreamTmp);

                        // Fermer le document
                        pdfDocument.Close();

                        // Charger le document
                        pdfDocument = PdfMngrFactory.OpenDocument(myStreamTmp);

                        myStreamTmp.Close();
                        myStreamTmp.Dispose();

                        // The path of the PDF file is the first parameter of the WriteToFile method
                        pdfDocument.WriteToFile(pdfFileDestination);

                    }
                    else
                    {
                        // The path of the PDF file is the first parameter of the WriteToFile method
                        pdfDocument.WriteToFile(pdfFileDestination);
                    }

                    File.SetCreationTime(pdfFileDestination, creationTime);
                    File.SetLastWriteTime(pdfFileDestination, lastWriteTime);
                    File.SetLastAccessTime(pdfFileDestination, lastAccessTime);
                }
                catch (Exception ex)
                {
                    bigRetMsg = "Cannot Save the PDF document on AddWaterMarkImgToPDF (" + pdfFileDestination + ") : " + ex.Message;
                    RetObjErr = bigRetMsg;
                    return false;
                }
                finally
                {
                    pdfDocument.Close();
                }
            }
            catch (Exception ex2)
            {
                bigRetMsg = "Error on AddWaterMarkImgToPDF : " + ex2.Message;
                RetObjErr = bigRetMsg;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retour du nomnre de pages du document PDF
        /// </summary>
        /// <param name="pdfPath">Chemin du fichier PDF en entrée </param>
        /// <param name="bigRetMsg">Message en retour</param>
        /// <returns> -1 si erreur</returns>
        [ComVisible(true)]
        public int GetPageCount(string pdfPath, ref string bigRetMsg)
        {
            //*** si le chemin du pdf est vide
            if (string.IsNullOrEmpty(pdfPath))
            {
                // Every failure returns -1 and also sets PageCount to -1. bigRetMsg is written
                // only on failure.
                RetObjErr = "Pdf Path File is empty";
                bigRetMsg = RetObjErr;
                _PageCount = -1;
                return -1;
            }

            //*** Si le document est introuvable
            if (!File.Exists(pdfPath))
            {
                RetObjErr = "Pdf File " + pdfPath + " not found.";
                bigRetMsg = RetObjErr;
                _PageCount = -1;
                return -1;
            }

            // Retour par defaut 
            int ret_val = 0;

            // Ouverture et comptage
            HiQPdf.PdfDocument pdfDocument = null;
            try
            {
                // Open existing PDF document ready to be edited
                pdfDocument = PdfMngrFactory.OpenDocument(pdfPath);

                // Get the page count
                ret_val = pdfDocument.Pages.Count;
                _PageCount = ret_val;

            }
            catch (Exception ex)
            {
                RetObjErr = "Error : " + ex.Message;
                bigRetMsg = RetObjErr;
                _PageCount = -1;
                ret_val = -1;
            }
            finally
            {
                // Null when OpenDocument threw.
                pdfDocument?.Close();
            }

            return ret_val;
        }

        /// <summary>
        /// Merge de PDF
        /// </summary>
        /// <param name="sourceIn">Tableau de chemin des PDF à fusionner</param>
        /// <param name="destination">chemin du fichier destination</param>
        /// <param name="bigRetMsg">Message en retour</param>
        [ComVisible(true)]
        public bool Merge(object[] sourceIn, string destination, ref string bigRetMsg)
        {
            // generation d'un nom legal bidon
            string filenameTmp = "_" + Guid.NewGuid().ToString() + ".pdf";

            // recupere le path de destination
            string pathDestination = System.IO.Path.GetDirectoryName(destination);
            // For a bare file name GetDirectoryName returns an empty string, so the temporary file
            // lands in the current directory.
            string filePathTmp = System.IO.Path.Combine(pathDestination, filenameTmp);

            // recupere les fichiers d'entrée
            var documents = new List<HiQPdf.PdfDocument>();
            String[] sources = new String[sourceIn.Length];
            for (int i = 0; i < sourceIn.Length; i++)
            {
                // Entries that are not strings become null and, like missing paths, are skipped
                // silently. Only a list where no file exists is an error.
                sources[i] = sourceIn[i] as String;
                if (File.Exists(sources[i]))
                {
                    documents.Add(PdfMngrFactory.OpenDocument(sources[i]));
                }
            }

            // si liste de document vide : erreur.
            if (documents.Count == 0)
            {
                bigRetMsg = "All files not found";
                RetObjErr = bigRetMsg;
                return false;
            }

            // Create a new document - the merged PDF document
            HiQPdf.PdfDocument pdfMerged = PdfMngrFactory.CreateDocument();

            foreach (var item in documents)
            {
                // A document that cannot be appended is dropped without any message.
                try
                {
                    // append all the other documents
                    pdfMerged.AddDocument(item);
                }
                catch (Exception)
                {
                    // document ignore s'il ne peut pas etre ajoute
                }
            }

            // save the pdf final document to disk
            try
            {
                // the path of the PDF file is the first parameter of the WriteToFile method
                _PageCount = pdfMerged.Pages.Count;
                // Written to "_<guid>.pdf" in the destination folder first. The existing
                // destination is deleted and replaced only after this write succeeds. PageCount is
                // taken before the write, so it holds the merged count even if writing fails.
                pdfMerged.WriteToFile(filePathTmp);
            }
            catch (Exception ex)
            {
                bigRetMsg = ex.Message;
                RetObjErr = ex.Message;
                return false;
            }
            finally
            {
                // close the document & required to free the resources used by the converter
                pdfMerged.Close();
                foreach (var item in documents)
                {
                    item.Close();
                }
            }

            try
            {
                if (File.Exists(filePathTmp))
                {
                    if (File.Exists(destination))
                    {
                        File.Delete(destination);
                    }
                    File.Copy(filePathTmp, destination);
                    File.Delete(filePathTmp);
                }
                return true;
            }
            catch (Exception ex)
            {
                bigRetMsg = ex.Message;
                RetObjErr = bigRetMsg;
                return false;
            }
        }

        /// <summary>
        /// Ajout d'une page Html à la suite du PDf
        /// </summary>
        /// <param name="pdfFileOrigine">Path du PDF Orifgine</param>
        /// <param name="pdfFileDestination">Path du PDF destiantion</param>
        /// <param name="htmlPath">Chemin du fichier html situé sur le disque</param>
        /// <param name="htmlPosX">Marge gauche du fichier HTML sur la page de destination, Convertion du PDF entier qui peut être surchargé dans AddHtmlToPdfPage pour avoir le résultat souhaité</param>
        /// <param name="htmlPosY">Marge haute du fichier HTML sur la page de destination, Convertion du PDF entier qui peut être surchargé dans AddHtmlToPdfPage pour avoir le résultat souhaité</param>
        /// <param name="htmlWidth">Largeur du HTML sur la page de destination</param>
        /// <param name="htmlHeight">hauteur du HTML sur la page de destination</param>
        /// <returns>true/false</returns>
        [ComVisible(true)]
        public bool AddHtmlToPdfPage(string pdfFileOrigine, string pdfFileDestination, string htmlPath, int destinationPage, float htmlPosX, float htmlPosY, float htmlWidth, float htmlHeight)
        {
            // If true at end se le resultat est l'ajout d'une page HTML à la fin du fichier
            //  - si ce dernier est remis à false la page HTML est à la suite de toutes les autres
            bool addOnePage = false;

            // Dossier destination, si existe pas message RetObjErr
            string destinationDir = "";

            // utilisé pour la creatin du fichier temp
            string tmpDest = "";

            //*** si le chemin du pdf d'origine est vide
            if (string.IsNullOrEmpty(pdfFileOrigine))
            {
                // This method reports errors only in RetObjErr.
                RetObjErr = "pdfFileOrigine is empty";
                return false;
            }

            //*** Si le document d'origine est introuvable
            if (!File.Exists(pdfFileOrigine))
            {
                RetObjErr = "pdfFileOrigine " + pdfFileOrigine + " not found.";
                return false;
            }

            //*** Si le dossier de destination est introuvable
            try
            {
                destinationDir = Path.GetDirectoryName(pdfFileDestination);
                if (string.IsNullOrEmpty(destinationDir))
                {
                    RetObjErr = "Destination directory is empty : " + pdfFileDestination + ".";
                    return false;
                }
                if (!Directory.Exists(destinationDir))
                {
                    RetObjErr = "Destination directory not found : " + pdfFileDestination + ".";
                    return false;
                }
            }
            catch (Exception ex)
            {
                RetObjErr = "Error : " + ex.Message;
                return false;
            }

            // Charge le document PDF d'origine
            HiQPdf.PdfDocument document = PdfMngrFactory.OpenDocument(pdfFileOrigine);

            try
            {
                // create a HTML element to add to existing document
                PdfHtml htmlElementAdded = null; 

                // si adresse http://, charger l'URL via PdfHtml sans passer par un fichier
                if (htmlPath.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) || htmlPath.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
                {
                    // URLs are loaded directly, and BaseUrl applies only to HTML read from a file.
                    htmlElementAdded = new PdfHtml(htmlPath);
                }
                else
                {
                    if (File.Exists(htmlPath))
                    {
                        //HTML from File
                        var htmlEncoding = Encoding.GetEncoding(_HtmlFileEncoding);
                        String htmlContent = File.ReadAllText(htmlPath, htmlEncoding);
                        htmlElementAdded = new PdfHtml(htmlContent, BaseUrl);
                    }
                    else
                    {
                        RetObjErr = "Html path not found";
                        return false;
                    }

                }

                htmlElementAdded.DestX = ConvertPoint.CmToPoint(htmlPosX);
                htmlElementAdded.DestY = ConvertPoint.CmToPoint(htmlPosY);

                //  HiQPdf 13.12.8 WPDN-464 : fix rendering for images with a transparent area
                htmlElementAdded.RenderImagesWithTransparency = true;

                // set HTML has a fixed width and height
                // size will be automatically calculated if only DestWidth or DestHeight are set
                if (htmlWidth > 0)
                {
                    // A width of 0 or less leaves DestWidth unset, and the same holds for the
                    // height below.
                    htmlElementAdded.DestWidth = ConvertPoint.CmToPoint(htmlWidth);
                }
                if (htmlHeight > 0)
                {
                    htmlElementAdded.DestHeight = ConvertPoint.CmToPoint(htmlHeight);
                }

                // prise en charge du TriggerMode
                htmlElementAdded.TriggerMode = _TriggerMode;
                htmlElementAdded.WaitBeforeConvert = WaitBeforeConvert;
                // Fixed at 15 here, and no property feeds it.
                htmlElementAdded.HtmlLoadedTimeout = 15; // valeur par default

                // layout the new HTML on existing document
                if (destinationPage <= 0)
                {
                    // Mode a la suite du document
                    for (int i = 0; i < document.Pages.Count; i++)
                    {
                        // With destinationPage 0 or less, the same element is laid out on every
                        // existing page in turn.
                        document.Pages[i].Layout(htmlElementAdded);
                    }
                }
                else
                {
                    // Page specifiee
                    destinationPage--;
                    // destinationPage is 1-based, so 1 targets the first page. A value past the
                    // last page closes the document and fails with "Page not match".
                    if (destinationPage < document.Pages.Count)
                    {
                        document.Pages[destinationPage].Layout(htmlElementAdded);
                    }
                    else
                    {
                        document.Close();
                        RetObjErr = "Page not match";
                        return false;
                    }

                }

                addOnePage = true;

                // save pdf document to temp file
                string tmpPath = Guid.NewGuid().ToString() + ".pdf";
                tmpDest = Path.Combine(destinationDir, tmpPath);
                // Written to a GUID-named file in the destination folder first, so a failure up to
                // this point leaves an existing destination as it was.
                document.WriteToFile(tmpDest);
            }
            catch (Exception ex)
            {
                RetObjErr = "Error " + ex.Message;
                return false;
            }

            // fermer les fichiers
            try
            {
                // Closed before the copy so that, when the destination is the origin file, it is
                // no longer held open. File.Copy with overwrite then replaces it.
                document.Close();

                if (addOnePage)
                {
                    File.Copy(tmpDest, pdfFileDestination, true);
                    File.Delete(tmpDest);
                }
            }
            catch (Exception ex2)
            {
                RetObjErr = "Error : " + ex2.Message;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Selects which side UpdateMarginDetail changes.
        /// </summary>
        private enum MarginType
        {
            Left = 0,
            Right = 1,
            Bottom = 2,
            Top = 3,
        }
    }


}
