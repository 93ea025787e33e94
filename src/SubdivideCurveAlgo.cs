/*
 * Resamples a 3D polyline through a native subdivision wrapper and returns the subdivided
 * coordinates. The input is three parallel column, row and layer arrays plus three spacing values.
 * Point distance defaults to 1 and the smoothing count to 3. The results are read from wrapper
 * fields into a SubdividCurveModel3D right after the computation.
 */
using Melvevan.WS.Renderer;
using System.Windows.Media.Media3D;

namespace Melvevan.WS.Algorithm
{
    public class SubdivideCurveAlgo
    {
        private SubdivideCurveWapper subdivideCurveWapper;

        public SubdivideCurveAlgo()
        {
            this.subdivideCurveWapper = new SubdivideCurveWapper();
        }
        public SubdividCurveModel3D ComputeSubdivideCurve3D(float[] pointColumnArry, float[] pointRowArry, float[] pointLayerArry, float[] spacing, int curvePointNums, float pointDisBetween = 1f, int smoothNums = 3)
        {
            this.subdivideCurveWapper.ComputeSubdivideCurve3D(pointColumnArry, pointRowArry, pointLayerArry, spacing[0], spacing[1], spacing[2],curvePointNums,pointDisBetween,smoothNums);
            // The output arrays are assigned from the wrapper's fields without an explicit copy
            // here, and only spacing[0] to spacing[2] are used.
            return new SubdividCurveModel3D()
            {
                CurvePointNumsSubdivid = this.subdivideCurveWapper.m_PointNumsSubdivid,
                PointColumnArraySubdivide = this.subdivideCurveWapper.m_ColumnArraySubdivide,
                PointRowArraySubdivide = this.subdivideCurveWapper.m_RowArraySubdivide,
                PointLayerArraySubdivide = this.subdivideCurveWapper.m_LayerArraySubdivide
            };
        }
    }
    public class SubdividCurveModel3D
    {
        public float[] PointColumnArraySubdivide { get; set; }
        public float[] PointRowArraySubdivide { get; set; }
        public float[] PointLayerArraySubdivide { get; set; }
        public int CurvePointNumsSubdivid { get; set; }

    }
}
