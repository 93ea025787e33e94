// Stands in for the native spine analysis wrapper (SpineAnalysisWapper). A plain stand-in: it computes
// its outputs by the simple rules of its issue (dense voxels as the mask, discs at slices of locally
// smallest mask area, centroid lines, nearest-voxel reformats); no clinical algorithm.
using System;
using System.Collections.Generic;
using System.Linq;

public unsafe class SpineAnalysisWapper
{
    static readonly double[] X = { 1, 0, 0 }, Y = { 0, 1, 0 };
    readonly Results res = new Results();
    Volume vol;
    byte[] mask;
    List<int> discs;
    List<double[]> line = new List<double[]>(), centres = new List<double[]>();
    int cprNums, sectionNums, cols;
    float cprInterval, sectionSpacing;
    byte* maskOut, namesOut;
    float* lineOut;
    short* cprOut, sectionOut;

    public bool SetImageData(short* p, int w, int h, int d, float sx, float sy, float sz)
    {
        vol = new Volume(p, w, h, d, sx, sy, sz);
        cols = Math.Max(1, w / 4);
        mask = null;
        return true;
    }

    int Z(int i) { return i / (vol.W * vol.H); }

    /// <summary>The number of discs below slice z: the vertebra index of a slice that is no disc.</summary>
    int Below(int z) { return discs.Count(d => d < z); }

    /// <summary>The mask; discs: the slices whose mask area is below both neighbours'.</summary>
    byte[] Bone()
    {
        if (mask != null) return mask;
        mask = StandIn.Mask(vol.V, StandIn.IsDense);
        var area = new int[vol.D];
        foreach (int i in StandIn.Voxels(mask)) area[Z(i)]++;
        discs = Enumerable.Range(1, Math.Max(0, vol.D - 2)).Where(z => area[z] < area[z - 1] && area[z] < area[z + 1]).ToList();
        return mask;
    }

    public bool ComputeSpineMask()
    {
        maskOut = res.Put("mask", Bone());
        return StandIn.Voxels(mask).Any();
    }

    public byte* GetSpineMask() { return maskOut; }

    bool CenterLine(Func<int, bool> slice)
    {
        var xyz = StandIn.CentroidLine(StandIn.Voxels(Bone()).Where(i => slice(Z(i))), vol.W, vol.H);
        line = StandIn.ToPoints(xyz);
        lineOut = res.Put("line", xyz.ToArray());
        return line.Count > 0;
    }

    public bool ComputeSpineCenterLine() { return CenterLine(z => true); }

    public bool ComputeSpineCenterLine(int index) { return CenterLine(z => !discs.Contains(z) && Below(z) == index); }

    public float* GetSpineCenterLine(int* n, float* space)
    {
        *n = line.Count;
        *space = vol.Sz;
        return lineOut;
    }

    public int* GetSpineBetweenCenter(int* n)
    {
        var xyz = StandIn.CentroidLine(StandIn.Voxels(Bone()).Where(i => discs.Contains(Z(i))), vol.W, vol.H);
        *n = xyz.Count / 3;
        return res.Put("discs", xyz.Select(f => (int)Math.Round(f)).ToArray());
    }

    /// <summary>Each mask voxel in slices z0..z1 gets 1 + the number of discs below its slice.</summary>
    bool Name(int z0, int z1)
    {
        var names = new byte[Bone().Length];
        foreach (int i in StandIn.Voxels(mask))
            if (Z(i) >= z0 && Z(i) <= z1) names[i] = (byte)(1 + Below(Z(i)));
        namesOut = res.Put("names", names);
        return names.Any(b => b != 0);
    }

    public bool ComputeSpineName() { return Name(0, vol.D); }

    public bool ComputeSpineName(float* l, int n)
    {
        var z = Enumerable.Range(0, n).Select(i => (int)Math.Round(l[3 * i + 2])).ToList();
        return Name(z.Min(), z.Max());
    }

    public byte* GetSpineName() { return namesOut; }

    public void SetCprNums(int n) { cprNums = n; }

    public void SetCprPixelInterval(float f) { cprInterval = f; }

    /// <summary>Image k, row i, column j: point i + (j - C/2) f / sx along k * 180 / n degrees.</summary>
    public bool ComputeCprData()
    {
        var img = StandIn.Image(cols, line.Count, cprNums, (k, i, j) =>
        {
            double a = k * Math.PI / cprNums;
            return vol.Sample(StandIn.At(line[i], (j - cols / 2) * cprInterval / vol.Sx, new[] { Math.Cos(a), Math.Sin(a), 0 }));
        });
        cprOut = res.Put("cpr", img);
        return cprOut != null;
    }

    public short* GetCprData(int* x, int* y, int* z, float* sx, float* sy, float* sz)
    {
        *x = cols; *y = line.Count; *z = cprNums;
        *sx = cprInterval; *sy = vol.Sz; *sz = 1;
        return cprOut;
    }

    public void SetSectionImageNums(int n) { sectionNums = n; }

    public void SetSectionSpacing(float f) { sectionSpacing = f; }

    /// <summary>C x C axial patches on the line points that lie f mm apart along it from the first.</summary>
    public bool ComputeSectionData()
    {
        var mm = StandIn.Scale(line, new double[] { vol.Sx, vol.Sy, vol.Sz }, true);
        centres = new List<double[]>();
        double run = 0;
        for (int i = 0; i < line.Count && centres.Count < sectionNums; i++)
        {
            if (i > 0) run += StandIn.Dist(mm[i - 1], mm[i]);
            if (i == 0 || run >= sectionSpacing - 1e-6) { centres.Add(line[i]); run = 0; }
        }
        sectionOut = res.Put("sections", StandIn.Image(cols, cols, centres.Count,
            (k, i, j) => vol.Sample(StandIn.At(centres[k], j - cols / 2, X, i - cols / 2, Y))));
        return sectionOut != null;
    }

    public short* GetSectionData(int* x, int* y, int* z, float* sx, float* sy, float* sz)
    {
        *x = cols; *y = cols; *z = centres.Count;
        *sx = vol.Sx; *sy = vol.Sy; *sz = sectionSpacing;
        return sectionOut;
    }

    /// <summary>For each section patch, the x, y, z points of its centre row.</summary>
    public float* GetSectionLine(int* lines, int* points, float* spacing)
    {
        *lines = centres.Count; *points = cols; *spacing = vol.Sx;
        return res.Put("sectionLines", centres.SelectMany(c => Enumerable.Range(0, cols)
            .SelectMany(j => StandIn.At(c, j - cols / 2, X))).Select(f => (float)f).ToArray());
    }

    public void Release() { res.Free(); }
}
