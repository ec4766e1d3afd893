namespace RalmeZa.Tests
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using Xunit;

    public class ApiChatTests
    {
        [Fact]
        public void ThreadsAndMessages()
        {
            Site one = Site.SignedIn(), two = Site.SignedIn(), stranger = Site.SignedIn();
            int thread = (int)one.Json(HttpMethod.Post, "api/Chat/Thread", new { idUser1 = one.UserId, idUser2 = two.UserId });
            Assert.Equal(two.UserId, (int)one.Json(HttpMethod.Get, "api/Chat/Thread/Id/" + thread)["User2Id"]);
            Assert.Equal(thread, (int)one.Json(HttpMethod.Get, "api/Chat/" + two.UserId + "/" + one.UserId)["Id"]);
            Assert.Equal(new[] { thread }, two.Json(HttpMethod.Get, "api/Chat/Threads/" + two.UserId).Select(t => (int)t["Id"]));
            Assert.Equal(HttpStatusCode.Forbidden, stranger.Get("api/Chat/Threads/" + two.UserId).StatusCode);

            string file = Convert.ToBase64String(Images.Png(Color.Aqua));
            int withFile = (int)one.Json(HttpMethod.Post, "api/Chat/Thread/Message",
                new { message = "hello", threadId = thread, sender = one.UserId, read = false, fileExists = true, file });
            int plain = (int)two.Json(HttpMethod.Post, "api/Chat/Thread/Message",
                new { message = "hi", threadId = thread, sender = two.UserId, read = false, fileExists = false });
            var messages = one.Json(HttpMethod.Get, "api/Chat/Thread/Messages/" + thread);
            Assert.Equal(new[] { withFile, plain }, messages.Select(m => (int)m["Id"]).OrderBy(i => i));
            Assert.Equal(file, (string)messages.First(m => (int)m["Id"] == withFile)["ISString"]);
            Assert.Equal("hi", (string)one.Json(HttpMethod.Get, "api/Chat/Message/" + plain)["Content"]);
            Assert.Equal(HttpStatusCode.Forbidden, stranger.Get("api/Chat/Thread/Messages/" + thread).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, stranger.Get("api/Chat/Message/" + plain).StatusCode);

            for (int unread = 2; unread > 0; unread--)
            {
                Assert.Equal("True", (string)one.Json(HttpMethod.Put, "api/Chat/Update/Message", new { threadId = thread, read = true }));
            }
            Assert.Equal("False", (string)one.Json(HttpMethod.Put, "api/Chat/Update/Message", new { threadId = thread, read = true }));

            Assert.Equal("False", (string)one.Json(HttpMethod.Put, "api/Update/File/Message", new { id = plain, fileString = file, ext = "png" }));
            Assert.Equal("True", (string)two.Json(HttpMethod.Put, "api/Update/File/Message", new { id = plain, fileString = file, ext = "png" }));
            var attached = one.Json(HttpMethod.Get, "api/Chat/Message/" + plain);
            Assert.Equal(file, (string)attached["ISString"]);
            Assert.Equal("png", (string)attached["Extension"]);

            Assert.Equal("False", (string)stranger.Json(HttpMethod.Delete, "api/Chat/Delete/Message/" + plain));
            Assert.Equal("True", (string)two.Json(HttpMethod.Delete, "api/Chat/Delete/Message/" + plain));
            Assert.Equal("False", (string)two.Json(HttpMethod.Delete, "api/Chat/Delete/Message/" + plain));
            Assert.Equal("False", (string)two.Json(HttpMethod.Put, "api/Update/File/Message", new { id = plain, fileString = file, ext = "png" }));
        }
    }
}
