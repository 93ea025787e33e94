// Stands in for the native PickCenterPointWapper. A plain stand-in, not a clinical algorithm: it
// samples the segment p1 to p2 (voxel coordinates) at unit steps and picks the brightest voxel met.
using System;

public static unsafe class PickCenterPointWapper
{
    /// <summary>Writes the flat index of the brightest voxel met into *block (left as is if none).</summary>
    public static void PickPoint(short* data, int w, int h, int d, float* p1, float* p2, int* block)
    {
        var img = new Volume(data, w, h, d, 1, 1, 1);
        double dx = p2[0] - p1[0], dy = p2[1] - p1[1], dz = p2[2] - p1[2];
        double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
        short best = StandIn.Outside;
        for (double s = 0; s <= length; s++)
        {
            double t = length == 0 ? 0 : s / length, x = p1[0] + dx * t, y = p1[1] + dy * t, z = p1[2] + dz * t;
            short v = img.Sample(x, y, z);
            if (v > best) { best = v; *block = img.Index((int)Math.Round(x), (int)Math.Round(y), (int)Math.Round(z)); }
        }
    }
}
