// Plain stand-in for the native LineLabelSegWapper (segmentation along a drawn line); no clinical
// segmentation is attempted. SegMask floods from every voxel of the voxel line between the two
// positions over the voxels whose value lies between the least and greatest value on that line.
using System.Linq;

public unsafe class LineLabelSegWapper
{
    Volume volume;
    int pos1, pos2;
    int[] seg;
    readonly Results results = new Results();

    public void SetImageData(short* p, int w, int h, int d, float sx, float sy, float sz)
    {
        volume = new Volume(p, w, h, d, sx, sy, sz);
    }

    public void SetLinePos(int p1, int p2) { pos1 = p1; pos2 = p2; }

    public bool SegMask()
    {
        short[] v = volume.V;
        var line = StandIn.VoxelLine(volume.W, volume.H, pos1, pos2);
        int low = line.Min(i => v[i]), high = line.Max(i => v[i]);
        seg = StandIn.FloodFill(volume.W, volume.H, volume.D, line, j => v[j] >= low && v[j] <= high).ToArray();
        return seg.Length > 0;
    }

    public int* GetSegIndexArray(int* n)
    {
        *n = seg.Length;
        return results.Put("seg", seg);
    }

    public void Release() { results.Free(); seg = null; }
}
