/*
 * Reads publication ids from likes through a connection the caller supplies, not through a
 * context.
 */
namespace RalmeZa.Service
{
    using System.Collections.Generic;
    using System.Data.Common;

    public interface IServiceLike
    {
        IList<int> GetPublicationsMostLiked(DbConnection connection);
        IList<int> GetPublicationsLikedByUser(int userId, DbConnection connection);
    }
}
