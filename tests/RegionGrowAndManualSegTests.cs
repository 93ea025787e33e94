/*
 * Drives the region-growing classes and several manual segmentation helpers on an 8×8×6 grid,
 * comparing their output with index sets computed from the same arrays. Grow repeats a caller's
 * order of calls (mode, image, seed, compute), so one helper serves all three grower classes. The
 * other tests check a centre line, click labelling, line-based value filling, sector numbering and
 * size filtering.
 */
using System;
using System.Linq;
using Kitware.VTK;
using Melvevan.WS.Algorithm;
using Melvevan.WS.Algorithm.ManualSeg;
using Melvevan.WS.Algorithm.RegionGrow;
using Xunit;

public class RegionGrowAndManualSegTests
{
    const int W = 8, H = 8, D = 6;

    /// <summary>
    /// Flat index z·W·H + y·W + x, the layout the expected index sets assume.
    /// </summary>
    static int I(int x, int y, int z) { return Volumes.Index(W, H, x, y, z); }

    /// <summary>Two regions: 0 around an off-centre box of 300 (x 0-2, y 4-7, z 3-5).</summary>
    static readonly short[] TwoRegions = Volumes.Filled(W, H, D, (short)0).Box(W, H, 0, 3, 4, 8, 3, 6, (short)300);

    /// <summary>
    /// Returns, in ascending order, the flat indices whose value passes the rule, so expected
    /// regions come from the same arrays the algorithms see.
    /// </summary>
    static int[] Where<T>(T[] v, Func<T, bool> rule) { return Enumerable.Range(0, v.Length).Where(i => rule(v[i])).ToArray(); }

    /// <summary>
    /// The 3×4×3 = 36 voxels of value 300.
    /// </summary>
    static readonly int[] Box = Where(TwoRegions, v => v == 300);
    static readonly int[] All = Enumerable.Range(0, W * H * D).ToArray();

