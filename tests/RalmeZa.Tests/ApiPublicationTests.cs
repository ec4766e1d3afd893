namespace RalmeZa.Tests
{
    using System.Drawing;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using Xunit;

    public class ApiPublicationTests
    {
        [Fact]
        public void ListGetEditUploadAndDelete()
        {
            Site site = Site.SignedIn();
            int id = (int)Site.Read(site.Form("Publication/Create", "content", "api post"))["PostId"];
            Assert.Contains(id, Site.PostIds(site.Get("api/Publication")));
            Assert.Equal("api post", (string)site.Json(HttpMethod.Get, "api/Publication/" + id)["Contenu"]);

            Assert.Equal("Edited Successfully", (string)site.Json(HttpMethod.Put, "api/Publication/" + id, "edited"));
            Assert.Equal("edited", (string)site.Json(HttpMethod.Get, "api/Publication/" + id)["Contenu"]);
            Site other = Site.SignedIn();
            Assert.Equal(HttpStatusCode.Forbidden, other.Send(HttpMethod.Put, "api/Publication/" + id, new StringContent("\"mine\"", Encoding.UTF8, "application/json")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, other.Send(HttpMethod.Delete, "api/Publication/" + id).StatusCode);

            byte[] png = Images.Png(Color.Aqua);
            var form = new MultipartFormDataContent { { new ByteArrayContent(png), "file", "upload.png" } };
            var uploaded = site.Send(HttpMethod.Post, "api/Publication", form);
            Assert.Equal(HttpStatusCode.Created, uploaded.StatusCode);
            string url = (string)Site.Read(uploaded)[0];
            Assert.EndsWith(".png", url);
            Assert.Equal(png, site.Get(url).Content.ReadAsByteArrayAsync().Result);
            var text = new MultipartFormDataContent { { new StringContent("notes"), "file", "notes.txt" } };
            Assert.Empty(Site.Read(site.Send(HttpMethod.Post, "api/Publication", text)));

            Assert.Equal("Deleted", (string)site.Json(HttpMethod.Delete, "api/Publication/" + id));
            Assert.Equal(HttpStatusCode.NotFound, site.Get("api/Publication/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send(HttpMethod.Delete, "api/Publication/" + id).StatusCode);
        }
    }
}
