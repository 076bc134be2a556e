using System.Collections.Generic;
using ABBYY.FlexiCapture;

namespace Abbyy.Connectors.Dms.ComFacade
{
    /// <summary>
    /// What the host's export script sets for the connector.
    /// </summary>
    public interface IConnectorSettings
    {
        List<DmsSpecificOption> DmsSpecificOptions { get; }

        IExportImageSavingOptions ExportImageSavingOptions { get; set; }

        DmsDocumentDestination DmsDocumentDestination { get; }

        MappedFields MappedFields { get; }

        bool SaveDocumentImages { get; set; }
    }
}
