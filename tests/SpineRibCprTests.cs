/*
 * Runs spine analysis, rib segmentation, stretched CPR and curve subdivision on small dense
 * phantoms. The spine job goes from mask through centre line, disc centres, labels, CPR and
 * sections, and the rib job from centre line to its CPR views. The spine and rib classes hold
 * their state in static members, so each job calls Create, then SetImageData and the compute calls
 * before the matching getters, and ends with Release. Their before-Create tests expect every call
 * to fail or return null.
 */
using System.Linq;
using Melvevan.WS.Algorithm;
using Xunit;

public class SpineAnalysisTests
{
    const int W = 8, H = 8, D = 9;

    // Dense 5x5 blocks at z 0-2, 4-6, 8 and narrower 3x3 discs at z 3 and 7, all centred on (3, 3).
    static short[] Spine()
    {
        // Box writes in place, so the loop's results need no reassignment. Each disc slice is
        // first cleared to 100 and then given a 3×3 dense core.
        var v = Volumes.Filled(W, H, D, (short)100).Box(W, H, 1, 6, 1, 6, 0, D, (short)1000);
        foreach (int z in new[] { 3, 7 })
            v.Box(W, H, 1, 6, 1, 6, z, z + 1, (short)100).Box(W, H, 2, 5, 2, 5, z, z + 1, (short)1000);
        return v;
    }

    [Fact]
    public void SpineJob()
    {
        SpineAnalysisAlgorithm.Create();
        Assert.True(SpineAnalysisAlgorithm.SetImageData(Spine(), new[] { W, H, D }, new[] { 0.5f, 0.5f, 2f }));
        var mask = SpineAnalysisAlgorithm.GetSpineMask();
        // 193 = seven full slices of 25 dense voxels plus two disc slices of 9.
        Assert.Equal(7 * 25 + 2 * 9, mask.Count(b => b == 1));

        // Argument -1 gives a point on every slice: 9 points, 2 mm apart, which is the slice
        // spacing.
        Assert.True(SpineAnalysisAlgorithm.ComputeSpineCenterLine(-1));
        int n = 0; float space = 0;
        var line = SpineAnalysisAlgorithm.GetSpineCenterLine(ref n, ref space);
        Assert.Equal(9, n);
        Assert.Equal(2f, space);
        // Points are voxel (x, y, z) triples; Skip(24) leaves the ninth point, slice 8 at the
        // centroid (3, 3).
        Assert.Equal(new[] { 3f, 3f, 8f }, line.Skip(24).ToArray());

        int discs = 0;
        // Two disc centres as (x, y, z) triples, at the narrow slices 3 and 7.
        Assert.Equal(new[] { 3, 3, 3, 3, 3, 7 }, SpineAnalysisAlgorithm.GetSpineSectionCenter(ref discs));
        Assert.Equal(2, discs);

        var names = SpineAnalysisAlgorithm.GetSpineName();
        int At(int z) => Volumes.Index(W, H, 3, 3, z);
        // Each disc shares the label of the block below it: slices 0-3 are 1, 4-7 are 2 and slice
        // 8 is 3. Flat index 0 lies outside the spine.
        Assert.Equal(new byte[] { 1, 1, 2, 2, 3, 0 }, new[] { At(0), At(3), At(4), At(7), At(8), 0 }.Select(i => names[i]).ToArray());
        names = SpineAnalysisAlgorithm.GetSpineName(new float[] { 3, 3, 4, 3, 3, 6 }, 2);
        // With disc centres given at z 4 and 6, slices 4 to 6 take label 2, and slices 3 and 7 get
        // 0.
        Assert.Equal(new byte[] { 0, 2, 2, 0 }, new[] { At(3), At(4), At(6), At(7) }.Select(i => names[i]).ToArray());

        // Columns x = 0 and 3 of the horizontal image, y = 0 and 3 of the vertical one.
        Assert.True(SpineAnalysisAlgorithm.ComputeCprData(2, 1.5f));
        int[] dims = null; float[] spaces = null;
        var cpr = SpineAnalysisAlgorithm.GetCprData(ref dims, ref spaces);
        Assert.Equal(new[] { 2, 9, 2 }, dims);
        Assert.Equal(new[] { 1.5f, 2f, 1f }, spaces);
        // Each image is 2 columns by 9 rows, one row per centre point, so the second image starts
        // at index 18. Columns 1.5 mm apart are 3 voxels at 0.5 mm.
        Assert.Equal(new short[] { 100, 1000, 100, 1000 }, new[] { 0, 1, 18, 19 }.Select(i => cpr[i]).ToArray());

        // Points 4 mm apart: z 0, 2, 4 (three of at most three).
        Assert.True(SpineAnalysisAlgorithm.ComputeSectionData(3, 4f));
        var sections = SpineAnalysisAlgorithm.GetSectionData(ref dims, ref spaces);
        // Three 2×2 patches, one per section point, spaced 4 mm as requested.
        Assert.Equal(new[] { 2, 2, 3 }, dims);
        Assert.Equal(new[] { 0.5f, 0.5f, 4f }, spaces);
        // Every patch lies in the dense column, since even the disc slices keep a 3×3 core.
        Assert.All(sections, s => Assert.Equal(1000, s));
        int lines = 0, points = 0;
        var sectionLines = SpineAnalysisAlgorithm.GetSectionData(ref lines, ref points);
        // The overload with integer counts returns the section lines: 3 lines of 2 points, 18
        // floats.
        Assert.Equal((3, 2), (lines, points));
        // The last line, at z 4, runs from (2, 3) to (3, 3).
        Assert.Equal(new float[] { 2, 3, 4, 3, 3, 4 }, sectionLines.Skip(12).ToArray());

        Assert.True(SpineAnalysisAlgorithm.ComputeSpineCenterLine(1));
        line = SpineAnalysisAlgorithm.GetSpineCenterLine(ref n, ref space);
        Assert.Equal(3, n);
        // Argument 1 limits the line to the second block, z 4-6, with one point per slice.
        Assert.Equal(new[] { 4f, 5f, 6f }, new[] { line[2], line[5], line[8] });
        SpineAnalysisAlgorithm.Release();
    }

