// Plain stand-in for the native VesselCardiacAnalysisWapper (heart masks and coronary centre lines);
// no clinical algorithm. The masks are HU windows, the three coronary lines are centroid lines of the
// given mask in three x/y boxes, and pair lines and tracing are voxel lines.
using System;
using System.Collections.Generic;
using System.Linq;

public unsafe class VesselCardiacAnalysisWapper
{
    static readonly string[] Branches = { "RCA", "LAD", "LCX" };
    Volume vol;
    byte* heart, cardiac;
    readonly float*[] lines = new float*[3];
    readonly int[] points = new int[3];
    readonly List<int> path = new List<int>();
    readonly Stack<int> steps = new Stack<int>();
    readonly Results results = new Results();

    public bool SetImageData(short* p, int w, int h, int d, float sx, float sy, float sz)
    {
        vol = new Volume(p, w, h, d, sx, sy, sz);
        return true;
    }

    /// <summary>Heart mask: soft or contrast voxels (0 <= v < 500).</summary>
    public bool ComputeHeartMask() { return Compute("heart", v => StandIn.IsSoft(v) || StandIn.IsContrast(v), out heart); }
    public byte* GetHeartMask() { return heart; }

    /// <summary>Cardiac mask: contrast voxels.</summary>
    public bool ComputeCardiacMask() { return Compute("cardiac", StandIn.IsContrast, out cardiac); }
    public byte* GetCardiacMask() { return cardiac; }

    bool Compute(string slot, Func<int, bool> rule, out byte* mask)
    {
        var m = StandIn.Mask(vol.V, rule);
        mask = results.Put(slot, m);
        return StandIn.Voxels(m).Any();
    }

    /// <summary>
    /// Centroid lines of the mask: RCA in x < W/2; LAD in x >= W/2, y < H/2; LCX in x >= W/2, y >= H/2.
    /// </summary>
    public bool ComputeCenterLine(byte* mask)
    {
        int w = vol.W, h = vol.H;
        var voxels = StandIn.Voxels(StandIn.Copy(mask, vol.V.Length)).ToList();
        for (int b = 0; b < 3; b++)
        {
            var line = StandIn.CentroidLine(voxels.Where(i => (i % w < w / 2 ? 0 : i / w % h < h / 2 ? 1 : 2) == b), w, h);
            fixed (int* n = &points[b]) lines[b] = results.Line(Branches[b], line, n);
        }
        return points.Any(n => n >= 2);
    }

    public float* GetRCA(int* n) { return Line(0, n); }
    public float* GetLAD(int* n) { return Line(1, n); }
    public float* GetLCX(int* n) { return Line(2, n); }

    float* Line(int b, int* n)
    {
        *n = points[b];
        return lines[b];
    }

    /// <summary>The centre lines hold one point a slice, so neighbouring points lie the z spacing apart.</summary>
    public double GetPointBetweenDis() { return vol.Sz; }

    public float* GetPairLine(int b, int e, int* n)
    {
        return results.Line("pair", StandIn.Points(StandIn.VoxelLine(vol.W, vol.H, b, e), vol.W, vol.H), n);
    }

    public void SetTracingInitial()
    {
        path.Clear();
        steps.Clear();
    }

    /// <summary>Starts the path at pos, or appends the voxel line from its last point to pos.</summary>
    public float* AddTracingPos(int pos, int* n)
    {
        var step = path.Count == 0 ? new List<int> { pos } : StandIn.VoxelLine(vol.W, vol.H, path.Last(), pos).Skip(1).ToList();
        path.AddRange(step);
        steps.Push(step.Count);
        return Traced(n);
    }

    /// <summary>Removes what the last AddTracingPos added.</summary>
    public float* TracingBack(int* n)
    {
        int k = steps.Count > 0 ? steps.Pop() : 0;
        path.RemoveRange(path.Count - k, k);
        return Traced(n);
    }

    float* Traced(int* n) { return results.Line("trace", StandIn.Points(path, vol.W, vol.H), n); }

    public void Release()
    {
        results.Free();
        heart = cardiac = null;
        Array.Clear(lines, 0, 3);
        Array.Clear(points, 0, 3);
        SetTracingInitial();
        vol = null;
    }
}
