/*
 * The DMS metadata template a job uses, named by Name.
 */
namespace Abbyy.Connectors.Dms.Models
{
    public class MetadataTemplate
    {
        public string Name { get; set; }
    }
}
