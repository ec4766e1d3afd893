/*
 * Publication queries: pages of posts by newest or oldest date, a post's tags, the posts carrying
 * a tag, and a search. The search reads its criteria by reflection and may need a connection and
 * the current user's id.
 */
namespace RalmeZa.Service
{
    using System.Collections.Generic;
    using System.Data.Common;
    using RalmeZa.Domain.Entities;

    public interface IServicePublication : IService<Publication>
    {
        // a List<dynamic> of { PostId, AuthorId, Content, Image, DatePosted }
        dynamic GetPublicationsOrderByDate(int skip = 0, bool firstPageOnly = false);
        dynamic GetPublicationsOrderByDateOldest(int skip = 0, bool firstPageOnly = false);
        IEnumerable<Tag> GetTags(int postId);
        IEnumerable<Publication> GetPublicationsThatContainTag(Tag tag);
        IEnumerable<Publication> Search(object criteria, DbConnection connection, int userId);
    }
}
