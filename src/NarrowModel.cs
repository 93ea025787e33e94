namespace Melvevan.WS.Algorithm
{
    /// <summary>
    /// Result of the narrowing analysis. The indices are cross-section layer numbers, and
    /// NarrowAnalysis leaves SectionAreas unset.
    /// </summary>
    public class NarrowModel
    { 
        /// <summary>
        /// 血管截面面积
        /// </summary>
        public float[] SectionAreas { get; set; }

        /// <summary>
        /// 最大狭窄
        /// </summary>
        public float NarrowValue { get; set; }

        /// <summary>
        /// 最大狭窄开始点
        /// </summary>
        public int NarrowBeginIndex { get; set; }
        /// <summary>
        /// 最大狭窄结束点
        /// </summary>
        public int NarrowEndIndex { get; set; }
        /// <summary>
        /// 最大狭窄位置
        /// </summary>
        public int NarrowIndex { get; set; }

        /// <summary>
        /// 最大狭窄内膜数据3D
        /// </summary>
        public byte[] VesselMarkSection { get; set; }
      

    }
}
