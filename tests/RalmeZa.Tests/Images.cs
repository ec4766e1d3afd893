namespace RalmeZa.Tests
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    public static class Images
    {
        // a small PNG of one colour, or of two halves
        public static byte[] Png(Color color, Color? rightHalf = null)
        {
            using (var image = new Bitmap(8, 8))
            using (var stream = new MemoryStream())
            {
                for (int x = 0; x < 8; x++)
                {
                    for (int y = 0; y < 8; y++)
                    {
                        image.SetPixel(x, y, x < 4 ? color : rightHalf ?? color);
                    }
                }
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
