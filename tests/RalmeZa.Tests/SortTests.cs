/*
 * Checks each feed ordering: three posts are uploaded and then given likes, comments and tag
 * interests by two signed-in users. The feed is read under each sort name, keeping only this
 * test's post ids in feed order, so other posts cannot shift the expected sequences.
 */
namespace RalmeZa.Tests
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using Xunit;

    public class SortTests
    {
        [Fact]
        public void EachSortOfTheFeed()
        {
            Site site = Site.SignedIn(), other = Site.SignedIn();
            // A fresh suffix keeps these tags unique to this run.
            string m = Guid.NewGuid().ToString("N");
            int first = (int)Site.Read(site.Upload("Publication/Upload", "first", "x" + m))["PostId"];
            int second = (int)Site.Read(site.Upload("Publication/Upload", "second", "y" + m))["PostId"];
            int third = (int)Site.Read(site.Upload("Publication/Upload", "third", "x" + m + ",y" + m))["PostId"];
            var ours = new[] { first, second, third };
            Func<string, int[]> sort = name => Site.PostIds(site.Get("Publication/" + name)).Where(ours.Contains).ToArray();

            Assert.Equal(new[] { third, second, first }, sort("SortByDateAddedNewest"));
            Assert.Equal(new[] { first, second, third }, sort("SortByDateAddedOldest"));

            // Second gets two likes, third one and first none, and first is expected to drop out.
            Site.Like(site.UserId, second);
            Site.Like(other.UserId, second);
            Site.Like(site.UserId, third);
            Assert.Equal(new[] { second, third }, sort("SortByMostLiked"));
            Assert.Equal(new[] { second, third }, sort("SortByLikedByUser"));

            // First gets two comments from the other user and third gets one from this user.
            other.Json(HttpMethod.Post, "api/Commentaire", new { Content = "one", PostId = first });
            other.Json(HttpMethod.Post, "api/Commentaire", new { Content = "two", PostId = first });
            site.Json(HttpMethod.Post, "api/Commentaire", new { Content = "three", PostId = third });
            Assert.Equal(new[] { first, third }, sort("SortByMostCommented"));
            Assert.Equal(new[] { third }, sort("SortByCommentedByUser"));

            foreach (string tag in new[] { "x" + m, "y" + m })
            {
                // Interest rows for both tags favour third, the only post carrying both.
                Site.Sql("INSERT INTO appreciationtagcountmodels (userid, tagid, count) SELECT @p0, id, 1 FROM tags WHERE name = @p1", site.UserId, tag);
            }
            Assert.Equal(third, sort("SortByUserInterests").First());
        }
    }
}
