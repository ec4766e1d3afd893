/*
 * A comment on a publication, linking its text to the author's id and the publication's id as
 * plain ints.
 */
namespace RalmeZa.Domain.Entities
{
    using System;

    public class Commentaire
    {
        public int Id { get; set; }
        public string Contenu { get; set; }
        public int AuthorId { get; set; }
        public DateTime DateAdded { get; set; }
        public int PublicationId { get; set; }
    }
}
