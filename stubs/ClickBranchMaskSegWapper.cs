// Plain stand-in for the native ClickBranchMaskSegWapper (click-to-label branches of a vessel mask);
// no clinical segmentation is attempted. The centre line marks, in each slice, the tubular-mask voxel
// nearest to that slice's mask centroid; a click labels the 6-connected component of the whole mask
// under it with the next label (1, 2, ...).
using System.Linq;

public unsafe class ClickBranchMaskSegWapper
{
    byte[] tubular;
    int w, h, d;
    byte* whole;
    byte[] labels;
    byte nextLabel;
    readonly Results results = new Results();

    public bool SetTubularMask(byte* m, int w, int h, int d, float sx, float sy, float sz)
    {
        tubular = StandIn.Copy(m, w * h * d);
        this.w = w; this.h = h; this.d = d;
        return StandIn.Voxels(tubular).Any();
    }

    public byte* GetCenterLine()
    {
        var line = new byte[tubular.Length];
        foreach (var s in StandIn.SliceCentroids(tubular, w, h))
            line[s.Voxels.OrderBy(i => (i % w - s.Cx) * (i % w - s.Cx) + (i / w % h - s.Cy) * (i / w % h - s.Cy)).First()] = 1;
        return results.Put("centerline", line);
    }

    /// <summary>Keeps the caller's pointer, which the caller keeps valid.</summary>
    public void SetWholeMask(byte* m) { whole = m; }

    public void AddPoint(int p)
    {
        labels = labels ?? new byte[w * h * d];
        var branch = StandIn.FloodFill(w, h, d, new[] { p }, j => whole[j] != 0);
        if (branch.Count == 0) return;
        nextLabel++;
        foreach (int i in branch) labels[i] = nextLabel;
    }

    public byte* GetWholeMaskLabel() { return results.Put("labels", labels); }

    public void Release()
    {
        results.Free();
        whole = null;
        labels = null;
        nextLabel = 0;
    }
}
