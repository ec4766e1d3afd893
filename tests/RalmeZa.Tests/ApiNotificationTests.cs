namespace RalmeZa.Tests
{
    using System.Linq;
    using System.Net.Http;
    using Xunit;

    public class ApiNotificationTests
    {
        [Fact]
        public void CreateListGetUpdateAndDelete()
        {
            Site site = Site.SignedIn();
            int id = (int)site.Json(HttpMethod.Post, "api/Notification/Create", new { toUserId = site.UserId, read = false, type = "File" });
            Assert.Equal(new[] { id }, site.Json(HttpMethod.Get, "api/All/Notifications/" + site.UserId).Select(n => (int)n["Id"]));
            Assert.Equal("File", ((RalmeZa.Domain.Entities.NotificationType)(int)site.Json(HttpMethod.Get, "api/Notification/Id/" + id)["Type"]).ToString());

            Assert.Equal("True", (string)site.Json(HttpMethod.Put, "api/Notification/Update", new { id, read = true }));
            Assert.True((bool)site.Json(HttpMethod.Get, "api/Notification/Id/" + id)["isRead"]);

            Assert.Equal("True", (string)site.Json(HttpMethod.Delete, "api/Notification/Delete/" + id));
            Assert.Equal("False", (string)site.Json(HttpMethod.Delete, "api/Notification/Delete/" + id));
            Assert.Equal("False", (string)site.Json(HttpMethod.Put, "api/Notification/Update", new { id, read = true }));
        }
    }
}
