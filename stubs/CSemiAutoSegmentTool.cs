// Stands in for the native semi-automatic rib segmentation tool (CSemiAutoSegmentTool). A plain
// stand-in: it computes its outputs by the simple rules of its issue (a centroid line along the
// mask's longest axis, nearest-voxel reformats along the centre line); no clinical algorithm.
using System;
using System.Collections.Generic;
using System.Linq;

public unsafe class CSemiAutoSegmentTool
{
    readonly Results res = new Results();
    Volume vol;
    List<double[]> line = new List<double[]>();

    public void SetImage(short* p, int* dims, float* spacing)
    {
        vol = new Volume(p, dims[0], dims[1], dims[2], spacing[0], spacing[1], spacing[2]);
    }

    /// <summary>Along the axis of the longest bounding box side, the centroid of each coordinate's mask voxels.</summary>
    public float* CompteOneRib_CenterLine(byte* m, int* dims, float* spacing, int* n)
    {
        int w = dims[0], h = dims[1];
        var mm = StandIn.Copy(spacing, 3);
        var vox = StandIn.Voxels(StandIn.Copy(m, w * h * dims[2])).Select(i => new[] { i % w, i / w % h, i / (w * h) }).ToList();
        int axis = Enumerable.Range(0, 3).OrderByDescending(a => (vox.Max(v => v[a]) - vox.Min(v => v[a]) + 1) * mm[a]).First();
        var xyz = vox.GroupBy(v => v[axis]).OrderBy(g => g.Key)
            .SelectMany(g => Enumerable.Range(0, 3).Select(a => (float)g.Average(v => v[a]))).ToList();
        return res.Line("centerLine", xyz, n);
    }

    /// <summary>The stand-in keeps the line's own points, whatever the point distance dis.</summary>
    public bool SetCenterLine(float* l, int n, float dis)
    {
        line = StandIn.ToPoints(StandIn.Copy(l, 3 * n));
        return n >= 2;
    }

    int Size(int hint) { return hint > 0 ? hint : vol.W / 4; }

    static double[] Unit(float* v) { return StandIn.Unit(v[0], v[1], v[2]); }

    /// <summary>l layers from layer k0 of 5: layer k, row i, column j at P_i + (k - 2) zSpace v + (j - C/2) u.</summary>
    short* Cpr(string slot, float zSpace, float* view, float* column, int* c, int* r, int l, int k0)
    {
        double[] u = Unit(column), v = Unit(view);
        int cols = *c = Size(*c);
        *r = line.Count;
        return res.Put(slot, StandIn.Image(cols, line.Count, l,
            (k, i, j) => vol.Sample(StandIn.At(line[i], (k0 + k - 2) * zSpace, v, j - cols / 2, u))));
    }

    public short* GetOneRib_Multi5CPRData(float zSpace, float* view, float* column, int* c, int* r, int* l)
    {
        *l = 5;
        return Cpr("multi5", zSpace, view, column, c, r, 5, 0);
    }

    public short* GetOneRib_CprStrainghten(float* view, float* column, int* c, int* r)
    {
        return Cpr("straighten", 0, view, column, c, r, 1, 2);
    }

    /// <summary>Layer k: the plane at line point k spanned by u and v turned by theta degrees.</summary>
    public short* GetOneRib_CrossSection(float xs, float ys, float theta, float* view, float* column, int* c, int* r, int* l)
    {
        double[] u = Unit(column), v = Unit(view);
        double t = theta * Math.PI / 180, cos = Math.Cos(t), sin = Math.Sin(t);
        var u2 = StandIn.At(new double[3], cos, u, sin, v);
        var v2 = StandIn.At(new double[3], -sin, u, cos, v);
        int cols = *c = Size(*c), rows = *r = Size(*r);
        *l = line.Count;
        return res.Put("crossSection", StandIn.Image(cols, rows, line.Count,
            (k, i, j) => vol.Sample(StandIn.At(line[k], (j - cols / 2) * xs, u2, (i - rows / 2) * ys, v2))));
    }

    public void Dispose() { res.Free(); }
}
