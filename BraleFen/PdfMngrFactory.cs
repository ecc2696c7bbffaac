/*
 * Hands out HiQPdf converter and document objects with a serial number already assigned. The
 * serial comes from a static field that is filled lazily from a value named HIQ under a
 * LocalMachine registry key. WriteHIQK stores a new key in that registry value, and both it and
 * the property setter run the same length check first.
 */
using System;

namespace BraleFen
{
    public static class PdfMngrFactory
    {
        public static string SerialNumber
        {
            // Only this class can read the value. If the registry key or value is missing, the
            // exception is caught and a placeholder string is returned.
            private get
            {
                string result;
                try
                {
                    if (string.IsNullOrWhiteSpace(_SerialNumber))
                    {
                        Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\norlarex\\");
                        _SerialNumber = ((string)registryKey.GetValue("HIQ"));
                    }
                    result = _SerialNumber;
                }
                catch (Exception)
                {
                    // The placeholder is not stored in the field, so the next read tries the
                    // registry again.
                    result = "YOUR-HIQPDF-SERIAL-NUMBER";
                }
                return result;
            }
            set
            {
                try
                {
                    ValidKey(value);
                    // Only the in-memory field changes here; the registry is left untouched.
                    _SerialNumber = value;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public static void WriteHIQK(string hiqk)
        {
            try
            {
                try
                {
                    ValidKey(hiqk);
                }
                catch (Exception)
                {
                    throw;
                }
                 // CreateSubKey creates the key if it is absent. Writing under LocalMachine
                 // normally needs administrator rights.
                 var registryKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\norlarex\\", true);
                 registryKey.SetValue("HIQ", hiqk);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Accepts only non-blank strings of exactly 58 characters. A 57-character key fails the
        /// second check and throws a plain Exception.
        /// </summary>
        private static void ValidKey(string hiqk)
        {
            if (string.IsNullOrWhiteSpace(hiqk))
            {
                throw new Exception("Invalid Key");
            }
            if (hiqk.Length != 58)
            {
                throw new Exception("Invalid Key");
            }
        }

        public static HiQPdf.HtmlToPdf Create()
        {
            HiQPdf.HtmlToPdf htmlToPdf = new HiQPdf.HtmlToPdf();
            htmlToPdf.SerialNumber = SerialNumber;
            return htmlToPdf;
        }

        public static HiQPdf.PdfDocument CreateDocument()
        {
            HiQPdf.PdfDocument pdfDocument = new HiQPdf.PdfDocument();
            pdfDocument.SerialNumber = SerialNumber;
            return pdfDocument;
        }

        public static HiQPdf.PdfDocument OpenDocument(string pdfPath)
        {
            if (!System.IO.File.Exists(pdfPath))
            {
                throw new System.IO.FileNotFoundException(pdfPath + " not found.");
            }
            // The file is opened read-only with shared read access, so other readers can still
            // open it.
            System.IO.FileStream stream = new System.IO.FileStream(pdfPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            HiQPdf.PdfDocument pdfDocument = HiQPdf.PdfDocument.FromStream(stream);
            pdfDocument.SerialNumber = SerialNumber;
            return pdfDocument;
        }

        public static HiQPdf.PdfDocument OpenDocument(System.IO.Stream stream)
        {
            HiQPdf.PdfDocument pdfDocument = HiQPdf.PdfDocument.FromStream(stream);
            pdfDocument.SerialNumber = SerialNumber;
            return pdfDocument;
        }

        /// <summary>
        /// Shared by every caller in the process once it is set or loaded.
        /// </summary>
        private static string _SerialNumber;
    }
}
