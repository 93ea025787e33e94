// Stands in for the native vessel-analysis wrappers VesselHeadAnalysisWapper,
// VesselLimbsAnalysisWapper and VesselAbdomenAnalysisWapper (one shared base here). A plain stand-in,
// not a clinical algorithm: it computes its outputs by the simple rules of its issue: bone mark =
// dense voxels, vessel mark = contrast voxels (or a flood fill over them from a seed), centre lines =
// centroid lines of the vessel mark, pair lines = voxel lines (shared rules in StandIn.cs).
using System;
using System.Collections.Generic;
using System.Linq;

public unsafe class VesselAnalysisWapperBase
{
    protected Volume Img;
    protected byte[] Bone, Vessel;
    byte* bone, vessel;
    readonly Results marks = new Results(), lineBuffers = new Results(), pair = new Results();
    readonly Dictionary<string, (IntPtr p, int n)> lines = new Dictionary<string, (IntPtr p, int n)>();
    int unnamed;

    /// <summary>Copies the volume; the marks start empty and the lines are dropped.</summary>
    public bool SetImageData(short* p, int w, int h, int d, float sx, float sy, float sz)
    {
        Img = new Volume(p, w, h, d, sx, sy, sz);
        SetBone(new byte[Img.V.Length]);
        SetVessel(new byte[Img.V.Length]);
        ClearLines();
        return Img.V.Length > 0;
    }

    /// <summary>Each mark is kept with its unmanaged copy; returns whether it has a voxel.</summary>
    protected bool SetBone(byte[] m) { Bone = m; bone = marks.Put("bone", m); return StandIn.Voxels(m).Any(); }
    protected bool SetVessel(byte[] m) { Vessel = m; vessel = marks.Put("vessel", m); return StandIn.Voxels(m).Any(); }

    public virtual bool ComputeBoneMarkAuto() { return SetBone(StandIn.Mask(Img.V, StandIn.IsDense)); }
    public bool ComputeVesselMarkAuto() { return SetVessel(StandIn.Mask(Img.V, StandIn.IsContrast)); }
    public byte* GetBoneMark() { return bone; }
    public byte* GetVesselMark() { return vessel; }

    /// <summary>Vessel mark = flood fill from pos over contrast voxels; false when pos is not one.</summary>
    public bool ComputeVesselMarkSelectPos(int pos)
    {
        var m = new byte[Img.V.Length];
        foreach (int i in StandIn.FloodFill(Img.W, Img.H, Img.D, new[] { pos }, j => StandIn.IsContrast(Img.V[j]))) m[i] = 1;
        return SetVessel(m);
    }

    /// <summary>Named lines in x bands: left x &lt; W/3, aorta W/3 &lt;= x &lt; 2W/3, right x &gt;= 2W/3.</summary>
    public bool ComputeCenterLine()
    {
        int w = Img.W;
        return ComputeLines(Vessel, ("left", (x, y) => 3 * x < w), ("aorta", (x, y) => 3 * x >= w && 3 * x < 2 * w), ("right", (x, y) => 3 * x >= 2 * w));
    }

    /// <summary>
    /// Unnamed lines: the centroid line of each component of the mask spanning two slices or more,
    /// largest first; named lines: the centroid line of the mask voxels inside each x/y box.
    /// Returns whether any line was found.
    /// </summary>
    protected bool ComputeLines(byte[] mask, params (string name, Func<int, int, bool> inBox)[] named)
    {
        ClearLines();
        int w = Img.W, h = Img.H;
        foreach (var c in StandIn.Components(mask, w, h, Img.D))
            if (c.Select(i => i / (w * h)).Distinct().Count() > 1) AddLine("unnamed" + unnamed++, StandIn.CentroidLine(c, w, h));
        foreach (var (name, inBox) in named)
            AddLine(name, StandIn.CentroidLine(StandIn.Voxels(mask).Where(i => inBox(i % w, i / w % h)), w, h));
        return lines.Values.Any(l => l.n > 0);
    }

    void AddLine(string name, List<float> xyz) { int n; lines[name] = ((IntPtr)lineBuffers.Line(name, xyz, &n), n); }
    void ClearLines() { lineBuffers.Free(); lines.Clear(); unnamed = 0; }

    /// <summary>A computed line and its point count (null and 0 when empty).</summary>
    protected float* Line(string name, int* n) { lines.TryGetValue(name, out var l); *n = l.n; return (float*)l.p; }

    public int GetUnnamedLineNums() { return unnamed; }
    public float* GetSelectLine(int i, int* n) { return Line("unnamed" + i, n); }
    public float* GetAortaLine(int* n) { return Line("aorta", n); }
    public float* GetLeftLine(int* n) { return Line("left", n); }
    public float* GetRightLine(int* n) { return Line("right", n); }

    /// <summary>The voxel line between two flat indices as x, y, z floats.</summary>
    public float* GetPairLine(int begin, int end, int* n)
    {
        return pair.Line("line", StandIn.Points(StandIn.VoxelLine(Img.W, Img.H, begin, end), Img.W, Img.H), n);
    }

    /// <summary>The flat indices of the same voxel line.</summary>
    public int* GetPairLineVesselMark(int begin, int end, int* n)
    {
        var line = StandIn.VoxelLine(Img.W, Img.H, begin, end);
        *n = line.Count;
        return pair.Put("mark", line.ToArray());
    }

    public virtual void Release()
    {
        marks.Free(); pair.Free(); ClearLines();
        bone = vessel = null;
        Bone = Vessel = null;
        Img = null;
    }

    public void Dispose() { Release(); }
}

public class VesselHeadAnalysisWapper : VesselAnalysisWapperBase { }
public class VesselLimbsAnalysisWapper : VesselAnalysisWapperBase { }
public class VesselAbdomenAnalysisWapper : VesselAnalysisWapperBase { }
