namespace RalmeZa.Web.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using RalmeZa.Web.Helpers.ImageSearchHelpers;

    public class ImageReverseSearch
    {
        private readonly ImageSearchAlgo _algo;
        private readonly IDistance _distance = new EuclideanDistance();

        public ImageReverseSearch(ImageSearchAlgo algo)
        {
            _algo = algo;
        }

        // the publications whose images come nearest to the searched colour profile first, each with the
        // distance of each of its images (by position) to that profile
        public List<KeyValuePair<int, Dictionary<int, double>>> SortBySimilarity(double[] profile, Dictionary<int, List<byte[]>> imagesByPublication, List<Color> colors)
        {
            var result = new List<KeyValuePair<int, Dictionary<int, double>>>();
            foreach (var publication in imagesByPublication)
            {
                var distances = new Dictionary<int, double>();
                for (int i = 0; i < publication.Value.Count; i++)
                {
                    Bitmap image = Decode(publication.Value[i]);
                    if (image != null)
                    {
                        _algo.RunAlgorithm(image, colors.Count);
                        distances.Add(i, _distance.Run(profile, _algo.ProcessImage(image, colors)));
                        image.Dispose();
                    }
                }
                result.Add(new KeyValuePair<int, Dictionary<int, double>>(publication.Key, distances));
            }
            return result.OrderBy(p => p.Value.Values.DefaultIfEmpty(double.MaxValue).Min()).ToList();
        }

        // a stored file that is not an image (an empty file field of the post form sends one) has no colours
        private static Bitmap Decode(byte[] file)
        {
            try
            {
                var image = new Bitmap(new MemoryStream(file));
                // libgdiplus tells a file it cannot read only when the image is first used
                return image.Width > 0 ? image : null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
