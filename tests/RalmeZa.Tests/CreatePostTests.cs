namespace RalmeZa.Tests
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Net.Http;
    using Xunit;

    public class CreatePostTests
    {
        [Fact]
        public void PlainPost()
        {
            Site site = Site.SignedIn();
            var post = Site.Read(site.Form("Publication/Create", "content", "plain words"));
            Assert.Equal("plain words", (string)post["PubContent"]);
            Assert.Equal(site.UserName, (string)post["AuthorName"]);
            Assert.Equal("plain words", (string)site.Json(HttpMethod.Get, "api/Publication/" + post["PostId"])["Contenu"]);
        }

        [Fact]
        public void PostWithTagsAndImagesReusesKnownTags()
        {
            Site site = Site.SignedIn();
            string tag = "tag" + Guid.NewGuid().ToString("N");
            byte[] aqua = Images.Png(Color.Aqua), violet = Images.Png(Color.BlueViolet);
            var post = Site.Read(site.Upload("Publication/Upload", "with images", tag + ",sky", aqua, violet));
            Assert.Equal(tag + ",sky", (string)post["Tags"]);
            Assert.Equal(Convert.ToBase64String(aqua) + "#" + Convert.ToBase64String(violet), (string)post["Images"]);

            var stored = site.Json(HttpMethod.Get, "api/Publication/" + post["PostId"]);
            Assert.Equal(new[] { tag, "sky" }, stored["Tags"].Select(t => (string)t["Name"]).OrderByDescending(n => n == tag));
            Assert.Equal(2, stored["Images"].Count());

            Site.Read(site.Upload("Publication/Upload", "same tag", tag));
            Assert.Equal(1L, Site.Sql("SELECT COUNT(*) FROM tags WHERE name = @p0", tag));
        }

        [Fact]
        public void PostWithoutTagsHasNone()
        {
            Site site = Site.SignedIn();
            var form = new MultipartFormDataContent { { new StringContent("no tags field"), "Content" } };
            Assert.Equal("", (string)Site.Read(site.Send(HttpMethod.Post, "Publication/Upload", form))["Tags"]);
            var post = Site.Read(site.Upload("Publication/Upload", "empty tags", ""));
            Assert.Empty(site.Json(HttpMethod.Get, "api/Publication/" + post["PostId"])["Tags"]);
        }
    }
}
