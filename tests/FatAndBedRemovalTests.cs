/*
 * Builds synthetic CT volumes out of nested rectangular boxes with known HU values. It then checks
 * the fat-splitting and bed-removal algorithms against voxel counts taken from the box sizes.
 * Body() lays out one 512×512 body per slice, and its subcutaneous value changes with z, so the
 * chosen slice range shows in the HU statistics. The pie-chart test adds 2D and 3D masks over
 * quadrants. The bed tests show that InitAlgo must run first: without it, every removal overload
 * returns null.
 */
using Melvevan.WS.Algorithm;
using Melvevan.WS.Algorithm.FatAnalysis;
using Xunit;

public class FatAnalysisAlgoTests
{
    const int N = 512, D = 3, Plane = N * N;
    /// <summary>
    /// Worked sizes per slice: Sub is 308² − 292² = 9600, the band [102,410) minus the muscle
    /// [110,402). Vis is 288² − 112² = 70400, the box [112,400) minus the organ [200,312).
    /// </summary>
    const int Sub = 308 * 308 - 292 * 292, Vis = 288 * 288 - 112 * 112; // fat ring, visceral fat around the organ

    // Per slice z: skin [100,412), subcutaneous fat [102,410) at -100 - 10z, muscle [110,402),
    // visceral fat [112,400) at -80, organ [200,312); symmetric about 256, so each quadrant holds a quarter.
    static Kitware.VTK.vtkImageData Body()
    {
        // Box writes into the array it is called on, and each later box overwrites the earlier
        // ones, so the layers nest from skin inward while the rest stays -1000.
        var v = Volumes.Filled(N, N, D, (short)-1000);
        for (int z = 0; z < D; z++)
            v.Box(N, N, 100, 412, 100, 412, z, z + 1, (short)40).Box(N, N, 102, 410, 102, 410, z, z + 1, (short)(-100 - 10 * z))
             .Box(N, N, 110, 402, 110, 402, z, z + 1, (short)50).Box(N, N, 112, 400, 112, 400, z, z + 1, (short)-80)
             .Box(N, N, 200, 312, 200, 312, z, z + 1, (short)30);
        return Volumes.Image(v, N, N, D);
    }

    [Fact]
    public void FatSplit1SCountsFirstSliceAndGivenRangeChangesSplit()
    {
        var image = Body();
        var r = new FatAnalysisAlgo().FatSplit1S(image);
        // The default range counts slice 0 only, where subcutaneous -100 and visceral -80 both lie
        // inside it.
        Assert.Equal(Sub, r.subcutaneousFatNum);
        Assert.Equal(Vis, r.veseralFatNum);
        r = new FatAnalysisAlgo(-190, -90).FatSplit1S(image); // visceral -80 is no longer fat
        Assert.Equal(Sub, r.subcutaneousFatNum);
        Assert.Equal(0, r.veseralFatNum);
    }

    [Fact]
    public void FatSplitImageDataSplitsSubRangeWithStatistics()
    {
        var r = new FatAnalysisAlgo().FatSplitImageData(Body(), 1, 2);
        Assert.Equal((1, 2), (r.startSliceNumber, r.endSliceNumber));
        // Two slices, so each count doubles, to 19200 and 140800.
        Assert.Equal((2 * Sub, 2 * Vis), (r.subcutaneousFatNum, r.veseralFatNum));
        // Slices 1 and 2 hold -110 and -120 in equal numbers, giving a mean of -115 and a
        // population deviation of 5.
        Assert.Equal((-110, -120, -115, 5f), (r.subcutaneousHuMax, r.subcutaneousHuMin, r.subcutaneousHuMean, r.subcutaneousHuStandardDeviation));
        Assert.Equal((-80, -80, -80), (r.veseralHuMax, r.veseralHuMin, r.veseralHuMean));
        Assert.Equal((-80, -120, -84), (r.huMax, r.huMin, r.huMean)); // (Sub * -115 + Vis * -80) / (Sub + Vis) = -84.2
        // Indices are z·Plane + y·N + x. sub is slice 1 at x 105, y 256, inside the band
        // [102,110). vis is slice 1 at (150, 150), between the muscle edge and the organ.
        int sub = Plane + 256 * N + 105, vis = Plane + 150 * N + 150;
        Assert.Equal((1, 0, 0, 1), (r.subcutaneousFatMask[sub], r.veseralFatMask[sub], r.subcutaneousFatMask[vis], r.veseralFatMask[vis]));
        Assert.Equal(0, r.subcutaneousFatMask[sub - Plane]); // slice 0 is outside the range
        // A start slice above the end slice yields null.
        Assert.Null(new FatAnalysisAlgo().FatSplitImageData(Body(), 2, 1));
    }

