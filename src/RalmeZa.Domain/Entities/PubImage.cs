/*
 * An image of a publication, stored as raw bytes with its file extension.
 */
namespace RalmeZa.Domain.Entities
{
    public class PubImage
    {
        public int Id { get; set; }
        public int PublicationId { get; set; }
        public byte[] InputStream { get; set; }
        public string Extension { get; set; }
    }
}
