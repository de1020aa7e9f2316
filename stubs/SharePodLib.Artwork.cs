// Stand-in for SharePodLib.Parsers.Artwork (the iPod library's track images): IPodImageFormat, one stored image of
// a track with its size. A plain stand-in written from the callers: the image is a PNG file of the iPod stand-in's
// folder (iPod_Control/Artwork/<track id>.png).
using System.Drawing;
using System.IO;

namespace SharePodLib.Parsers.Artwork
{
    public class IPodImageFormat
    {
        private readonly string pPath;
        private readonly int pHeight;

        internal IPodImageFormat(string path)
        {
            pPath = path;
            using (Image image = LoadFromFile())
            {
                pHeight = image.Height;
            }
        }

        public int Height { get { return pHeight; } }

        /// <summary>The image, read into memory (the file stays free).</summary>
        public Image LoadFromFile()
        {
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(pPath)))
            using (Image image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }
    }
}
