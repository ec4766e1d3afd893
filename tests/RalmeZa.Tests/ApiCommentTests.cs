namespace RalmeZa.Tests
{
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using Xunit;

    public class ApiCommentTests
    {
        [Fact]
        public void AddWithBadWordMaskedListEditAndDelete()
        {
            Site site = Site.SignedIn();
            int postId = (int)Site.Read(site.Form("Publication/Create", "content", "to comment"))["PostId"];
            Assert.Equal("Hmm something's gotta give.", (string)site.Json(HttpMethod.Get, "api/Commentaire/" + postId)["Message"]);

            var added = site.Json(HttpMethod.Post, "api/Commentaire", new { Content = "what a DAMN idiotic idiot", PostId = postId });
            Assert.Equal("what a **** idiotic *****", (string)added["Content"]);
            Assert.Null(added["CurrentUser"]["PasswordHash"]);
            int id = (int)added["CommentId"];

            var comments = site.Json(HttpMethod.Get, "api/Commentaire/" + postId)["Comments"];
            Assert.Equal(new[] { id }, comments.Select(c => (int)c["CommentId"]));
            Assert.Equal(site.UserName, (string)comments[0]["AuthorName"]);
            Assert.Null(comments[0]["Author"]["PasswordHash"]);

            Site other = Site.SignedIn();
            Assert.Equal(HttpStatusCode.Forbidden, other.Send(HttpMethod.Put, "api/Commentaire/" + id, new StringContent("\"mine\"", Encoding.UTF8, "application/json")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, other.Send(HttpMethod.Delete, "api/Commentaire/" + id).StatusCode);

            Assert.Equal("Updated", (string)site.Json(HttpMethod.Put, "api/Commentaire/" + id, "changed"));
            Assert.Equal("changed", (string)site.Json(HttpMethod.Get, "api/Commentaire/" + postId)["Comments"][0]["Content"]);

            Assert.Equal("Deleted", (string)site.Json(HttpMethod.Delete, "api/Commentaire/" + id));
            Assert.Equal(HttpStatusCode.NotFound, site.Send(HttpMethod.Delete, "api/Commentaire/" + id).StatusCode);
            var put = site.Send(HttpMethod.Put, "api/Commentaire/" + id, new StringContent("\"again\"", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.NotFound, put.StatusCode);
        }
    }
}
