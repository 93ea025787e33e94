using System.Windows;

namespace Melvevan.WS.Algorithm
{
    /// <summary>
    /// Measurements of one selected vessel cross-section.
    /// </summary>
    public class SelectedSectionModel
    {
        public int ConterPointNums { get; set; }
        public short[] ConterPointsImageData { get; set; }
        /// <summary>
        /// Flat array of contour point coordinates; ConterPointNums holds the point count.
        /// </summary>
        public float[] ContourPoints { get; set; }
        public float LongAxisLength { get; set; }
        public float ShortAxisLength { get; set; }
        public Point LongAxisPoint1 { get; set; }
        public Point LongAxisPoint2 { get; set; }
        public Point ShortAxisPoint1 { get; set; }
        public Point ShortAxisPoint2 { get; set; }
    }
}
