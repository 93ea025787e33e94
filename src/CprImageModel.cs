/*
 * Carries one stretched CPR result from StretchedCprAlgo.ComputeCpr: Col×Row pixels, the
 * centerline path values, and the centerline's 2D points with their counts.
 */
using System;


namespace Melvevan.WS.Algorithm
{
    public class CprImageModel
    {
        public Int16[] CprImageData { get; set; }
        public int Col { get; set; }
        public int Row { get; set; }
        public float[] CenterLinePath { get; set; }
        public int CprPathNums { get; set; }

        public float[] CenterLinePoints { get; set; }
        public int CprPointsNum { get; set; }
    }
}
