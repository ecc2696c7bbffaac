using System;
using BraleFen;
using NorlaRex.Utilities.Database;

namespace Example
{
    /// <summary>
    /// Example.exe sql "&lt;connection string&gt;" "&lt;select&gt;" : prints each record read with CommonRecords
    /// Example.exe pdf &lt;page.html&gt; &lt;out.pdf&gt; : converts the page with a footer, and prints its page count
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                if (args.Length == 3 && args[0] == "sql")
                {
                    foreach (CommonRecord record in new CommonRecords(args[2], args[1]))
                        Console.WriteLine(record.ToString());
                    return 0;
                }
                if (args.Length == 3 && args[0] == "pdf")
                {
                    var pdf = new PdfMngr { WithFooter = true };
                    string msg = "";
                    if (!pdf.ConvertHtmlFileToPdf(args[1], args[2]))
                        throw new Exception(pdf.MsgErr);
                    Console.WriteLine("Pages: " + pdf.GetPageCount(args[2], ref msg));
                    return 0;
                }
                Console.Error.WriteLine("Example.exe sql \"<connection string>\" \"<select>\"\nExample.exe pdf <page.html> <out.pdf>");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return 1;
        }
    }
}
