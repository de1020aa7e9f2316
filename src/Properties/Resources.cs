/*
 * Serves every icon and bitmap the program asks for as a freshly built, empty image: icon
 * properties call BlankIcon, which writes a one-image .ico file into memory and loads it, and
 * bitmap properties construct a Bitmap of Size by Size, except Splash. Nothing is loaded from
 * files or embedded resources, and nothing is cached. Each returned Icon or Bitmap holds its own
 * GDI+ handle and belongs to whoever read the property, so disposing one does not affect the
 * images that other reads returned.
 */
using System.Drawing;
using System.IO;

namespace MusicManager.Properties
{
    /// <summary>
    /// The images and icons the program shows. The original art is not in the sources: each is a blank
    /// (transparent) 16x16 placeholder of the type the code uses, made in code; a new object on each call.
    /// </summary>
    internal class Resources
    {
        #region Icons

        /// <summary>
        /// Every icon property goes through BlankIcon, so each read writes and parses a new .ico
        /// stream; code that reads one in a loop pays that cost every time.
        /// </summary>
        internal static Icon Accept { get { return BlankIcon(); } }
        internal static Icon AddToFavorites { get { return BlankIcon(); } }
        internal static Icon AllowToPlay { get { return BlankIcon(); } }
        internal static Icon BulbOff { get { return BlankIcon(); } }
        internal static Icon BulbOn { get { return BlankIcon(); } }
        internal static Icon Burn { get { return BlankIcon(); } }
        internal static Icon Cancel { get { return BlankIcon(); } }
        internal static Icon Configure { get { return BlankIcon(); } }
        internal static Icon CreatePlaylist { get { return BlankIcon(); } }
        internal static Icon Customize { get { return BlankIcon(); } }
        internal static Icon Cut { get { return BlankIcon(); } }
        internal static Icon Delete { get { return BlankIcon(); } }
        internal static Icon DontAllowToPlay { get { return BlankIcon(); } }
        internal static Icon Edit { get { return BlankIcon(); } }
        internal static Icon EditTags { get { return BlankIcon(); } }
        internal static Icon Eject { get { return BlankIcon(); } }
        internal static Icon Exit { get { return BlankIcon(); } }
        internal static Icon FindDuplicates { get { return BlankIcon(); } }
        internal static Icon FinishCurrentAndStop { get { return BlankIcon(); } }
        internal static Icon iPodAddTracks { get { return BlankIcon(); } }
        internal static Icon iPodFolderWhite { get { return BlankIcon(); } }
        internal static Icon iPodRed { get { return BlankIcon(); } }
        internal static Icon iPodRedMsg { get { return BlankIcon(); } }
        internal static Icon Locate { get { return BlankIcon(); } }
        internal static Icon Messages { get { return BlankIcon(); } }
        internal static Icon NotifyIcon { get { return BlankIcon(); } }
        internal static Icon Play { get { return BlankIcon(); } }
        internal static Icon Record { get { return BlankIcon(); } }
        internal static Icon Remove { get { return BlankIcon(); } }
        internal static Icon Restart { get { return BlankIcon(); } }
        internal static Icon Restore { get { return BlankIcon(); } }
        internal static Icon Rip { get { return BlankIcon(); } }
        internal static Icon ServerBlack { get { return BlankIcon(); } }
        #endregion

        #region Bitmaps

