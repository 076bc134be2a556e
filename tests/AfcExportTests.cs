using System;
using System.IO;
using System.Linq;
using ABBYY.FlexiCapture;
using Abbyy.Connectors.Dms.ComFacade;
using Abbyy.Connectors.Dms.Models;
using Xunit;
using static ABBYY.FlexiCapture.TExportFieldType;

namespace Tests
{
    /// <summary>
    /// Runs stand-in documents through AfcExport as a host's export script does.
    /// </summary>
    public class AfcExportTests
    {
        private readonly AfcExport export = new AfcExport();
        private readonly StringWriter log = new StringWriter();

        static AfcExportTests()
        {
            // Dates are normalized in the local zone; one with daylight saving makes January and
            // July differ.
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            TimeZoneInfo.ClearCachedData();
        }

        private ConnectorSettings Settings => export.ConnectorSettings;

        private static Document Invoice(params Field[] fields)
        {
            return new Document("Invoice", Field.Group("Invoice", fields));
        }

        private DocumentCreationJob Export(IDocument document, IExportImageSavingOptions options = null)
        {
            return export.ToDocumentCreationJob(document, options, new ProcessingCallback(log));
        }

        /// <summary>
        /// Adds a field pair for each "capture field>DMS field".
        /// </summary>
        private void Map(params string[] pairs)
        {
            foreach (var names in pairs.Select(pair => pair.Split('>')))
            {
                Settings.MappedFields.FieldPairs.Add(new FieldPair { AfcField = names[0], DmsField = names[1] });
            }
        }

        private string[] Lines()
        {
            return log.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        private static T[] Values<T>(DocumentCreationJob job, string dmsField)
        {
            return ((FieldValue<T>)job.Fields.Single(field => field.Name == dmsField)).Values.ToArray();
        }

        [Fact]
        public void MapsFieldValuesToDmsMetadata()
        {
            var date = new DateTime(2026, 1, 15, 12, 0, 0);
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
            Assert.Equal(new[] { 2.5m }, Values<decimal>(job, "Tax"));
            Assert.Equal(new DateTime?[] { date - TimeZoneInfo.Local.GetUtcOffset(DateTime.Now) },
                Values<DateTime?>(job, "Date"));
            Assert.Equal(new[] { true }, Values<bool>(job, "Paid"));
            Assert.Equal(new[] { "+49 30 123" }, Values<string>(job, "Phone"));
            Assert.Equal(new[] { "urgent", "export" }, Values<string>(job, "Tags"));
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
            Assert.Equal(new[] { @"Warning: The document does not contain the mapped field: Invoice\Missing." },
                Lines().Where(line => line.StartsWith("Warning")));
        }

        [Fact]
        public void PairsWithABlankNameAreSkipped()
        {
            Map(@"Invoice\Number> ", @" >Title");

            Assert.Empty(Export(Invoice(new Field("Number", EFT_StringField, "INV-1"))).Fields);
        }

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

            var first = Export(Invoice(new Field("Number", EFT_StringField, "A-1")).WithPage(new byte[] { 1 }), options);
            var second = Export(Invoice(new Field("Number", EFT_StringField, "B-2")).WithPage(new byte[] { 2 }), options);

            Assert.Equal(new[] { "A-1.png", "B-2.png" }, new[] { first.Name, second.Name });
        }
    }
}