    /// <summary>
    /// Runs a grow job as a caller does (mode, image, seed (1, 5, 4), grow) and returns the region
    /// sorted. The seed lies in the box only when its flat index is z*W*H + y*W + x.
    /// </summary>
    static int[] Grow(int mode, Action<int> setMode, Action<vtkImageData> setImage, Action<int, int, int> setSeed, Func<int[]> grow)
    {
        var img = Volumes.Image(TwoRegions, W, H, D);
        setMode(mode);
        setImage(img);
        setSeed(1, 5, 4);
        // The null-conditional lets a null result pass through as null, which the liver test
        // expects for mode 3. Sorting makes the comparison independent of grow order.
        int[] region = grow()?.OrderBy(i => i).ToArray();
        // Keeps img reachable until the grow has finished, so the garbage collector cannot
        // finalize it between setImage and grow.
        GC.KeepAlive(img);
        return region;
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void RegionGrowAlgoGrowsTheSeedRegionInEachMode(int mode)
    {
        var algo = new RegionGrowAlgo();
        Assert.Equal(Box, Grow(mode, algo.SetRegionGrowMode, algo.SetImageData, algo.SetSeedPoint, algo.ComputeRegionGrow));
        // Only the grower for the chosen mode is initialised.
        Assert.Equal(new[] { mode == 0, mode == 1, mode == 2 }, new[] { algo.IsVesselGrowInit, algo.IsOrganGrowInit, algo.IsBoneGrowInit });
        algo.Dispose();
    }

    [Fact]
    public void RegionGrowAlgoUnknownModeFallsToTheVesselGrower()
    {
        var algo = new RegionGrowAlgo();
        // The grow step returns null, so this only sets mode 0, the image and the seed; the next
        // line changes just the mode.
        Grow(0, algo.SetRegionGrowMode, algo.SetImageData, algo.SetSeedPoint, () => null);
        algo.SetRegionGrowMode(9);
        Assert.Equal(Box, algo.ComputeRegionGrow().OrderBy(i => i));
        algo.Dispose();
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void RegionGrowAlgoCardiacGrowsTheSeedRegionInEachMode(int mode)
    {
        var algo = new RegionGrowAlgoCardiac();
        Assert.Equal(Box, Grow(mode, algo.SetRegionGrowMode, algo.SetImageData, algo.SetSeedPoint, algo.ComputeRegionGrow));
        // Both modes leave only the vessel grower initialised.
        Assert.True(algo.IsVesselGrowInit);
        Assert.False(algo.IsOrganGrowInit);
        algo.Dispose();
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void LiverRegionGrowAlgoGrowsTheSeedRegionInEachModeAndNoneForOthers(int mode)
    {
        var algo = new LiverRegionGrowAlgo();
        Assert.Equal(mode < 3 ? Box : null, Grow(mode, algo.SetRegionGrowMode, algo.SetImageData, algo.SetSeedPoint, algo.ComputeRegionGrow));
        // A new image reaches the grower: in an all-300 volume the same seed grows every voxel.
        var all300 = Volumes.Image(Volumes.Filled(W, H, D, (short)300), W, H, D);
        algo.SetImageData(all300);
        algo.SetSeedPoint(1, 5, 4);
        // For modes 0-2 the seed now grows all 384 voxels, showing that the new image replaced the
        // old one; mode 3 stays null.
        Assert.Equal(mode < 3 ? All : null, algo.ComputeRegionGrow()?.OrderBy(i => i));
        GC.KeepAlive(all300);
        algo.Release();
    }

    [Fact]
    public unsafe void ClickBranchMaskSegAlgoMarksCentreLineAndLabelsClickedBranches()
    {
        // Tube x 1-3, y 2-4 through every slice (centroid (2, 3)); a second piece x 5-7, y 5-7, z 0-1.
        var tube = Volumes.Filled(W, H, D, (byte)0).Box(W, H, 1, 4, 2, 5, 0, D, (byte)1);
        var whole = ((byte[])tube.Clone()).Box(W, H, 5, 8, 5, 8, 0, 2, (byte)1);
        var algo = new ClickBranchMaskSegAlgo();
        Assert.True(algo.SetTubularMask(tube, new[] { W, H, D }, new[] { 1.0, 1, 1 }));
        byte* line = algo.GetCenterLine();
        // Exactly one marked voxel per slice, each at (2, 3, z).
        Assert.Equal(Enumerable.Range(0, D).Select(z => I(2, 3, z)), All.Where(i => line[i] != 0));
        fixed (byte* p = whole)
        {
            // p is pinned only inside this fixed block, so the clicks and the label read all
            // happen here.
            algo.SetWholeMsk(p);
            algo.AddPoint(I(6, 6, 1));
            algo.AddPoint(I(3, 4, 5));
            byte* label = algo.GetWholeMaskLabel();
            // Labels follow click order: the piece clicked first, at (6,6,1), gets 1, and the tube
            // clicked second gets 2; background stays 0.
            var expected = whole.Select((v, i) => v == 0 ? 0 : tube[i] != 0 ? 2 : 1);
            Assert.Equal(expected, All.Select(i => (int)label[i]));
        }
        algo.Release();
    }

    [Fact]
    public void LineLabelSegAlgoFillsTheValuesSpannedByTheLine()
    {
        // 100 around: 200 (x 0-3) and 300 (x 4-7) for y 0-3, 400 for y 6-7; the line runs from 200 to 300.
        var v = Volumes.Filled(W, H, D, (short)100).Box(W, H, 0, 4, 0, 4, 0, D, (short)200)
            .Box(W, H, 4, 8, 0, 4, 0, D, (short)300).Box(W, H, 0, 8, 6, 8, 0, D, (short)400);
        var img = Volumes.Image(v, W, H, D);
        var algo = new LineLabelSegAlgo();
        algo.SetImagData(img);
        algo.SetLinePos(I(1, 1, 2), I(6, 1, 2));
        Assert.True(algo.ComputeSuccess);
        // Every voxel valued 200 or 300 is selected, in all slices. 100 and 400, which the line
        // does not cross, are left out.
        Assert.Equal(Where(v, x => x == 200 || x == 300), algo.GetSegIndexArray().OrderBy(i => i));
        algo.Release();
        GC.KeepAlive(img);
    }

    [Fact]
    public unsafe void PieChartSegAlgoNumbersSectorsAroundTheSliceCentroid()
    {
        // A 5x5 square centred on (3, 3) in slice 2.
        var mask = Volumes.Filled(W, H, D, (byte)0).Box(W, H, 1, 6, 1, 6, 2, 3, (byte)1);
        var img = Volumes.Image(mask, W, H, D);
        var algo = new PieChartSegAlgo();
        algo.Set3DMask(img);
        byte* pie = algo.GetPieChartMask();
        var at = new[] { I(3, 3, 2), I(5, 4, 2), I(4, 5, 2), I(2, 5, 2), I(1, 4, 2), I(1, 2, 2), I(2, 1, 2), I(4, 1, 2), I(5, 2, 2), I(3, 3, 1) };
        // Relative to the centroid, (2,1) is sector 1 and (1,2) sector 2, and so on round to
        // (2,-1) in sector 8: 45° sectors counted from +x toward +y. The centroid itself gets 1,
        // and slice 1, outside the mask, gets 0.
        Assert.Equal(new byte[] { 1, 1, 2, 3, 4, 5, 6, 7, 8, 0 }, at.Select(i => pie[i]));
        // All 25 mask voxels get a sector, so none of the square is left at 0.
        Assert.Equal(25, All.Count(i => pie[i] != 0));
        algo.Release();

        var empty = Volumes.Image(new byte[W * H * D], W, H, D);
        algo.Set3DMask(empty);
        // An all-zero mask gives a null pointer.
        Assert.True(algo.GetPieChartMask() == null);
        GC.KeepAlive(img);
        GC.KeepAlive(empty);
    }

    [Fact]
    public unsafe void TissueFilterAlgoKeepsPiecesAboveTheThresholdAndSize()
    {
        // 77: a 3x3x3 piece (54 mm3 at spacing 2,1,1) and a 2-voxel piece (4 mm3); 76 (not above 76): a large piece.
        var v = Volumes.Filled(W, H, D, (short)0).Box(W, H, 0, 3, 0, 3, 0, 3, (short)77)
            .Box(W, H, 6, 8, 7, 8, 5, 6, (short)77).Box(W, H, 5, 8, 0, 4, 0, D, (short)76);
        var big = Volumes.Filled(W, H, D, (byte)0).Box(W, H, 0, 3, 0, 3, 0, 3, (byte)1);
        var algo = new TissueFilterAlgo();
        Assert.True(algo.SetData(v, new[] { W, H, D }, new[] { 2f, 1, 1 }));
        Assert.True(algo.IsInit);
        // Only the 27-voxel piece of 77 survives. The two-voxel piece is dropped by size, and the
        // 76 piece by value.
        byte* mark = algo.GetAbodonMark(10);
        Assert.Equal(big, All.Select(i => mark[i]));

        // The byte-image form takes the mask as it is.
        var img = Volumes.Image(((byte[])big.Clone()).Box(W, H, 6, 8, 7, 8, 5, 6, (byte)1), W, H, D, 2);
        Assert.True(algo.SetData(img));
        mark = algo.GetAbodonMark(10);
        // The small piece is in this input mask but is dropped again, so the size rule also
        // applies to the byte-image form.
        Assert.Equal(big, All.Select(i => mark[i]));
        GC.KeepAlive(img);
    }
}
