/*
 * A chat message in a thread, with its author, a read flag and the time it was sent. An attached
 * file is kept as raw bytes beside its extension, and both of them have columns, while ISString
 * does not.
 */
namespace RalmeZa.Domain.Entities
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;

    public class Message
    {
        public int Id { get; set; }
        public string Content { get; set; }
        public int ThreadId { get; set; }
        public int AuthorId { get; set; }
        public bool isRead { get; set; }
        public DateTime DateSent { get; set; }
        public byte[] InputStream { get; set; }
        public string Extension { get; set; }

        // the file as base64, filled for the JSON answer only
        [NotMapped]
        public string ISString { get; set; }
    }
}
