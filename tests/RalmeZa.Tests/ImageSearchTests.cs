namespace RalmeZa.Tests
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using RalmeZa.Web.Helpers;
    using Xunit;

    public class ImageSearchTests
    {
        private static readonly List<Color> Colors = new List<Color> { Color.Aqua, Color.BlueViolet, Color.Chartreuse };

        [Fact]
        public void SearchByImageFindsPostOfThatColourFirst()
        {
            Site site = Site.SignedIn();
            var ids = Colors.ToDictionary(c => c, c => (int)Site.Read(site.Upload("Publication/Upload", c.Name, "", Images.Png(c)))["PostId"]);

            foreach (Color color in Colors)
            {
                string name = "search" + color.Name + ids[color] + ".png";
                var form = new MultipartFormDataContent { { new ByteArrayContent(Images.Png(color)), "image", name } };
                var found = ((string)Site.Read(site.Send(HttpMethod.Post, "Publication/UploadImageToSearch", form)))
                    .Split('#').Select(int.Parse).Where(ids.ContainsValue).ToList();
                Assert.Equal(ids[color], found.First());
                Assert.Equal(HttpStatusCode.NotFound, site.Get("Content/temp/" + name).StatusCode);
            }
        }

        [Fact]
        public void ProfileIsShareOfEachColourAndRankingFollowsIt()
        {
            var algo = new ImageSearchAlgo();
            Bitmap half = Bitmap(Images.Png(Color.Aqua, Color.BlueViolet));
            algo.RunAlgorithm(half, Colors.Count);
            Assert.Equal(new[] { 0.5, 0.5, 0 }, algo.ProcessImage(half, Colors).Select(s => System.Math.Round(s, 6)));

            Bitmap aqua = Bitmap(Images.Png(Color.Aqua));
            algo.RunAlgorithm(aqua, Colors.Count);
            var profile = algo.ProcessImage(aqua, Colors);
            var images = new Dictionary<int, List<byte[]>>
            {
                { 1, new List<byte[]> { Images.Png(Color.Chartreuse) } },
                { 2, new List<byte[]> { Images.Png(Color.BlueViolet), Images.Png(Color.Aqua, Color.BlueViolet) } },
                { 3, new List<byte[]> { Images.Png(Color.Aqua) } },
                { 4, new List<byte[]> { new byte[0] } }
            };
            var ranked = new ImageReverseSearch(algo).SortBySimilarity(profile, images, Colors);
            Assert.Equal(new[] { 3, 2, 1, 4 }, ranked.Select(p => p.Key));
            Assert.Empty(ranked[3].Value);
            Assert.Equal(new[] { 0, 1 }, ranked[1].Value.Keys);
        }

        private static Bitmap Bitmap(byte[] png)
        {
            return new Bitmap(new MemoryStream(png));
        }
    }
}
