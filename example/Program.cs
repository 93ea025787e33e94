using System;
using Melvevan.WS.Algorithm;
using Melvevan.WS.Renderer;

/// <summary>
/// Builds a small volume of soft tissue (40 HU) crossed by a contrast-filled vessel (300 HU) and
/// grows the vessel from a seed voxel with RegionGrowAlgo.
/// </summary>
class Program
{
    static void Main()
    {
        const int width = 16, height = 16, layers = 8;
        double[] spacing = { 0.7, 0.7, 1.0 };
        short[] voxels = new short[width * height * layers];
        for (int i = 0; i < voxels.Length; i++)
        {
            int x = i % width, y = i / width % height;
            voxels[i] = (short)(x >= 6 && x < 10 && y >= 6 && y < 10 ? 300 : 40);
        }
        var image = DataHelper.ShortToImage(voxels, new[] { width, height, layers }, spacing);

        var regionGrow = new RegionGrowAlgo();
        regionGrow.SetRegionGrowMode(0);
        regionGrow.SetImageData(image);
        regionGrow.SetSeedPoint(7, 7, 3);
        int[] region = regionGrow.ComputeRegionGrow();
        Console.WriteLine("Vessel grown from voxel (7, 7, 3): {0} voxels, {1:F1} mm3",
            region.Length, region.Length * spacing[0] * spacing[1] * spacing[2]);
        regionGrow.Dispose();
        GC.KeepAlive(image);
    }
}