    [Fact]
    public void SpineBeforeCreate()
    {
        int n = 0; float s = 0; int[] d = null; float[] sp = null;
        // The static state is shared with SpineJob. xUnit runs the tests of one class one at a
        // time, and this test expects the state of an algorithm that was never created or has been
        // released.
        Assert.False(SpineAnalysisAlgorithm.SetImageData(Spine(), new[] { W, H, D }, new[] { 1f, 1f, 1f }));
        Assert.False(SpineAnalysisAlgorithm.ComputeSpineCenterLine());
        Assert.False(SpineAnalysisAlgorithm.ComputeCprData());
        Assert.Null(SpineAnalysisAlgorithm.GetSpineMask());
        Assert.Null(SpineAnalysisAlgorithm.GetSpineCenterLine(ref n, ref s));
        Assert.Null(SpineAnalysisAlgorithm.GetSectionData(ref d, ref sp));
    }
}

public class SemiAutoSegRibTests
{
    const int W = 8, H = 8, D = 6;

    [Fact]
    public void RibJob()
    {
        // A dense bar along x (x 1-6, y 3-4, z 2-3).
        var bar = Volumes.Filled(W, H, D, (short)100).Box(W, H, 1, 7, 3, 5, 2, 4, (short)1000);
        int[] dims = { W, H, D }; float[] spacing = { 1, 1, 1 };
        SemiAutoSegRib.Create();
        Assert.True(SemiAutoSegRib.SetImageData(bar, dims, spacing));
        int n = 0;
        // The mask is the bar thresholded at 500.
        var line = SemiAutoSegRib.CompteOneRib_CenterLine(bar.Select(v => (byte)(v > 500 ? 1 : 0)).ToArray(), dims, spacing, ref n);
        Assert.Equal(6, n);
        // The first point (1, 3.5, 2.5) is the bar's centre at x 1, midway between y 3-4 and z
        // 2-3. The fourth value is the next point's x.
        Assert.Equal(new[] { 1f, 3.5f, 2.5f, 2f }, line.Take(4).ToArray());
        Assert.True(SemiAutoSegRib.SetCenterLine(line, n, 1f));

        // The hinted row count 99 is overwritten with the line's 6 points; column 0 gives W / 4.
        int c = 0, r = 99, l = 0;
        var multi = SemiAutoSegRib.GetOneRib_Multi5CPRData(1f, ref c, ref r, ref l);
        // 2 columns, one row per line point and 5 layers, so each layer holds 12 values.
        Assert.Equal((2, 6, 5), (c, r, l));
        // Layer 2 column 1 is the line; layer 0 column 0 lies off it; layer 2 column 0 of row 0
        // lies one step along the column direction, which is not the view direction, inside the bar.
        Assert.Equal(1000, multi[2 * 12 + 1]);
        Assert.Equal(100, multi[3 * 2]);
        Assert.Equal(1000, multi[2 * 12]);

        c = 0; r = 0;
        var straight = SemiAutoSegRib.GetOneRib_CprStrainghten(ref c, ref r);
        Assert.Equal((2, 6), (c, r));
        // The straightened image equals layer 2, the middle of the five.
        Assert.Equal(multi.Skip(24).Take(12).ToArray(), straight);

        c = 3; r = 0; l = 0;
        var cross = SemiAutoSegRib.GetOneRib_CrossSection(1f, 1f, 90f, ref c, ref r, ref l);
        // The column count of 3 is kept as given, with one layer per line point.
        Assert.Equal((3, 2, 6), (c, r, l));
        Assert.Equal(3 * 2 * 6, cross.Length);
        // Row 1, column 1 of layer 0 falls inside the bar.
        Assert.Equal(1000, cross[3 + 1]);
        SemiAutoSegRib.Release();
    }

