// Stands in for the native stretched curved planar reformat wrapper (StretchedCprWapper). A plain
// stand-in: it computes its outputs by the simple rule of its issue (rows every rowSpacing mm along
// the centre line, nearest-voxel samples across it, optional max/mean blend); no clinical algorithm.
using System;
using System.Collections.Generic;
using System.Linq;

public unsafe class StretchedCprWapper
{
    public int m_CprColumns, m_CprRows, m_PathCprNums, m_PointCprNums;
    public short* m_ImageDataCpr;
    public float* m_CenterPathCpr, m_CenterPointCpr;

    readonly Results res = new Results();
    Volume vol;
    List<double[]> line, rows;
    double[] columnStep;
    int blendMode, pad;
    float thickness;

    public bool SetImageData(short* p, int w, int h, int d, float sx, float sy, float sz)
    {
        vol = new Volume(p, w, h, d, sx, sy, sz);
        return true;
    }

    public bool SetCenterLine(float* l, int n)
    {
        line = StandIn.ToPoints(StandIn.Copy(l, 3 * n));
        return true;
    }

    public void SetBlendMode(int m) { blendMode = m; }

    public void SetBlendThickness(float t) { thickness = t; }

    /// <summary>The stand-in's image spans the centre line alone, in either extend mode.</summary>
    public void SetExtendMode(bool f) { }

    /// <summary>Mode 1: the greatest, mode 2: the mean of the samples; any other mode has one sample.</summary>
    short Blend(IEnumerable<short> samples)
    {
        return blendMode == 1 ? samples.Max() : (short)Math.Round(samples.Average(s => (double)s));
    }

    public bool ComputeStretchedCpr(float[] view, float[] column, int* colsRoi, int* rowsRoi, float colSpacing, float rowSpacing, int pad)
    {
        this.pad = pad;
        var spacing = new double[] { vol.Sx, vol.Sy, vol.Sz };
        var mm = StandIn.Scale(line, spacing, true);
        var rowsMm = StandIn.Resample(mm, rowSpacing);
        rows = StandIn.Scale(rowsMm, spacing, false);
        columnStep = StandIn.Unit(column[0], column[1], column[2]).Select((x, a) => x * colSpacing / spacing[a]).ToArray();
        var v = StandIn.Unit(view[0], view[1], view[2]);
        int half = blendMode == 1 || blendMode == 2 ? (int)(thickness / 2) : 0;
        m_CprColumns = *colsRoi = 2 * pad + 1;
        m_CprRows = *rowsRoi = m_PathCprNums = rows.Count;
        m_ImageDataCpr = res.Put("image", StandIn.Image(m_CprColumns, m_CprRows, 1, (k, i, j) =>
            Blend(Enumerable.Range(-half, 2 * half + 1).Select(t => vol.Sample(StandIn.At(rows[i], j - pad, columnStep, t, v))))));
        m_CenterPathCpr = res.Put("path", Enumerable.Range(0, m_CprRows).Select(i => i * rowSpacing).ToArray());
        m_PointCprNums = line.Count;
        var nearest = mm.Select(p => (float)Enumerable.Range(0, rowsMm.Count).OrderBy(i => StandIn.Dist(p, rowsMm[i])).First());
        m_CenterPointCpr = res.Put("points", Enumerable.Repeat((float)pad, line.Count).Concat(nearest).ToArray());
        return m_CprRows >= 2;
    }

    public short* GetCPRRoi(int* c, int* r)
    {
        *c = m_CprColumns;
        *r = m_CprRows;
        return m_ImageDataCpr;
    }

    public void GetPoint3DFrom2D(float[] p2, float[] p3)
    {
        var p = StandIn.At(rows[(int)Math.Round(p2[1])], p2[0] - pad, columnStep);
        for (int a = 0; a < 3; a++) p3[a] = (float)p[a];
    }

    public int GetPointIndexPathCpr(int i) { return (int)m_CenterPointCpr[m_PointCprNums + i]; }

    public void Release() { res.Free(); }
}
