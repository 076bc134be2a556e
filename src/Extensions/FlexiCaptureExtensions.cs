/*
 * Small helpers that read the host's document, batch and template objects into plain connector
 * types.
 */
using System.Collections.Generic;
using System.Linq;
using ABBYY.FlexiCapture;
using Abbyy.Connectors.Dms.ComFacade;

namespace Abbyy.Connectors.Dms.Extensions
{
    internal static class FlexiCaptureExtensions
    {
        /// <summary>
        /// A document set is a document with child documents.
        /// </summary>
        public static bool IsDocumentSet(this IDocument document)
        {
            // A null or empty child list both mean the document is not a set.
            return document.ChildDocuments != null && document.ChildDocuments.Count > 0;
        }

        public static IEnumerable<IDocument> GetChildDocuments(this IDocument document)
        {
            // ChildDocuments is non-generic, so Cast types its items.
            return document.ChildDocuments.Cast<IDocument>();
        }

        public static Dictionary<string, string> ToProperties(this IRegistrationProperties properties)
        {
            // Two properties with the same name make ToDictionary throw.
            return properties.Cast<IRegistrationProperty>().ToDictionary(property => property.Name, property => property.Value);
        }

        public static Models.MetadataTemplate ToModel(this MetadataTemplate template)
        {
            // Only the name is copied, and any placeholders in it stay as written.
            return new Models.MetadataTemplate { Name = template.Name };
        }
    }
}
