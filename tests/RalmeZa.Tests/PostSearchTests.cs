namespace RalmeZa.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using Xunit;

    public class PostSearchTests
    {
        private static List<int> Search(Site site, string words, string tags = "", string author = "", string commentedBy = "",
            string date = "", bool liked = false, bool popular = false)
        {
            return Site.PostIds(site.Form("api/Publication/Search", "Words", words, "TagsSearch", tags, "Author", author,
                "CommentedBy", commentedBy, "DateSearch", date, "LikedByMeSearch", liked.ToString(), "PopularSearch", popular.ToString()));
        }

        [Fact]
        public void SearchFormFindsPostByItsWords()
        {
            Site site = Site.SignedIn();
            Assert.Contains("name=\"PopularSearch\"", Site.Text(site.Get("Publication/PostSearch")));
            string word = "w" + Guid.NewGuid().ToString("N");
            int id = (int)Site.Read(site.Form("Publication/Create", "content", "Find " + word + " here"))["PostId"];
            Assert.Equal(new[] { id }, Search(site, word.ToUpper()));
        }

        [Fact]
        public void EachCriterionNarrowsAndEmptyOnesDoNot()
        {
            Site author = Site.SignedIn(), other = Site.SignedIn();
            string m = Guid.NewGuid().ToString("N");
            int alpha = (int)Site.Read(author.Upload("Publication/Upload", "alpha " + m, "a" + m))["PostId"];
            int beta = (int)Site.Read(author.Upload("Publication/Upload", "beta " + m, "b" + m + ",c" + m))["PostId"];
            Site.Like(author.UserId, alpha);
            Site.Like(other.UserId, alpha);
            other.Json(HttpMethod.Post, "api/Commentaire", new { Content = "nice", PostId = beta });

            Assert.Equal(new[] { beta, alpha }, Search(author, m));
            Assert.Equal(new[] { alpha }, Search(author, "alpha " + m));
            Assert.Equal(new[] { beta }, Search(author, m, tags: "c" + m + ";"));
            Assert.Equal(new[] { beta, alpha }, Search(author, m, author: author.UserName));
            Assert.Empty(Search(author, m, author: other.UserName));
            Assert.Equal(new[] { beta }, Search(author, m, commentedBy: other.UserName));
            Assert.Equal(new[] { alpha }, Search(author, m, liked: true));
            Assert.Equal(new[] { beta, alpha }, Search(author, m, date: DateTime.UtcNow.ToString("yyyy-MM-dd")));
            Assert.Empty(Search(author, m, date: "2001-01-01"));
            Assert.Equal(new[] { alpha, beta }, Search(author, m, popular: true));
        }
    }
}
