/*
 * Holds the geometry of one vessel cross-section as filled by
 * CoronaryAnalysisAlgo.GetSelectedSectionInfo. This covers the contour point count and flat
 * contour coordinates, the long and short axis lengths, and both endpoints of each axis as WPF
 * Points.
 */
using System.Windows;

namespace Melvevan.WS.Algorithm
{
    public class SelectedSectionModel
    {
        /// <summary>
        /// 轮廓点数量
        /// </summary>
        public int ConterPointNums { get; set; }
        public short[] ConterPointsImageData { get; set; }
        /// <summary>
        /// 长轴长度
        /// </summary>
        public float LongAxisLength { get; set; }
        /// <summary>
        /// 短轴长度
        /// </summary>
        public float ShortAxisLength { get; set; }

        public Point LongAxisPoint1 { get; set; }

        public Point LongAxisPoint2 { get; set; }

        public Point ShortAxisPoint1 { get; set; }

        public Point ShortAxisPoint2 { get; set; }
        /// <summary>
        /// 轮廓坐标点
        /// </summary>
        public float[] ContourPoints { get; set; }

    }
}
