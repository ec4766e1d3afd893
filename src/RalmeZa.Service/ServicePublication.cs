/*
 * Publication queries on the shared context. The two date listings share Page, which skips rows
 * and may take one page, then projects the posts to dynamic objects in memory. Search starts from
 * all posts and adds a Where for each criterion that is filled, so the filters combine with AND
 * and run as one query. The ids of liked posts, commenters and authors are fetched first as lists
 * with raw SQL on the caller's connection. The result is sorted by date and may then be re-sorted
 * in memory by like rank.
 */
namespace RalmeZa.Service
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using RalmeZa.Data.Infrastructure;
    using RalmeZa.Domain.Entities;

    public class ServicePublication : Service<Publication>, IServicePublication
    {
        /// <summary>
        /// Number of posts returned when firstPageOnly is set.
        /// </summary>
        public const int PageSize = 10;
        private readonly IServiceLike _serviceLike;

        public ServicePublication(IUnitOfWork uow) : base(uow)
        {
            // Built on the same unit of work; it reads only through the connection passed to each
            // of its calls.
            _serviceLike = new ServiceLike(uow);
        }

        public dynamic GetPublicationsOrderByDate(int skip = 0, bool firstPageOnly = false)
        {
            // Ties on DateAdded are broken by Id, so a skip offset points to the same posts from
            // one request to the next.
            return Page(DataContext.Publications.OrderByDescending(p => p.DateAdded).ThenByDescending(p => p.Id), skip, firstPageOnly);
        }

        public dynamic GetPublicationsOrderByDateOldest(int skip = 0, bool firstPageOnly = false)
        {
            return Page(DataContext.Publications.OrderBy(p => p.DateAdded).ThenBy(p => p.Id), skip, firstPageOnly);
        }

        private static List<dynamic> Page(IOrderedQueryable<Publication> ordered, int skip, bool firstPageOnly)
        {
            // For example, skip 20 with firstPageOnly gives the 21st to 30th posts; without
            // firstPageOnly every post after the first 20 is loaded.
            IQueryable<Publication> posts = ordered.Skip(skip);
            if (firstPageOnly)
            {
                posts = posts.Take(PageSize);
            }
            // ToList runs the query, and the shape given in IServicePublication is then built in
            // memory.
            return posts.ToList()
                .Select(p => (dynamic)new { PostId = p.Id, p.AuthorId, Content = p.Contenu, p.Image, DatePosted = p.DateAdded })
                .ToList();
        }

        public IEnumerable<Tag> GetTags(int postId)
        {
            // Follows the join table to the post's tags; an unknown postId gives an empty list,
            // not null.
            return DataContext.Publications.Where(p => p.Id == postId).SelectMany(p => p.Tags).ToList();
        }

        public IEnumerable<Publication> GetPublicationsThatContainTag(Tag tag)
        {
            // Only tag.Id is compared, so a Tag that carries just its Id finds the same posts.
            return DataContext.Publications.Where(p => p.Tags.Any(t => t.Id == tag.Id)).ToList();
        }

        // criteria: the object that api/Publication/Search builds; an empty criterion is ignored
        public IEnumerable<Publication> Search(object criteria, DbConnection connection, int userId)
        {
            // Reads a criteria property by name through reflection; a missing property gives null,
            // so any criterion may be left out. A property whose type differs from the cast used
            // below throws InvalidCastException.
            Func<string, object> criterion = name => criteria.GetType().GetProperty(name)?.GetValue(criteria, null);
            IQueryable<Publication> posts = DataContext.Publications;

            // Each space-separated word adds its own Where, so a post must contain every word,
            // ignoring case. For example, "cat  Dog" gives two filters, cat and dog, and the empty
            // piece is dropped.
            foreach (string word in ((string)criterion("words") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Declaring the lowered word inside the loop gives each filter its own captured
                // value, which EF sends as a parameter.
                string lower = word.ToLower();
                posts = posts.Where(p => p.Contenu.ToLower().Contains(lower));
            }
            DateTime day;
            // A null or unreadable date leaves this filter off; TryParse reads the text in the
            // current culture.
            if (DateTime.TryParse((string)criterion("datePosted"), out day))
            {
                // A half-open range from midnight of the parsed day up to the next midnight, so
                // any time in the input is ignored and the whole day matches.
                DateTime next = day.Date.AddDays(1);
                posts = posts.Where(p => p.DateAdded >= day.Date && p.DateAdded < next);
            }
            // The cast to bool? gives null for a missing property, and only true turns the filter
            // on.
            if ((bool?)criterion("likedByCurrentUser") == true)
            {
                IEnumerable<int> liked = _serviceLike.GetPublicationsLikedByUser(userId, connection);
                // liked is a list in memory, which EF turns into an IN list of ids; an empty list
                // matches no post.
                posts = posts.Where(p => liked.Contains(p.Id));
            }
            string commentedBy = (string)criterion("commentedByUserName");
            if (!string.IsNullOrWhiteSpace(commentedBy))
            {
                // Every user with that trimmed user name counts; a post matches if it has a
                // comment by any of them.
                IEnumerable<int> commenters = UserIds(connection, commentedBy);
                posts = posts.Where(p => DataContext.Commentaires.Any(c => c.PublicationId == p.Id && commenters.Contains(c.AuthorId)));
            }
            string author = (string)criterion("authorUserName");
            if (!string.IsNullOrWhiteSpace(author))
            {
                // No user with that name gives an empty list, which then matches no post.
                IEnumerable<int> authors = UserIds(connection, author);
                posts = posts.Where(p => authors.Contains(p.AuthorId));
            }
            // tagNames must be a sequence of strings. Names are trimmed and blanks are dropped,
            // and a post matches if it has any one of the names.
            var tagNames = ((IEnumerable<string>)criterion("tagNames") ?? new string[0])
                .Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
            if (tagNames.Any())
            {
                posts = posts.Where(p => p.Tags.Any(t => tagNames.Contains(t.Name)));
            }

            // The query runs here, newest first.
            var found = posts.OrderByDescending(p => p.DateAdded).ToList();
            if ((bool?)criterion("popular") == true)
            {
                var mostLiked = _serviceLike.GetPublicationsMostLiked(connection);
                // Re-sorts in memory by each post's position in the most-liked list, and posts
                // without likes get int.MaxValue. OrderBy is stable, so those posts keep their
                // newest-first order. For example, mostLiked [9, 4] with found [4, 6, 9] gives 9,
                // 4, 6.
                return found.OrderBy(p => mostLiked.Contains(p.Id) ? mostLiked.IndexOf(p.Id) : int.MaxValue).ToList();
            }
            return found;
        }

        private static List<int> UserIds(DbConnection connection, string userName)
        {
            // Ids of every user whose username equals the trimmed name, which is sent as @p0.
            return SqlIds.Query(connection, "SELECT id FROM aspnetusers WHERE username = @p0", userName.Trim());
        }
    }
}
