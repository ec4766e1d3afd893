namespace RalmeZa.Tests
{
    using System;
    using System.Drawing;
    using System.Linq;
    using RalmeZa.Service;
    using Xunit;

    public class FeedTests
    {
        [Fact]
        public void FeedShowsFirstPageAndLoadsTheRest()
        {
            Site site = Site.SignedIn();
            string marker = Guid.NewGuid().ToString("N");
            var ids = Enumerable.Range(0, ServicePublication.PageSize + 1)
                .Select(i => (int)Site.Read(site.Form("Publication/Create", "content", marker + " " + i))["PostId"])
                .ToList();

            string feed = Site.Text(site.Get("Publication/MyFeed"));
            Assert.Contains("<p>" + marker + " " + ServicePublication.PageSize + "</p>", feed);
            Assert.DoesNotContain("<p>" + marker + " 0</p>", feed);

            var more = Site.Read(site.Form("Publication/LoadMorePublication", "size", ServicePublication.PageSize.ToString()));
            Assert.Contains("<p>" + marker + " 0</p>", (string)more["Result"]);
            Assert.DoesNotContain("<p>" + marker + " 1</p>", (string)more["Result"]);

            var all = Site.PostIds(site.Get("MyFeed/List"));
            Assert.Equal(ids.AsEnumerable().Reverse(), all.Take(ids.Count));
        }

        [Fact]
        public void DetailsOfPostWithImage()
        {
            Site site = Site.SignedIn();
            byte[] png = Images.Png(Color.Chartreuse);
            int id = (int)Site.Read(site.Upload("Publication/Upload", "green details", "grass", png))["PostId"];

            var details = Site.Read(site.Get("Publication/Details/" + id));
            Assert.Equal("green details", (string)details["Content"]);
            Assert.Equal(site.UserName, (string)details["AuthorName"]);
            Assert.Null(details["Author"]["PasswordHash"]);
            Assert.Equal("grass#", (string)details["TagsNames"]);
            Assert.Equal(Convert.ToBase64String(png), (string)details["Images"]);
        }
    }
}
