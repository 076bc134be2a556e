/*
 * Carries the name, metadata, content and creation settings of one document for the DMS.
 */
using System.Collections.Generic;

namespace Abbyy.Connectors.Dms.Models
{
    /// <summary>
    /// What the DMS needs to create one document.
    /// </summary>
    public class DocumentCreationJob
    {
        public MetadataTemplate Template { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// One value per mapped DMS field.
        /// </summary>
        public List<FieldValue> Fields { get; set; }

        public ICollection<FileContent> Content { get; set; }

        public string DocumentDefinition { get; set; }

        /// <summary>
        /// The batch's registration properties, keyed by name.
        /// </summary>
        public Dictionary<string, string> BatchProperties { get; set; }

        /// <summary>
        /// Built from the settings' DMS-specific options.
        /// </summary>
        public Dictionary<string, string> CustomDmsSettings { get; set; }

        public DocumentCreationPolicy CreationPolicy { get; set; }
    }
}
