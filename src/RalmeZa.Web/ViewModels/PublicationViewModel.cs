/*
 * Defines the flat shape in which a publication is sent to the client, plus a six-level Importance
 * scale.
 */
namespace RalmeZa.Web.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using RalmeZa.Domain.Entities;
    using RalmeZa.Web.Models;

    /// <summary>
    /// Levels rise from VeryWeak (0) to ExtremelyHigh (5) under default enum numbering.
    /// </summary>
    public enum Importance
    {
        VeryWeak,
        Weak,
        Medium,
        High,
        VeryHigh,
        ExtremelyHigh
    }

    /// <summary>
    /// SearchPost fills this from a Publication, its tags, its like data and its author row, then
    /// serializes it to JSON.
    /// </summary>
    public class PublicationViewModel
    {
        public int PostId { get; set; }
        public string Content { get; set; }
        public string Image { get; set; }
        public ApplicationUser Author { get; set; }
        public string AuthorName { get; set; }
        public string AuthorAvatar { get; set; }
        public DateTime DatePosted { get; set; }
        public int CommentsCount { get; set; }
        public IEnumerable<Tag> Tags { get; set; }
        public string TagsNames { get; set; }
        // base64 contents and extensions of the post's images, joined with '#'
        public string Images { get; set; }
        public string Extensions { get; set; }
        public ApplicationUser CurrentUser { get; set; }
        public bool IsLikedByCurrentUser { get; set; }
        public int LikesCount { get; set; }
        public string AbsolutePath { get; set; }
        /// <summary>
        /// SearchPost sets only this Uri form, holding the request's scheme and host; it leaves
        /// AbsolutePath null.
        /// </summary>
        public Uri AbsolutePathUri { get; set; }
    }
}
