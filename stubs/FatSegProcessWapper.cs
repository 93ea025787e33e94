// Stands in for the native fat segmentation wrapper (FatSegProcessWapper). A plain stand-in, no
// clinical algorithm: fat is the fat HU window (or the range SetFatHu gives); in each row of a
// 512x512 slice, the first fat run met walking inward from each end of the row's body voxels is
// subcutaneous, every other fat voxel of the row is visceral. Statistics are over the HU values.
using System;
using System.Collections.Generic;
using System.Linq;

public unsafe class FatSegProcessWapper
{
    const int N = 512; // the slice size the caller fixes
    int low = StandIn.FatLow, high = StandIn.FatHigh, start, end;
    readonly Dictionary<string, List<int>> groups = new Dictionary<string, List<int>>();
    List<int> subHu, visHu;

    public void SetFatHu(int lo, int hi) { low = lo; high = hi; }

    public bool SetLayers(int s, int e) { start = s; end = e; return s <= e; }

    public bool FatSplit1S(short* p, ushort* sub, ushort* vis, int* subNum, int* visNum)
    {
        Split(p, 1, 0, 0, sub, vis, subNum, visNum, i => true);
        return true;
    }

    public bool FatSplitImageData(short* p, int layers, ushort* sub, ushort* vis, int* S, int* Z)
    {
        bool ok = Split(p, layers, start, end, sub, vis, S, Z, i => true);
        groups["sub"] = subHu; groups["vis"] = visHu; groups["all"] = subHu.Concat(visHu).ToList();
        return ok;
    }

    public bool FatSplitPieChart(short* p, int layers, ushort* m1, int s, ushort* m2, int e, ushort* sub, ushort* vis, int* S, int* Z)
    {
        ushort[] a = StandIn.Copy(m1, N * N), b = StandIn.Copy(m2, N * N);
        bool ok = Split(p, layers, s, e, sub, vis, S, Z, i => a[i % (N * N)] != 0 || b[i % (N * N)] != 0);
        groups["pieSub"] = subHu; groups["pieVis"] = visHu;
        return ok;
    }

    public bool FatSplitPieChart(short* p, int layers, ushort* m3, ushort* sub, ushort* vis, int* S, int* Z)
    {
        ushort[] m = StandIn.Copy(m3, N * N * layers);
        bool ok = Split(p, layers, 0, layers - 1, sub, vis, S, Z, i => m[i] != 0);
        groups["pieSub"] = subHu; groups["pieVis"] = visHu; groups["all"] = subHu.Concat(visHu).ToList();
        return ok;
    }

    public bool GetSubcutaneousStasticalParameters(int* max, int* min, int* mean, float* sd) { return Stats("sub", max, min, mean, sd); }
    public bool GetVeseralStasticalParameters(int* max, int* min, int* mean, float* sd) { return Stats("vis", max, min, mean, sd); }
    public bool GetTotolStasticalParameters(int* max, int* min, int* mean, float* sd) { return Stats("all", max, min, mean, sd); }
    public bool GetPieChartSubcutaneousStasticalParameters(int* max, int* min, int* mean, float* sd) { return Stats("pieSub", max, min, mean, sd); }
    public bool GetPieChartVeseralStasticalParameters(int* max, int* min, int* mean, float* sd) { return Stats("pieVis", max, min, mean, sd); }

    bool IsFat(int v) { return v >= low && v <= high; }

    /// <summary>
    /// Splits slices s to e (within layers) of the volume; only voxels that `counts` keeps go into
    /// the masks, the counts and the HU lists. Returns whether the range holds a slice.
    /// </summary>
    bool Split(short* p, int layers, int s, int e, ushort* sub, ushort* vis, int* S, int* Z, Func<int, bool> counts)
    {
        short[] v = StandIn.Copy(p, N * N * layers);
        s = Math.Max(s, 0); e = Math.Min(e, layers - 1);
        subHu = new List<int>(); visHu = new List<int>();
        for (int z = s; z <= e; z++)
            for (int row = z * N * N; row < (z + 1) * N * N; row += N)
            {
                var isSub = new bool[N];
                int l = 0, r = N - 1;
                while (l <= r && !StandIn.IsBody(v[row + l])) l++;
                while (r >= l && !StandIn.IsBody(v[row + r])) r--;
                if (l <= r) { Walk(v, row, l, r, isSub); Walk(v, row, r, l, isSub); }
                for (int x = 0; x < N; x++)
                {
                    int i = row + x;
                    if (!IsFat(v[i]) || !counts(i)) continue;
                    if (isSub[x]) { sub[i] = 1; subHu.Add(v[i]); } else { vis[i] = 1; visHu.Add(v[i]); }
                }
            }
        *S = subHu.Count; *Z = visHu.Count;
        return s <= e;
    }

    /// <summary>Walks a row from x = from toward to: past the non-fat voxels, then marks the first fat run.</summary>
    void Walk(short[] v, int row, int from, int to, bool[] isSub)
    {
        int step = from <= to ? 1 : -1, x = from;
        while (x != to + step && !IsFat(v[row + x])) x += step;
        for (; x != to + step && IsFat(v[row + x]); x += step) isSub[x] = true;
    }

    bool Stats(string group, int* max, int* min, int* mean, float* sd)
    {
        if (!groups.TryGetValue(group, out var hu) || hu.Count == 0) return false;
        double m = hu.Average();
        *max = hu.Max(); *min = hu.Min(); *mean = (int)Math.Round(m);
        *sd = (float)Math.Sqrt(hu.Average(h => (h - m) * (h - m)));
        return true;
    }
}