    [Fact]
    public void RibBeforeCreate()
    {
        int c = 0, r = 0, l = 0;
        Assert.False(SemiAutoSegRib.SetImageData(new short[8], new[] { 2, 2, 2 }, new[] { 1f, 1f, 1f }));
        Assert.Null(SemiAutoSegRib.GetOneRib_Multi5CPRData(1f, ref c, ref r, ref l));
        Assert.Null(SemiAutoSegRib.GetOneRib_CprStrainghten(ref c, ref r));
        Assert.Null(SemiAutoSegRib.GetOneRib_CrossSection(1f, 1f, 0f, ref c, ref r, ref l));
    }
}

public class CprCurveTests
{
    [Fact]
    public void StretchedCprJob()
    {
        // A contrast tube in slice 1, bent at (7, 2): along x at y 2, then along y at x 7.
        var v = Volumes.Filled(10, 10, 3, (short)0).Box(10, 10, 1, 8, 2, 3, 1, 2, (short)300).Box(10, 10, 7, 8, 2, 8, 1, 2, (short)300);
        var cpr = new StretchedCprAlgo();
        Assert.True(cpr.SetImageData(Volumes.Image(v, 10, 10, 3), new[] { 10, 10, 3 }, new double[] { 1, 1, 1 }));
        cpr.SetCenterLine(new float[] { 1, 2, 1, 7, 2, 1, 7, 7, 1 });
        cpr.SetBlendMode(2);
        cpr.SetBlendThickness(2);
        // Columns run along (0,0,1) at 1 mm, centred on the line, so column 2 is z 1 and column 0
        // is z -1. Blend mode 2 with thickness 2 averages y-1, y and y+1.
        var m = cpr.ComputeCpr(new float[] { 0, 1, 0 }, new float[] { 0, 0, 1 }, 1f, 1f, 2);

        // 11 mm of line: rows every 1 mm, 5 columns along z.
        Assert.Equal((5, 12, 12), (m.Col, m.Row, m.CprPathNums));
        // Cumulative length: 6 mm along x and then 5 mm along y, so the last of the 12 rows sits
        // at 11.
        Assert.Equal(11f, m.CenterLinePath[11]);
        // Mean across y: (0 + 300 + 0) / 3 on the x leg, inside the tube on the y leg; z -1 is outside.
        Assert.Equal(new short[] { -1024, 100, 300, 200 }, new[] { 0, 2, 8 * 5 + 2, 11 * 5 + 2 }.Select(i => m.CprImageData[i]).ToArray());
        Assert.Equal(3, m.CprPointsNum);
        // All columns come first, then all rows. The three control points sit in column 2, at rows
        // 0, 6 (the bend) and 11.
        Assert.Equal(new float[] { 2, 2, 2, 0, 6, 11 }, m.CenterLinePoints);
        Assert.Equal(6, cpr.GetPointIndexPathCpr(1));

        int cols = 0, rows = 0;
        Assert.Equal(m.CprImageData, cpr.GetCprRoi(ref cols, ref rows));
        Assert.Equal((5, 12), (cols, rows));
        // Column 3 is one step along z from the line and row 8 is (7, 4), so the point is (7, 4,
        // 2).
        Assert.Equal(new float[] { 7, 4, 2 }, cpr.GetPoint3DFrom2D(new float[] { 3, 8 }));

        cpr.SetCenterLine(new float[] { 1, 2, 1 });
        // A single-point line gives no CPR.
        Assert.Null(cpr.ComputeCpr(new float[] { 0, 1, 0 }, new float[] { 0, 0, 1 }, 1f, 1f, 2));
        cpr.Release();
    }

    [Fact]
    public void SubdivideCurveJob()
    {
        // In mm (x spacing 2): (0, 0), (2, 3), (4, 0); one pass moves the middle to (2, 1).
        var curve = new SubdivideCurveAlgo().ComputeSubdivideCurve3D(new float[] { 0, 1, 2 }, new float[] { 0, 3, 0 },
            new float[] { 0, 0, 0 }, new[] { 2f, 1f, 1f }, 3, 2f, 1);
        // Points at 0, 2 and 4 mm along the 4.47 mm curve, and its end.
        Assert.Equal(4, curve.CurvePointNumsSubdivid);
        float f = 2 / (float)System.Math.Sqrt(5);
        // 2 mm along the first leg, direction (2,1)/√5, gives x 4/√5 mm, which is column 2/√5 at x
        // spacing 2. The 4 mm point lies 4 − √5 mm past the middle on the leg (2,−1)/√5, giving
        // column 4/√5 and row 2 − 4/√5.
        Assert.Equal(new[] { 0, f, 2 * f, 2 }, curve.PointColumnArraySubdivide, new Near());
        Assert.Equal(new[] { 0, f, 2 - 2 * f, 0 }, curve.PointRowArraySubdivide, new Near());
        Assert.All(curve.PointLayerArraySubdivide, z => Assert.Equal(0, z));
    }

    class Near : System.Collections.Generic.IEqualityComparer<float>
    {
        /// <summary>
        /// The 1e-4 tolerance absorbs float rounding in the √5 terms.
        /// </summary>
        public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 1e-4; }
        /// <summary>
        /// A constant hash makes values within tolerance hash alike, as equal values must.
        /// </summary>
        public int GetHashCode(float a) { return 0; }
    }
}
