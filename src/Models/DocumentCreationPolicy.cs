/*
 * Says what the DMS does when a document's name is already taken.
 */
namespace Abbyy.Connectors.Dms.Models
{
    public enum NameConflictResolution
    {
        Fail,
        Overwrite,
        Rename
    }

    /// <summary>
    /// Carried from the destination settings into each job.
    /// </summary>
    public class DocumentCreationPolicy
    {
        public NameConflictResolution NameConflictResolution { get; set; }
    }
}
