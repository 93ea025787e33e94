namespace Melvevan.WS.Algorithm
{
    /// <summary>
    /// 狭窄区域参数模型
    /// </summary>
    public class NarrowModel
    {
        /// <summary>
        /// 狭窄面占比小数点形式
        /// </summary>
        public float NarrowValue { get; set; }

        /// <summary>
        /// 狭窄区域起始index
        /// </summary>
        public int NarrowBeginIndex { get; set; }

        /// <summary>
        /// 狭窄区域终止index
        /// </summary>
        public int NarrowEndIndex { get; set; }

        /// <summary>
        /// 狭窄点index
        /// </summary>
        public int NarrowIndex { get; set; }

        /// <summary>
        /// 狭窄点切面血管mask
        /// </summary>
        public byte[] VesselMarkSection { get; internal set; }
    }
}
