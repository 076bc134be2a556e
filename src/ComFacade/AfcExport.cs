using ABBYY.FlexiCapture;
using Abbyy.Connectors.Dms.Models;
using Abbyy.Infrastructure.Converter;
using Abbyy.Infrastructure.Logging;

namespace Abbyy.Connectors.Dms.ComFacade
{
    /// <summary>
    /// The start that the host's export script calls: it fills ConnectorSettings, then turns each
    /// document into a job for the DMS.
    /// </summary>
    public class AfcExport
    {
        public ConnectorSettings ConnectorSettings { get; set; } = new ConnectorSettings();

        /// <summary>
        /// Converts the document; options, where given, win over the settings' image saving
        /// options, and the messages are reported to the host's processing callback.
        /// </summary>
        public DocumentCreationJob ToDocumentCreationJob(IDocument document, IExportImageSavingOptions options,
            IProcessingCallback processing)
        {
            var converter = new AfcConverter { Log = new AfcLog(processing), ConnectorSettings = ConnectorSettings };
            return converter.ToDocumentCreationJob(document, options);
        }

        public Folder ToFolder(IDocument document)
        {
            return new AfcConverter { ConnectorSettings = ConnectorSettings }.ToFolder(document);
        }
    }
}
