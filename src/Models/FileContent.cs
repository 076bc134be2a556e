/*
 * One file of a job's content: its bytes and MIME type.
 */
namespace Abbyy.Connectors.Dms.Models
{
    public class FileContent
    {
        public byte[] Data { get; set; }

        public string MimeType { get; set; }
    }
}
