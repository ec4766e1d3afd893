/*
 * One comment for display: its id, text and date, with its author's id, user object, name and
 * avatar.
 */
namespace RalmeZa.Web.ViewModels
{
    using System;
    using RalmeZa.Web.Models;

    public class CommentAuthorViewModel
    {
        public int CommentId { get; set; }
        public string Content { get; set; }
        public int AuthorId { get; set; }
        public ApplicationUser Author { get; set; }
        public string AuthorName { get; set; }
        public string AuthorAvatar { get; set; }
        public DateTime DatePosted { get; set; }
    }
}
