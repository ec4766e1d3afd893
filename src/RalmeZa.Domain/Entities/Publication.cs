/*
 * A post with its text, author id, date and an Image string. Its tags and images are virtual
 * collections, so EF can load them lazily through proxies.
 */
namespace RalmeZa.Domain.Entities
{
    using System;
    using System.Collections.Generic;

    public class Publication
    {
        public int Id { get; set; }
        public string Contenu { get; set; }
        public int AuthorId { get; set; }
        public DateTime DateAdded { get; set; }
        public string Image { get; set; }
        public virtual ICollection<Tag> Tags { get; set; }
        public virtual ICollection<PubImage> Images { get; set; }
    }
}
