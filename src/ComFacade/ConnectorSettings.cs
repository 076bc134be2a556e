using System.Collections.Generic;
using ABBYY.FlexiCapture;
using Abbyy.Connectors.Dms.Models;

namespace Abbyy.Connectors.Dms.ComFacade
{
    /// <summary>
    /// The connector's settings, with every nested object created so that a script fills them in
    /// place.
    /// </summary>
    public class ConnectorSettings : IConnectorSettings
    {
        public List<DmsSpecificOption> DmsSpecificOptions { get; } = new List<DmsSpecificOption>();

        public IExportImageSavingOptions ExportImageSavingOptions { get; set; } = new ExportImageSavingOptions();

        public DmsDocumentDestination DmsDocumentDestination { get; } = new DmsDocumentDestination();

        public MappedFields MappedFields { get; } = new MappedFields();

        public bool SaveDocumentImages { get; set; }
    }

    public class DmsSpecificOption
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class DmsDocumentDestination
    {
        /// <summary>
        /// May hold {full field name} placeholders, as FileName may.
        /// </summary>
        public string FolderPath { get; set; }

        public string FileName { get; set; }

        public DocumentCreationPolicy CreationPolicy { get; } = new DocumentCreationPolicy();
    }

    public class MappedFields
    {
        public MetadataTemplate DmsMetadataTemplate { get; } = new MetadataTemplate();

        public List<IFieldPair> FieldPairs { get; } = new List<IFieldPair>();
    }

    public class MetadataTemplate
    {
        public string Name { get; set; }
    }
}
