/*
 * Builds one invoice document with a group of fields and a two-row table, adds one page for each
 * file named on the command line, and sets mapping pairs, name templates and png image options on
 * an AfcExport. It then converts the document and prints the job's name, folder, template, fields
 * and content parts to the console.
 */
using System;
using System.IO;
using ABBYY.FlexiCapture;
using Abbyy.Connectors.Dms.ComFacade;

namespace Example
{
    /// <summary>
    /// Plays the host's part: builds one captured document whose pages are the image files named
    /// on the command line, fills the settings as an export script does and prints the job.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Full names come from the section: "Invoice\Number", and each table cell becomes
            // "Invoice\Items[0]\Amount" or "Invoice\Items[1]\Amount".
            var document = new Document("Invoice",
                Field.Group("Invoice",
                    new Field("Number", TExportFieldType.EFT_StringField, "INV-1024"),
                    new Field("Total", TExportFieldType.EFT_NumericField, 1250.40m),
                    new Field("Date", TExportFieldType.EFT_DateTimeField, new DateTime(2026, 11, 30)),
                    new Field("Paid", TExportFieldType.EFT_CheckBoxField, true),
                    new Field("Tags", TExportFieldType.EFT_MultiSelectionField, "urgent;export"),
                    Field.Table("Items",
                        new[] { new Field("Amount", TExportFieldType.EFT_NumericField, 1000m) },
                        new[] { new Field("Amount", TExportFieldType.EFT_NumericField, 250.40m) })));
            // With no arguments the document has no pages. A missing file makes ReadAllBytes throw
            // before any export.
            foreach (var file in args)
            {
                // Each page belongs to the first section, "Invoice".
                document.WithPage(File.ReadAllBytes(file));
            }

            var export = new AfcExport();
            var settings = export.ConnectorSettings;
            foreach (var pair in new[]
            {
                "Number:Title", "Total:Amount", "Date:InvoiceDate", "Paid:Paid", "Tags:Keywords", "Items\\Amount:Lines"
            })
            {
                // Each entry is "capture name:DMS name". The capture side gets the "Invoice\"
                // prefix, so "Items\Amount" maps the whole column without row indexes.
                var names = pair.Split(':');
                settings.MappedFields.FieldPairs.Add(new FieldPair { AfcField = "Invoice\\" + names[0], DmsField = names[1] });
            }
            // Placeholders are full field names. With Number "INV-1024" the folder becomes
            // "/Finance/INV-1024".
            settings.MappedFields.DmsMetadataTemplate.Name = "Invoices {Invoice\\Number}";
            settings.DmsDocumentDestination.FileName = "Invoice {Invoice\\Number}";
            settings.DmsDocumentDestination.FolderPath = "/Finance/{Invoice\\Number}";
            settings.ExportImageSavingOptions.Format = "png";
            // Appends the png extension to the job name.
            settings.ExportImageSavingOptions.AddProperFileExt = true;
            settings.SaveDocumentImages = true;

            // Null options let the settings' image options apply. Messages go to the console
            // callback.
            var job = export.ToDocumentCreationJob(document, null, new ProcessingCallback());

            Console.WriteLine();
            Console.WriteLine($"Job: {job.Name}");
            // ToFolder builds its own converter, so no messages are reported for the folder.
            Console.WriteLine($"Folder: {export.ToFolder(document).Path}");
            Console.WriteLine($"Template: {job.Template.Name}");
            foreach (var field in job.Fields)
            {
                // FieldValue prints "Name = [v1, v2]", e.g. Lines with both table amounts.
                Console.WriteLine($"Field: {field}");
            }
            foreach (var content in job.Content)
            {
                Console.WriteLine($"Content: {content.MimeType}, {content.Data.Length} bytes");
            }
        }
    }
}