        /// <summary>
        /// new Bitmap(width, height) gives a 32 bpp ARGB image.
        /// </summary>
        internal static Bitmap Bug { get { return new Bitmap(Size, Size); } }
        internal static Bitmap CustomizeImage { get { return new Bitmap(Size, Size); } }
        internal static Bitmap Info { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerFullScreenDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerFullScreenHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerFullScreenNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerFullScreenPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerMaxVolumeDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerMaxVolumeHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerMaxVolumeNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerMuteDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerMuteHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerMuteNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerNextDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerNextHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerNextNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerNextPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerOffDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerOffHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerOffNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerOffPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPauseDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPauseHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPauseNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPausePressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayFavoriteDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayFavoriteHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayFavoriteNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayFavoritePressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayIPodDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayIPodHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayIPodNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayIPodPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayPCDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayPCHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayPCNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayPCPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayRadioDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayRadioHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayRadioNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPlayRadioPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPreviousDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPreviousHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPreviousNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerPreviousPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerSaveRadioTrackDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerSaveRadioTrackHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerSaveRadioTrackNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerSaveRadioTrackPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerShuffleDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerShuffleHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerShuffleHoverPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerShuffleNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerShuffleNormalPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerThumbdownDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerThumbdownHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerThumbdownNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiniPlayerThumbdownPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap OpenFolderDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap OpenFolderHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap OpenFolderNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap OpenFolderPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap SideDot { get { return new Bitmap(Size, Size); } }
        internal static Bitmap EmptyDot { get { return new Bitmap(Size, Size); } }
        internal static Bitmap EmptyMiddleDot { get { return new Bitmap(Size, Size); } }
        internal static Bitmap MiddleDot { get { return new Bitmap(Size, Size); } }
        /// <summary>
        /// Splash is the only image whose size does not follow Size.
        /// </summary>
        internal static Bitmap Splash { get { return new Bitmap(400, 240); } }
        internal static Bitmap SmallStepBackDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap SmallStepBackHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap SmallStepBackNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap SmallStepBackPressed { get { return new Bitmap(Size, Size); } }
        internal static Bitmap SmallStepForwardDisabled { get { return new Bitmap(Size, Size); } }
        internal static Bitmap SmallStepForwardHover { get { return new Bitmap(Size, Size); } }
        internal static Bitmap SmallStepForwardNormal { get { return new Bitmap(Size, Size); } }
        internal static Bitmap SmallStepForwardPressed { get { return new Bitmap(Size, Size); } }
        #endregion

        #region Placeholders

        /// <summary>
        /// Size sets both the icon and the bitmap dimensions. The .ico entry stores it in one byte
        /// each for width and height, so it must stay between 1 and 255. maskBytes = Size * 4
        /// matches the padded mask only while each mask row (Size bits rounded up to 4 bytes) is
        /// exactly 4 bytes, which holds for Size up to 32.
        /// </summary>
        private const int Size = 16;

        /// <summary>
        /// A transparent 16x16 icon: an .ico file of one 32 bit image, written in memory.
        /// </summary>
        private static Icon BlankIcon()
        {
            // With Size 16: pixelBytes = 16 * 16 * 4 = 1024, at four bytes per 32-bit pixel.
            // maskBytes = 16 rows * 4 bytes = 64, since each 16-bit AND-mask row is padded to a
            // 4-byte boundary. imageBytes = 40 + 1024 + 64 = 1128, the header plus data size that
            // the directory entry reports.
            const int pixelBytes = Size * Size * 4, maskBytes = Size * 4, imageBytes = 40 + pixelBytes + maskBytes;
            MemoryStream ico = new MemoryStream();
            // BinaryWriter writes little-endian, the byte order the .ico format uses.
            BinaryWriter w = new BinaryWriter(ico);
            // The 6-byte ICONDIR holds reserved 0, type 1 (icon rather than cursor) and an image
            // count of 1.
            w.Write((short)0); w.Write((short)1); w.Write((short)1);                     //ICONDIR: icon, one image
            // The colour count is 0 because a 32 bpp image has no colour table; the next byte is
            // reserved.
            w.Write((byte)Size); w.Write((byte)Size); w.Write((byte)0); w.Write((byte)0); //ICONDIRENTRY: size, no palette
            // The rest of the 16-byte entry holds 1 plane, 32 bits per pixel, the image's byte
            // count (1128) and its offset, 22: the 6-byte ICONDIR plus this single 16-byte entry.
            // A second image would change that offset.
            w.Write((short)1); w.Write((short)32); w.Write(imageBytes); w.Write(6 + 16);
            // Header size 40, width 16 and height 32: an icon's bitmap height counts the colour
            // rows and the AND-mask rows together, so it is twice the icon's height.
            w.Write(40); w.Write(Size); w.Write(Size * 2); w.Write((short)1); w.Write((short)32); //BITMAPINFOHEADER
            // Compression 0 (uncompressed), image size 1088 (1024 + 64), then zero resolutions and
            // zero colour counts.
            w.Write(0); w.Write(pixelBytes + maskBytes); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            // One zeroed buffer fills both parts in the order the header gives, 1024 colour bytes
            // then 64 mask bytes. The whole stream comes to 22 + 1128 = 1150 bytes.
            w.Write(new byte[pixelBytes + maskBytes]);                                     //transparent pixels, empty mask
            w.Flush();
            // Rewinds because Icon reads from the stream's current position, which after the
            // writes is the end.
            ico.Position = 0;
            return new Icon(ico);
        }

        #endregion
    }
}