    [Fact]
    public void FatSplitPieChartCountsMaskedVoxels()
    {
        var image = Body();
        byte[] m1 = new byte[Plane], m2 = new byte[Plane];
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++)
            {
                if (x < 256 && y < 256) m1[y * N + x] = 1;
                if (x >= 256) m2[y * N + x] = 1;
            }
        // m1 covers the top-left quadrant and m2 the right half, and the two are disjoint. The
        // count 3·Sub/2 = 14400 and the subcutaneous mean of -105 fit only if both masks' pixels
        // are counted on both slices 0 and 1.
        var r = new FatAnalysisAlgo().FatSplitPieChart(image, m1, 0, m2, 1); // three quadrants of slices 0-1
        Assert.Equal((0, 1), (r.startSliceNumber, r.endSliceNumber));
        Assert.Equal((3 * Sub / 2, 3 * Vis / 2), (r.subcutaneousFatNum, r.veseralFatNum));
        Assert.Equal((-100, -110, -105, 5f), (r.subcutaneousHuMax, r.subcutaneousHuMin, r.subcutaneousHuMean, r.subcutaneousHuStandardDeviation));
        Assert.Equal((-80, -80), (r.veseralHuMax, r.veseralHuMin));
        Assert.Equal((0, 0, 0), (r.huMax, r.huMin, r.huMean)); // the two-mask form leaves the totals unset
        Assert.Equal(0, r.subcutaneousFatMask[300 * N + 105]); // the bottom-left quadrant is not counted
        // Slices 5 and 7 lie beyond the three-slice volume, so the result is null.
        Assert.Null(new FatAnalysisAlgo().FatSplitPieChart(image, m1, 5, m2, 7));

        var m3 = new ushort[D * Plane];
        for (int i = 2 * Plane; i < D * Plane; i++) if (i % N < 256) m3[i] = 1; // left half of slice 2
        // Only slice 2 is marked, so although the range reports 0 to 2, only its -120 subcutaneous
        // and -80 visceral voxels count: 4800 and 35200.
        r = new FatAnalysisAlgo().FatSplitPieChart(image, m3, 0, 2);
        Assert.Equal((Sub / 2, Vis / 2), (r.subcutaneousFatNum, r.veseralFatNum));
        Assert.Equal((-120, -120, -80), (r.subcutaneousHuMean, r.huMin, r.huMax));
        Assert.Equal((0, 2), (r.startSliceNumber, r.endSliceNumber));
    }
}

public class RemoveBedBoardAlgoTests
{
    const int W = 8, H = 8, D = 2;

    // A body (y 1-4, with a fat spot) and a bed plate (y 6) apart from it by an air row.
    static short[] Scan() =>
        Volumes.Filled(W, H, D, (short)-1000).Box(W, H, 1, 7, 1, 5, 0, D, (short)40).Box(W, H, 3, 4, 2, 3, 0, D, (short)-100).Box(W, H, 0, W, 6, 7, 0, D, (short)200);

    /// <summary>
    /// Marks the 40-valued body box, x 1-6 and y 1-4, on both slices. The fat spot lies inside it,
    /// so the mask has no hole.
    /// </summary>
    static byte[] BodyMask() => Volumes.Filled(W, H, D, (byte)0).Box(W, H, 1, 7, 1, 5, 0, D, (byte)1);

    [Fact]
    public unsafe void RemoveBedKeepsTheBody()
    {
        var algo = new RemoveBedBoardAlgo();
        short[] v = Scan();
        // Must come before the removal calls; the next test shows all three return null without
        // it.
        algo.InitAlgo("CHEST", 500);
        short[] expect = (short[])v.Clone();
        // Every voxel outside the body mask becomes -1024, so both the -1000 air and the 200 bed
        // row at y 6 are replaced. Body voxels, the fat spot included, keep their values.
        for (int i = 0; i < expect.Length; i++) if (BodyMask()[i] == 0) expect[i] = -1024;
        Assert.Equal(expect, algo.RemoveBed(v, new[] { W, H, D }, new[] { 1f, 1f, 1f }));
        // The pointer overload reads v through the pinned address with double spacing and must
        // give the same mask as the image overload.
        fixed (short* p = v) Assert.Equal(BodyMask(), algo.RemoveBedGetMask(p, new[] { W, H, D }, new[] { 1.0, 1, 1 }));
        Assert.Equal(BodyMask(), algo.RemoveBedGetMask(Volumes.Image(v, W, H, D)));
    }

    [Fact]
    public unsafe void RemoveBedReturnsNullBeforeInitAlgo()
    {
        var algo = new RemoveBedBoardAlgo();
        short[] v = Scan();
        Assert.Null(algo.RemoveBed(v, new[] { W, H, D }, new[] { 1f, 1f, 1f }));
        fixed (short* p = v) Assert.Null(algo.RemoveBedGetMask(p, new[] { W, H, D }, new[] { 1.0, 1, 1 }));
        Assert.Null(algo.RemoveBedGetMask(Volumes.Image(v, W, H, D)));
    }
}
