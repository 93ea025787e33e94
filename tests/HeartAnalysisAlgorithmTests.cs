using System.Linq;
using Melvevan.WS.Algorithm;
using Xunit;

// HeartAnalysisAlgorithm is one static session, so all its tests sit in this class.
public class HeartAnalysisAlgorithmTests
{
    const int W = 8, H = 8, Slices = 3, Count = 4, Per = W * H * Slices;

    // Four series of myocardium (soft) around a blood pool (contrast) of 27, 48 (ED), 12 (ES) and 18
    // voxels; a voxel is 0.25 ml.
    static void Start()
    {
        var v = Volumes.Filled(W, H, Slices * Count, (short)-1000).Box(W, H, 1, 7, 1, 7, 0, Slices * Count, (short)50)
            .Box(W, H, 2, 5, 2, 5, 0, 3, (short)300).Box(W, H, 2, 6, 2, 6, 3, 6, (short)300)
            .Box(W, H, 3, 5, 3, 5, 6, 9, (short)300).Box(W, H, 2, 5, 2, 5, 9, 11, (short)300);
        Assert.True(HeartAnalysisAlgorithm.Create(W, H, Slices * Count, Count));
        Assert.True(HeartAnalysisAlgorithm.SetData(v, new[] { W, H, Slices * Count }, new[] { 5f, 5, 10 }, Count));
        HeartAnalysisAlgorithm.SetHR(60);
        HeartAnalysisAlgorithm.SetHeight(180);
        HeartAnalysisAlgorithm.SetWeight(80);
        HeartAnalysisAlgorithm.Run();
    }

    // EF, EDV, ESV, SV, CO, MM, SI, CI, MOV, MMI, BSA
    static void Results(params double[] expected)
    {
        for (int i = 0; i < 11; i++) Assert.Equal(expected[i], HeartAnalysisAlgorithm.GetAnalysisResult(i), 1e-4);
    }

    [Fact]
    public void RunsModifiesAndUpdates()
    {
        Start();
        Assert.Equal(new[] { 2, 1 }, new[] { HeartAnalysisAlgorithm.GetSeriesIndex(0), HeartAnalysisAlgorithm.GetSeriesIndex(1) });
        Assert.Equal(new[] { 6.75f, 12, 3, 4.5f }, HeartAnalysisAlgorithm.GetAllLVVolumes());
        Results(75, 12, 3, 9, 0.54, 15.75, 4.5, 0.27, 15, 7.875, 2);

        int w = 0, h = 0;
        var ed = HeartAnalysisAlgorithm.GetPolarMap(1, ref w, ref h);
        Assert.Equal(new[] { 36, 3 }, new[] { w, h });
        // Around the centroid (3.5, 3.5) the 4x4 pool gives sectors 1, 4, 4, 7 in its first quadrant.
        Assert.Equal(new float[] { 0, 1, 0, 0, 2, 0, 0, 1 }, ed.Take(8));
        // ES, ED, thickness (myocardium at ED), motion (ED - ES)
        Assert.Equal(new float[] { 12, 48, 60, 36 }, Enumerable.Range(0, 4).Select(i => HeartAnalysisAlgorithm.GetPolarMap(i, ref w, ref h).Sum()));
        Assert.Equal(1, HeartAnalysisAlgorithm.GetPolarMap(3, ref w, ref h)[36 + 4]);

        var mask = HeartAnalysisAlgorithm.GetLvMoMask(2);
        Assert.Equal(new[] { 12, 108 - 12 }, new[] { mask.Count(b => b == 1), mask.Count(b => b == 2) });
        Assert.Equal(48, HeartAnalysisAlgorithm.GetLvMoMask(1).Count(b => b == 1));

        Assert.Equal(new[] { 3.5f, 3.5f, 0 }, HeartAnalysisAlgorithm.GetCoordinateBottom());
        Assert.Equal(new[] { 3.5f, 3.5f, 2 }, HeartAnalysisAlgorithm.GetCoordinateTop());
        Assert.Equal(new[] { 3.5f, 3.5f, 0, 3.5f, 3.5f, 1, 3.5f, 3.5f, 2 }, HeartAnalysisAlgorithm.GetCoordinate());
        HeartAnalysisAlgorithm.ModifyMoAxis(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
        Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, HeartAnalysisAlgorithm.GetCoordinate());

        // Clearing series 3 and taking it as ES, series 0 as ED.
        HeartAnalysisAlgorithm.ModifyMoMask(new byte[Per], 3);
        HeartAnalysisAlgorithm.ResetEsEd(3, 0);
        HeartAnalysisAlgorithm.Update();
        Assert.Equal(new[] { 3, 0 }, new[] { HeartAnalysisAlgorithm.GetSeriesIndex(0), HeartAnalysisAlgorithm.GetSeriesIndex(1) });
        Assert.Equal(new[] { 6.75f, 12, 3, 0 }, HeartAnalysisAlgorithm.GetAllLVVolumes());
        Results(100, 6.75, 0, 6.75, 0.405, 21.2625, 3.375, 0.2025, 20.25, 10.63125, 2);
        Assert.Equal(Enumerable.Repeat(0, Per), HeartAnalysisAlgorithm.GetLvMoMask(3).Select(b => (int)b));
        HeartAnalysisAlgorithm.Dispose();
    }

    [Fact]
    public void UnknownIndexGivesMinusOneOrNull()
    {
        Start();
        int w = 0, h = 0;
        Assert.Equal(-1, HeartAnalysisAlgorithm.GetSeriesIndex(2));
        Assert.Equal(-1, HeartAnalysisAlgorithm.GetAnalysisResult(11));
        Assert.Null(HeartAnalysisAlgorithm.GetPolarMap(4, ref w, ref h));
        Assert.Equal(36, w);
        HeartAnalysisAlgorithm.Dispose();
    }
}
