// Stands in for the native curve subdivision wrapper (SubdivideCurveWapper). Unlike the plain
// stand-ins it does the wrapper's real work, by the rule of its issue: the points in mm, smoothed by
// three-point moving averages with the ends fixed, then resampled every `dis` mm along the curve.
using System.Linq;

public class SubdivideCurveWapper
{
    public int m_PointNumsSubdivid;
    public float[] m_ColumnArraySubdivide, m_RowArraySubdivide, m_LayerArraySubdivide;

    public void ComputeSubdivideCurve3D(float[] c, float[] r, float[] l, float sx, float sy, float sz, int n, float dis, int smooth)
    {
        var spacing = new double[] { sx, sy, sz };
        var p = StandIn.Scale(Enumerable.Range(0, n).Select(i => new double[] { c[i], r[i], l[i] }), spacing, true);
        for (int pass = 0; pass < smooth; pass++)
            p = p.Select((q, i) => i == 0 || i == n - 1 ? q : q.Select((x, a) => (p[i - 1][a] + x + p[i + 1][a]) / 3).ToArray()).ToList();
        var points = StandIn.Resample(p, dis);
        if (StandIn.Dist(points[points.Count - 1], p[n - 1]) > 1e-6) points.Add(p[n - 1]);
        var voxels = StandIn.Scale(points, spacing, false);
        m_PointNumsSubdivid = voxels.Count;
        m_ColumnArraySubdivide = voxels.Select(q => (float)q[0]).ToArray();
        m_RowArraySubdivide = voxels.Select(q => (float)q[1]).ToArray();
        m_LayerArraySubdivide = voxels.Select(q => (float)q[2]).ToArray();
    }
}
