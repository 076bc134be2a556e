/*
 * Each test sets ConnectorSettings on its own AfcExport, builds an invoice document, exports it
 * with the callback's output captured, and checks the job's fields, names, content or log lines.
 * Map turns "capture>DMS" strings into field pairs, Values reads one job field as a typed array,
 * and Lines reads back what the callback wrote. The static constructor fixes the local time zone
 * before any test runs, because date values depend on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ABBYY.FlexiCapture;
using Abbyy.Connectors.Dms.ComFacade;
using Abbyy.Connectors.Dms.Models;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;
using static ABBYY.FlexiCapture.TExportFieldType;

namespace Tests
{
    /// <summary>
    /// Runs stand-in documents through AfcExport as a host's export script does.
    /// </summary>
    public class AfcExportTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts from default settings
        /// and an empty log.
        /// </summary>
        private readonly AfcExport export = new AfcExport();
        private readonly StringWriter log = new StringWriter();

        /// <summary>
        /// Runs once, before the first test of the class.
        /// </summary>
        static AfcExportTests()
        {
            // Dates are normalized in the local zone; one with daylight saving makes January and
            // July differ.
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            // TimeZoneInfo caches the local zone, so clearing the cache makes TimeZoneInfo.Local
            // be read again after TZ is set.
            TimeZoneInfo.ClearCachedData();
        }

        private ConnectorSettings Settings => export.ConnectorSettings;

        /// <summary>
        /// Puts all given fields in one section named "Invoice", so their full names start with
        /// "Invoice\".
        /// </summary>
        private static Document Invoice(params Field[] fields)
        {
            return new Document("Invoice", Field.Group("Invoice", fields));
        }

        private DocumentCreationJob Export(IDocument document, IExportImageSavingOptions options = null)
        {
            // The callback writes each message as a "Message: ", "Warning: " or "Error: " line
            // into the log.
            return export.ToDocumentCreationJob(document, options, new ProcessingCallback(log));
        }

        /// <summary>
        /// Adds a field pair for each "capture field>DMS field".
        /// </summary>
        private void Map(params string[] pairs)
        {
            // Each string must contain '>'. One without it leaves a single name, and names[1]
            // throws.
            foreach (var names in pairs.Select(pair => pair.Split('>')))
            {
                Settings.MappedFields.FieldPairs.Add(new FieldPair { AfcField = names[0], DmsField = names[1] });
            }
        }

        private string[] Lines()
        {
            // The last WriteLine ends with a newline, so the final element is an empty string.
            return log.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        /// <summary>
        /// A real one-page PDF, needed where exported bytes are opened again with PdfReader.
        /// </summary>
        private static byte[] OnePagePdf()
        {
            using (var pdf = new PdfDocument())
            {
                pdf.AddPage();
                var stream = new MemoryStream();
                pdf.Save(stream);
                return stream.ToArray();
            }
        }

        private static T[] Values<T>(DocumentCreationJob job, string dmsField)
        {
            // Single fails when no job field, or more than one, has that DMS name. The cast fails
            // when the value is not a FieldValue of T, so every assertion also checks the value's
            // type.
            return ((FieldValue<T>)job.Fields.Single(field => field.Name == dmsField)).Values.ToArray();
        }

        [Fact]
        public void MapsFieldValuesToDmsMetadata()
        {
            var date = new DateTime(2026, 1, 15, 12, 0, 0);
            // Besides plain fields, one pair names a table column without row indexes and one a
            // field inside a nested group.
            Map(@"Invoice\Number>Title", @"Invoice\Total>Total", @"Invoice\Tax>Tax", @"Invoice\Date>Date",
                @"Invoice\Paid>Paid", @"Invoice\Phone>Phone", @"Invoice\Tags>Tags", @"Invoice\Items\Amount>Lines",
                @"Invoice\Vendor\Name>Vendor");

            var job = Export(Invoice(
                new Field("Number", EFT_StringField, "INV-1"),
                new Field("Total", EFT_NumericField, 12.5m),
                new Field("Tax", EFT_CurrencyField, 2.5m),
                new Field("Date", EFT_DateTimeField, date),
                new Field("Paid", EFT_CheckBoxField, true),
                new Field("Phone", EFT_PhoneField, 4930123L) { Text = "+49 30 123" },
                new Field("Tags", EFT_MultiSelectionField, "urgent;export"),
                Field.Table("Items",
                    new[] { new Field("Amount", EFT_NumericField, 1m) },
                    new[] { new Field("Amount", EFT_NumericField, 2m) }),
                Field.Group("Vendor", new Field("Name", EFT_StringField, "ACME"))));

            Assert.Equal(new[] { "INV-1" }, Values<string>(job, "Title"));
            Assert.Equal(new[] { 12.5m }, Values<decimal>(job, "Total"));
            // A currency field is expected as a decimal, like a numeric one.
            Assert.Equal(new[] { 2.5m }, Values<decimal>(job, "Tax"));
            // Dates come back less the UTC offset of the current moment, as the last test shows.
            Assert.Equal(new DateTime?[] { date - TimeZoneInfo.Local.GetUtcOffset(DateTime.Now) },
                Values<DateTime?>(job, "Date"));
            Assert.Equal(new[] { true }, Values<bool>(job, "Paid"));
            // The phone's Text is set apart from its long Value, and the expected value is the
            // Text.
            Assert.Equal(new[] { "+49 30 123" }, Values<string>(job, "Phone"));
            // The multi-selection text is expected as two values, split at the semicolon.
            Assert.Equal(new[] { "urgent", "export" }, Values<string>(job, "Tags"));
            // The column pair gathers the cell of each row, in row order.
            Assert.Equal(new[] { 1m, 2m }, Values<decimal>(job, "Lines"));
            Assert.Equal(new[] { "ACME" }, Values<string>(job, "Vendor"));
        }

        [Fact]
        public void OneSourceFieldFeedsSeveralDmsFieldsAndAMissingOneWarns()
        {
            Map(@"Invoice\Number>Title", @"Invoice\Number>InvoiceNo", @"Invoice\Missing>Other");

            var job = Export(Invoice(new Field("Number", EFT_StringField, "INV-1")));

            Assert.Equal(new[] { "INV-1" }, Values<string>(job, "Title"));
            Assert.Equal(new[] { "INV-1" }, Values<string>(job, "InvoiceNo"));
            // Exactly one warning line is expected, for the missing field. Using the same source
            // field twice warns nothing.
            Assert.Equal(new[] { @"Warning: The document does not contain the mapped field: Invoice\Missing." },
                Lines().Where(line => line.StartsWith("Warning")));
        }

        [Fact]
        public void PairsWithABlankNameAreSkipped()
        {
            // Names made only of spaces count as blank, on either side of the pair.
            Map(@"Invoice\Number> ", @" >Title");

            // Fields is expected to be empty, not null.
            Assert.Empty(Export(Invoice(new Field("Number", EFT_StringField, "INV-1"))).Fields);
        }

        /// <summary>
        /// Case is ignored ("PDF"). An unknown format gets a generic MIME type and no extension.
        /// </summary>
        [Theory]
        [InlineData("PDF", "application/pdf", ".pdf")]
        [InlineData("jpg2000", "image/jp2", ".jp2")]
        [InlineData("xyz", "application/octet-stream", "")]
        public void FormatGivesMimeTypeAndExtension(string format, string mimeType, string extension)
        {
            Settings.DmsDocumentDestination.FileName = "A";
            Settings.SaveDocumentImages = true;
            Settings.ExportImageSavingOptions.Format = format;
            Settings.ExportImageSavingOptions.AddProperFileExt = true;

            var job = Export(Invoice().WithPage(new byte[] { 1 }));

            // With AddProperFileExt on, the format's extension is appended to the file name.
            Assert.Equal("A" + extension, job.Name);
            Assert.Equal(mimeType, job.Content.Single().MimeType);
        }

        [Fact]
        public void SavingPagesLeavesTheCallersOptionsAsTheyWere()
        {
            Settings.DmsDocumentDestination.FileName = @"{Invoice\Number}";
            Settings.SaveDocumentImages = true;
            var options = FCTools.NewImageSavingOptions();
            options.Format = "png";
            options.AddProperFileExt = true;

            // Both exports share one options object, so a change the first export made to it would
            // show in the second name.
            var first = Export(Invoice(new Field("Number", EFT_StringField, "A-1")).WithPage(new byte[] { 1 }), options);
            var second = Export(Invoice(new Field("Number", EFT_StringField, "B-2")).WithPage(new byte[] { 2 }), options);

            Assert.Equal(new[] { "A-1.png", "B-2.png" }, new[] { first.Name, second.Name });
        }

        [Theory]
        [InlineData(false, "png", "image/png", "")]
        [InlineData(true, "png", "image/png", "07|08-09")]
        [InlineData(true, "tif", "image/tiff", "07-08-09")]
        public void DocumentImagesBecomeContent(bool saveImages, string format, string mimeType, string parts)
        {
            // With false, Content is expected to be empty.
            Settings.SaveDocumentImages = saveImages;
            Settings.ExportImageSavingOptions.Format = format;

            var content = Export(Invoice().WithPage(new byte[] { 7 }).WithPage(new byte[] { 8, 9 })).Content;

            // BitConverter.ToString writes bytes as hex joined by dashes. So "07|08-09" means one
            // part per page, and "07-08-09" means one part holding both pages' bytes.
            Assert.Equal(parts, string.Join("|", content.Select(part => BitConverter.ToString(part.Data))));
            Assert.All(content, part => Assert.Equal(mimeType, part.MimeType));
        }

        [Theory]
        [InlineData("pdf", new[] { 2 })]
        [InlineData("png", new[] { 1, 1 })]
        public void DocumentSetOfPdfsBecomesOnePdfAndOtherPartsStayApart(string format, int[] pagesPerPart)
        {
            Settings.SaveDocumentImages = true;
            Settings.ExportImageSavingOptions.Format = format;
            // The set's own document has no pages; each child holds one PDF page.
            var documentSet = Invoice();
            documentSet.ChildDocuments.Add(Invoice().WithPage(OnePagePdf()));
            documentSet.ChildDocuments.Add(Invoice().WithPage(OnePagePdf()));

            // Saving returns the pages' bytes unchanged, so each part opens as a PDF even when the
            // format is png.
            var content = Export(documentSet).Content;

            // pdf is expected to give one part with both pages; png gives one part per child, one
            // page each.
            Assert.Equal(pagesPerPart, content.Select(part =>
                PdfReader.Open(new MemoryStream(part.Data), PdfDocumentOpenMode.Import).PageCount));
        }

        [Fact]
        public void FileAndTemplateNamesAreFilledFromTheDocument()
        {
            Settings.DmsDocumentDestination.FileName = @"{Invoice\Letter}-{Invoice\Number}";
            Settings.MappedFields.DmsMetadataTemplate.Name = @"Invoices {Invoice\Letter}";
            Settings.ExportImageSavingOptions.Format = "tif";
            Settings.ExportImageSavingOptions.AddProperFileExt = true;

            var job = Export(Invoice(new Field("Letter", EFT_StringField, "A"), new Field("Number", EFT_StringField, "1")));

            // The extension goes to the file name only; the template name keeps its text.
            Assert.Equal("A-1.tif", job.Name);
            Assert.Equal("Invoices A", job.Template.Name);
        }

        [Fact]
        public void FolderComesFromFolderPath()
        {
            Settings.DmsDocumentDestination.FolderPath = @"/Finance/{Invoice\Number}";

            Assert.Equal("/Finance/INV-1", export.ToFolder(Invoice(new Field("Number", EFT_StringField, "INV-1"))).Path);
        }

        [Fact]
        public void JobCarriesDefinitionBatchPropertiesDmsOptionsAndPolicy()
        {
            var document = Invoice();
            document.Batch.RegistrationProperties.Add("Operator", "ann");
            Settings.DmsSpecificOptions.Add(new DmsSpecificOption { Name = "Library", Value = "Finance" });
            Settings.DmsDocumentDestination.CreationPolicy.NameConflictResolution = NameConflictResolution.Rename;

            var job = Export(document);

            Assert.Equal("Invoice", job.DocumentDefinition);
            // xUnit compares dictionaries by their keys and values.
            Assert.Equal(new Dictionary<string, string> { ["Operator"] = "ann" }, job.BatchProperties);
            Assert.Equal(new Dictionary<string, string> { ["Library"] = "Finance" }, job.CustomDmsSettings);
            Assert.Equal(NameConflictResolution.Rename, job.CreationPolicy.NameConflictResolution);
        }

        [Fact]
        public void FieldsToRedactReachTheHostAsTheDocumentsFields()
        {
            var options = new ExportImageSavingOptions { Format = "pdf" };
            // The empty entry between the two semicolons is expected to be skipped.
            options.FieldsToRedact.PlainList = @"Invoice\Number;;Invoice\Iban";
            Settings.ExportImageSavingOptions = options;
            Settings.SaveDocumentImages = true;
            var document = Invoice(new Field("Number", EFT_StringField, "INV-1"), new Field("Iban", EFT_StringField, "DE00"))
                .WithPage(new byte[] { 1 });

            Export(document);

            // Field does not override Equals, so this checks that the host's list holds the
            // document's own field objects, in order. The cast shows the saved options are the
            // host's type, not the connector's.
            Assert.Equal(new[] { document.Field(@"Invoice\Number"), document.Field(@"Invoice\Iban") },
                ((ImageSavingOptions)document.SavedWith).FieldsToRedact);
        }

        [Fact]
        public void MessagesAndWarningsReachTheHostsCallback()
        {
            // Setting ShouldOverwrite is expected to bring the warning that points to
            // NameConflictResolution.
            Settings.ExportImageSavingOptions.ShouldOverwrite = true;

            Export(Invoice());

            // Whole lines are matched, including the callback's prefix.
            Assert.Contains("Message: Extracting the data...", Lines());
            Assert.Contains(
                "Warning: The 'ShouldOverwrite' property will be ignored. Please use the 'NameConflictResolution' property",
                Lines());
        }

        [Fact]
        public void ExplicitHostOptionsWinAndPassThroughUnchanged()
        {
            Settings.SaveDocumentImages = true;
            Settings.ExportImageSavingOptions.Format = "png";
            var options = FCTools.NewImageSavingOptions();
            options.Format = "pdf";
            var document = Invoice().WithPage(new byte[] { 1 });

            var job = Export(document, options);

            // The explicit pdf beats the png in the settings.
            Assert.Equal("application/pdf", job.Content.Single().MimeType);
            // Checks for the very same object, not an equal copy.
            Assert.Same(options, document.SavedWith);
        }

        [Fact]
        public void NonExportablePictureAndUnsupportedFieldsAddNothing()
        {
            // All three fields exist in the document, yet none of them is expected to add a job
            // field.
            Map(@"Invoice\Hidden>A", @"Invoice\Logo>B", @"Invoice\Odd>C");

            var job = Export(Invoice(
                new Field("Hidden", EFT_StringField, "x") { IsExportable = false },
                new Field("Logo", EFT_PictureField, "x"),
                new Field("Odd", (TExportFieldType)99, "x")));

            Assert.Empty(job.Fields);
            // 99 is no named member of the enum, so it prints as its number.
            Assert.Contains("Warning: Field type '99' is not supported.", Lines());
        }

        [Fact]
        public void EmptyValuesGiveZeroFalseEmptyAndNoDate()
        {
            Map(@"Invoice\Total>Total", @"Invoice\Paid>Paid", @"Invoice\Number>Number", @"Invoice\Date>Date");

            // Fields built without a value hold DBNull.Value, and their Text is "" because
            // Convert.ToString(null) returns an empty string.
            var job = Export(Invoice(new Field("Total", EFT_NumericField), new Field("Paid", EFT_CheckBoxField),
                new Field("Number", EFT_StringField), new Field("Date", EFT_DateTimeField)));

            Assert.Equal(new[] { 0m }, Values<decimal>(job, "Total"));
            Assert.Equal(new[] { false }, Values<bool>(job, "Paid"));
            Assert.Equal(new[] { "" }, Values<string>(job, "Number"));
            Assert.Equal(new DateTime?[] { null }, Values<DateTime?>(job, "Date"));
        }

        [Fact]
        public void ValuesThatDoNotFitTheirTypeThrow()
        {
            // No pairs are mapped, yet the export is still expected to throw. Here the column
            // holds a decimal cell and a string cell.
            Assert.Throws<InvalidCastException>(() => Export(Invoice(Field.Table("Items",
                new[] { new Field("Amount", EFT_NumericField, 1m) },
                new[] { new Field("Amount", EFT_StringField, "one") }))));
            // A date field whose value is a string is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() =>
                Export(Invoice(new Field("Date", EFT_DateTimeField, "2026-01-15"))));
        }

        [Fact]
        public void DatesComeBackLessTheUtcOffsetOfNow()
        {
            var january = new DateTime(2026, 1, 15, 12, 0, 0);
            var july = new DateTime(2026, 7, 15, 12, 0, 0);
            Map(@"Invoice\January>January", @"Invoice\July>July");

            var job = Export(Invoice(new Field("January", EFT_DateTimeField, january),
                new Field("July", EFT_DateTimeField, july)));

            // This is the offset of the current moment, not of each date. If it is one hour, 12:00
            // comes back as 11:00 in both months, even though the zone's own offsets for January
            // and July differ.
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            Assert.Equal(new DateTime?[] { january - offset }, Values<DateTime?>(job, "January"));
            Assert.Equal(new DateTime?[] { july - offset }, Values<DateTime?>(job, "July"));
        }
    }
}
