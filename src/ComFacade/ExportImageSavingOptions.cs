using ABBYY.FlexiCapture;

namespace Abbyy.Connectors.Dms.ComFacade
{
    /// <summary>
    /// Image saving options that a script sets on the connector; they are copied into the host's
    /// own options object before the images are saved.
    /// </summary>
    public class ExportImageSavingOptions : IExportImageSavingOptions
    {
        public bool AddProperFileExt { get; set; }

        public string ColorType { get; set; }

        public string Format { get; set; }

        public string ImageCompressionType { get; set; }

        public string PdfAVersion { get; set; }

        public int Quality { get; set; }

        public string RecognitionLanguages { get; set; }

        public int Resolution { get; set; }

        public bool SaveAttachmentsToPdf { get; set; }

        public bool ShouldOverwrite { get; set; }

        public bool UseMRC { get; set; }

        public bool ShouldUseOriginalPdf { get; set; }

        public ExportFieldsToRedact FieldsToRedact { get; } = new ExportFieldsToRedact();

        IExportFieldsToRedact IExportImageSavingOptions.FieldsToRedact => FieldsToRedact;
    }

    /// <summary>
    /// The full names of the fields to redact, as one list.
    /// </summary>
    public class ExportFieldsToRedact : IExportFieldsToRedact
    {
        public const string Separator = ";";

        public string PlainList { get; set; }

        public void Add(IField field)
        {
            PlainList = string.IsNullOrEmpty(PlainList) ? field.FullName : PlainList + Separator + field.FullName;
        }
    }
}
