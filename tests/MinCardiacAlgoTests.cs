/*
 * Builds a small contrast phantom and runs MinCardiacAlgo through its whole call sequence:
 * SetImageData, the heart and cardiac masks, one centre line per vessel, a straight pair line, and
 * interactive tracing that extends a path and rolls it back.
 */
using System.Linq;
using Melvevan.WS.Algorithm.CoronaryAnalysis;
using Xunit;

public class MinCardiacAlgoTests
{
    const int W = 8, H = 8, D = 6;
    static int At(int x, int y, int z) { return Volumes.Index(W, H, x, y, z); }

    [Fact]
    public unsafe void MasksLinesPairLineAndTracing()
    {
        // Soft tissue with three contrast chambers: one left (RCA), one front right (LAD), one back right (LCX).
        var v = Volumes.Filled(W, H, D, (short)-1000).Box(W, H, 1, 7, 1, 7, 0, D, (short)50)
            .Box(W, H, 1, 3, 2, 4, 1, 4, (short)300).Box(W, H, 5, 7, 1, 3, 0, D, (short)300).Box(W, H, 5, 7, 5, 7, 2, 4, (short)300);
        var algo = new MinCardiacAlgo();
        Assert.True(algo.SetImageData(Volumes.Image(v, W, H, D, 0.5, 0.5, 2), new[] { W, H, D }, new[] { 0.5, 0.5, 2 }));
        Assert.True(algo.CanComputeHeartMask());
        Assert.True(algo.CanComputeCardiacMask());
        byte* heart = algo.GetHeartMask(), cardiac = algo.GetCardiacMask();
        // The heart mask is the 6×6 soft-tissue block of every slice, 216 voxels. The cardiac
        // count of 44 is the three chambers: 2·2·3 + 2·2·6 + 2·2·2.
        Assert.Equal(6 * 6 * D, Enumerable.Range(0, W * H * D).Sum(i => heart[i]));
        Assert.Equal(12 + 24 + 8, Enumerable.Range(0, W * H * D).Sum(i => cardiac[i]));
        // (2, 2, 0) lies in the left chamber's x-y footprint but below its z range of 1-3.
        Assert.Equal(0, heart[At(0, 0, 0)] + cardiac[At(2, 2, 0)]);

        Assert.True(algo.CanComputeCenterLine(cardiac));
        // Centre points are in voxel indices, not millimetres. (1.5, 2.5) is the centroid of the
        // 2×2 chamber at x 1-2, y 2-3, with one point per slice 1-3.
        Assert.Equal(new float[] { 1.5f, 2.5f, 1, 1.5f, 2.5f, 2, 1.5f, 2.5f, 3 }, algo.GetRCA());
        Assert.Equal(new float[] { 5.5f, 5.5f, 2, 5.5f, 5.5f, 3 }, algo.GetLCX());
        var lad = algo.GetLAD();
        Assert.Equal(3 * D, lad.Length);
        Assert.Equal(new float[] { 5.5f, 1.5f, 5 }, lad.Skip(15));
        // Equals the 2 mm slice spacing, the distance between successive centre points that lie
        // one slice apart.
        Assert.Equal(2, algo.GetPointBetweenDis());

        // Points step one voxel at a time from (0,0,0) to (3,1,0), taking the single y step
        // halfway.
        Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 2, 1, 0, 3, 1, 0 }, algo.GetPairLine(At(0, 0, 0), At(3, 1, 0)));

        algo.SetTracingInitial();
        // With one point there is no path yet, hence null.
        Assert.Null(algo.AddTracing(At(0, 0, 0)));
        Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 2, 0, 0 }, algo.AddTracing(At(2, 0, 0)));
        Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 2, 0, 0, 2, 0, 1, 2, 0, 2 }, algo.AddTracing(At(2, 0, 2)));
        // Drops the last added segment and returns the path up to the second point.
        Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 2, 0, 0 }, algo.TrackingBack());
        algo.Release();
    }
}
