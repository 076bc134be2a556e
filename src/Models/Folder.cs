/*
 * A DMS folder, given by its path.
 */
namespace Abbyy.Connectors.Dms.Models
{
    public class Folder
    {
        public string Path { get; set; }
    }
}
