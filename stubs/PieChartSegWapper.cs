// Plain stand-in for the native PieChartSegWapper (manual pie-chart split of a mask); no clinical
// segmentation is attempted. Each mask voxel gets 1 + its 45-degree sector (1 to 8) around the
// centroid of the mask in its slice.
using System;
using System.Collections.Generic;
using System.Linq;

public unsafe class PieChartSegWapper
{
    byte[] mask;
    int w, h;
    byte[] pie;
    readonly Results results = new Results();

    public void Set3DMask(byte* m, int w, int h, int d)
    {
        mask = StandIn.Copy(m, w * h * d);
        this.w = w; this.h = h;
    }

    public bool ComputePieChart()
    {
        pie = new byte[mask.Length];
        foreach (var s in StandIn.SliceCentroids(mask, w, h))
            foreach (int i in s.Voxels)
                pie[i] = (byte)(1 + (int)((Math.Atan2(i / w % h - s.Cy, i % w - s.Cx) * 180 / Math.PI + 360) % 360 / 45));
        return StandIn.Voxels(mask).Any();
    }

    public byte* GetPieChartMask() { return results.Put("pie", pie); }

    public void Release() { results.Free(); pie = null; }
}
