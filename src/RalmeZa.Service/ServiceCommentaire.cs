/*
 * Comment queries: three go through the shared EF context, and one runs raw SQL through SqlIds on
 * the caller's connection.
 */
namespace RalmeZa.Service
{
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using RalmeZa.Data.Infrastructure;
    using RalmeZa.Domain.Entities;

    public class ServiceCommentaire : Service<Commentaire>, IServiceCommentaire
    {
        public ServiceCommentaire(IUnitOfWork uow) : base(uow)
        {
        }

        public List<dynamic> getCommentsByPostId(int postId)
        {
            // The first ToList runs the query, ordered oldest first. The projection to anonymous
            // objects cast to dynamic happens afterwards, in memory.
            return DataContext.Commentaires
                .Where(c => c.PublicationId == postId)
                .OrderBy(c => c.DateAdded)
                .ToList()
                .Select(c => (dynamic)new { CommentId = c.Id, c.AuthorId, Content = c.Contenu, DatePosted = c.DateAdded })
                .ToList();
        }

        public int GetNumberOfCommentsOfPost(int postId)
        {
            return DataContext.Commentaires.Count(c => c.PublicationId == postId);
        }

        public IList<int> GetPublicationsMostCommented()
        {
            // Ids of the commented publications, most comments first. Ties come in whatever order
            // the database returns, and a post with no comments is absent.
            return DataContext.Commentaires
                .GroupBy(c => c.PublicationId)
                .OrderByDescending(g => g.Count())
                .Select(g => g.Key)
                .ToList();
        }

        public IList<int> GetPublicationsCommentedByUser(int userId, DbConnection connection)
        {
            // SqlIds binds userId to @p0; DISTINCT lists a post once however many times the user
            // commented on it.
            return SqlIds.Query(connection, "SELECT DISTINCT publicationid FROM commentaires WHERE authorid = @p0", userId);
        }
    }
}
