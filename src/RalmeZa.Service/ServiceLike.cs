/*
 * Reads likes with raw SQL through SqlIds on a connection the caller owns.
 */
namespace RalmeZa.Service
{
    using System.Collections.Generic;
    using System.Data.Common;
    using RalmeZa.Data.Infrastructure;

    // The likes are the rows of appreciationmodels, which ApplicationDbContext maps.
    public class ServiceLike : IServiceLike
    {
        public ServiceLike(IUnitOfWork uow)
        {
        }

        public IList<int> GetPublicationsMostLiked(DbConnection connection)
        {
            // Ranks publications by like count, highest first, and breaks ties by the smaller id
            // so the order is repeatable. For example, post 7 with 3 likes comes before posts 2
            // and 5 with 1 like each, and 2 comes before 5.
            return SqlIds.Query(connection,
                "SELECT publicationid FROM appreciationmodels GROUP BY publicationid ORDER BY COUNT(*) DESC, publicationid");
        }

        public IList<int> GetPublicationsLikedByUser(int userId, DbConnection connection)
        {
            // Gives one id for each like row of the user.
            return SqlIds.Query(connection, "SELECT publicationid FROM appreciationmodels WHERE userid = @p0", userId);
        }
    }
}
