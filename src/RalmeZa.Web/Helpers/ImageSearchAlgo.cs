/*
 * Turns an image into a colour profile. RunAlgorithm runs k-means on the pixels and keeps the
 * centroids in a field, which ProcessImage then reads. So the two calls must come in that order on
 * the same image, and one instance cannot work on two images at once. The result has one share per
 * reference colour, and the shares add up to about 1.
 */
namespace RalmeZa.Web.Helpers
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using RalmeZa.Web.Helpers.ImageSearchHelpers;

    // Groups the colours of an image's pixels into k clusters (k-means), then tells which share of the image
    // falls to each reference colour.
    public class ImageSearchAlgo
    {
        /// <summary>
        /// A fixed number of rounds; the loop does not stop early once the centroids settle.
        /// </summary>
        private const int Iterations = 10;
        private readonly IDistance _distance = new EuclideanDistance();
        private double[][] _centroids;

        public void RunAlgorithm(Bitmap image, int k)
        {
            // GetPixel reads each pixel into an RGB triple. The seeds below sit at index i·N/k:
            // for example, N = 100 and k = 4 give pixels 0, 25, 50 and 75, and with k above N some
            // seeds repeat. Clone keeps centroid updates out of the pixel list.
            List<double[]> pixels = Pixels(image);
            // the first centroids are pixels spread over the image
            _centroids = Enumerable.Range(0, k).Select(i => (double[])pixels[i * pixels.Count / k].Clone()).ToArray();
            for (int iteration = 0; iteration < Iterations; iteration++)
            {
                // Each round assigns every pixel to its nearest centroid and sums its channels per
                // cluster.
                var sums = new double[k, 3];
                var counts = new int[k];
                foreach (double[] pixel in pixels)
                {
                    int cluster = Nearest(_centroids, pixel);
                    counts[cluster]++;
                    for (int channel = 0; channel < 3; channel++)
                    {
                        sums[cluster, channel] += pixel[channel];
                    }
                }
                for (int cluster = 0; cluster < k; cluster++)
                {
                    // A cluster that got no pixels keeps its old centroid rather than dividing by
                    // zero; the others move to the mean colour of their pixels.
                    for (int channel = 0; counts[cluster] > 0 && channel < 3; channel++)
                    {
                        _centroids[cluster][channel] = sums[cluster, channel] / counts[cluster];
                    }
                }
            }
        }

        // each pixel goes to its cluster, and each cluster to the nearest reference colour
        public double[] ProcessImage(Bitmap image, List<Color> colors)
        {
            double[][] references = colors.Select(c => new double[] { c.R, c.G, c.B }).ToArray();
            // Each centroid is matched once to its nearest reference colour, so each pixel then
            // needs only to be matched to a centroid.
            int[] referenceOfCluster = _centroids.Select(c => Nearest(references, c)).ToArray();
            List<double[]> pixels = Pixels(image);
            var shares = new double[colors.Count];
            foreach (double[] pixel in pixels)
            {
                // Each pixel adds 1/N to the share of its cluster's reference colour; for example,
                // 3 of 4 pixels in clusters mapped to red give red 0.75.
                shares[referenceOfCluster[Nearest(_centroids, pixel)]] += 1.0 / pixels.Count;
            }
            return shares;
        }

        /// <summary>
        /// Index of the point nearest the colour. On a tie the lower index stays, since only a
        /// strictly smaller distance replaces it, and an array of one point gives 0.
        /// </summary>
        private int Nearest(double[][] points, double[] colour)
        {
            int nearest = 0;
            for (int i = 1; i < points.Length; i++)
            {
                if (_distance.Run(points[i], colour) < _distance.Run(points[nearest], colour))
                {
                    nearest = i;
                }
            }
            return nearest;
        }

        private static List<double[]> Pixels(Bitmap image)
        {
            var pixels = new List<double[]>();
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    // Alpha is dropped; only red, green and blue enter the distances.
                    Color pixel = image.GetPixel(x, y);
                    pixels.Add(new double[] { pixel.R, pixel.G, pixel.B });
                }
            }
            return pixels;
        }
    }
}
