/*
 * Merges several PDFs, given as bytes, into one PDF in memory with PdfSharp.
 */
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Abbyy.Connectors.Dms.Infrastructure
{
    internal static class PdfHelper
    {
        /// <summary>
        /// Builds one PDF holding every page of the given PDFs, in order.
        /// </summary>
        public static byte[] BuildPdfs(IEnumerable<byte[]> pdfs)
        {
            using (var result = new PdfDocument())
            {
                foreach (var pdf in pdfs)
                {
                    // Import mode is what lets pages be copied into another document. Bytes that
                    // are not a valid PDF make Open throw.
                    using (var input = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
                    {
                        foreach (var page in input.Pages)
                        {
                            // Pages keep input order, then page order within each input.
                            result.AddPage(page);
                        }
                    }
                }

                using (var output = new MemoryStream())
                {
                    // Saves to memory so the merged PDF is returned as bytes.
                    result.Save(output);
                    return output.ToArray();
                }
            }
        }
    }
}
