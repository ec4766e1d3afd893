namespace RalmeZa.Tests
{
    using System.Net;
    using Xunit;

    public class EditDeletePagesTests
    {
        [Theory]
        [InlineData("Edit")]
        [InlineData("Delete")]
        public void PageFormPostsBackThenReturnsToFeed(string page)
        {
            Site site = Site.SignedIn();
            Assert.Contains("<form action=\"/Publication/" + page + "/5\" method=\"post\">", Site.Text(site.Get("Publication/" + page + "/5")));
            var posted = site.Form("Publication/" + page + "/5");
            Assert.Equal(HttpStatusCode.Found, posted.StatusCode);
            Assert.Equal("/", posted.Headers.Location.OriginalString);
        }
    }
}
