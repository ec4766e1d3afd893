/*
 * Adds comment queries to the generic service: a post's comments, their count, posts ranked by
 * comment count and posts a user commented on. The last one runs on a connection the caller passes
 * in.
 */
namespace RalmeZa.Service
{
    using System.Collections.Generic;
    using System.Data.Common;
    using RalmeZa.Domain.Entities;

    public interface IServiceCommentaire : IService<Commentaire>
    {
        List<dynamic> getCommentsByPostId(int postId);
        int GetNumberOfCommentsOfPost(int postId);
        IList<int> GetPublicationsMostCommented();
        IList<int> GetPublicationsCommentedByUser(int userId, DbConnection connection);
    }
}
