// Plain stand-in for the native BroomCleanWapper (sweeps small pieces off a tissue mask); no clinical
// filtering is attempted. GetAbodonMark keeps the 6-connected components of at least the given size
// in mm3 and sweeps the smaller ones away.
public unsafe class BroomCleanWapper
{
    byte[] mask;
    int w, h, d;
    float voxelMm3;
    readonly Results results = new Results();

    public bool SetData(byte* m, int w, int h, int d, float sx, float sy, float sz)
    {
        mask = StandIn.Copy(m, w * h * d);
        this.w = w; this.h = h; this.d = d;
        voxelMm3 = sx * sy * sz;
        return true;
    }

    public byte* GetAbodonMark(int size)
    {
        var kept = new byte[mask.Length];
        foreach (var part in StandIn.Components(mask, w, h, d))
            if (part.Count * voxelMm3 >= size)
                foreach (int i in part) kept[i] = 1;
        return results.Put("mark", kept);
    }
}
