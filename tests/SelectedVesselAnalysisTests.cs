/*
 * Checks the vessel-section analysis that CoronaryAnalysisAlgo and VesselAnalysisAlgo share,
 * running each test once per class through dynamic so the same calls reach either. Algo builds the
 * phantom tube, attaches it and selects a straight line of points along it. All later calls work
 * from that selection, and a new selection replaces the old one: straightening, the section stack,
 * areas and narrowing, axes, and calcification.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Kitware.VTK;
using Melvevan.WS.Algorithm;
using Melvevan.WS.Renderer;
using Xunit;

/// <summary>
/// Analysis along a selected vessel, run through CoronaryAnalysisAlgo (coronary = true) and through
/// VesselAnalysisAlgo on the abdomen protocol (false); both have the same vessel-analysis members.
/// The tube runs along z at x, y = 8: lumen x 7..9, y 7..10 (12 voxels of 0.25 mm²), narrowed to
/// 6, 1 and 4 voxels in layers 2, 3 and 4, with a dense spot at x 6, y 8..9 in layer 6.
/// </summary>
public class SelectedVesselAnalysisTests
{
    const int W = 20, D = 8, S = 5; // sections are W/4 = 5 square, x 6..10, y 6..10

    static dynamic Algo(bool coronary, int points = D) => Algo(coronary, out _, points);

    /// <summary>select(n) selects a line of n points along the tube.</summary>
    static dynamic Algo(bool coronary, out Func<int, bool> select, int points = D)
    {
        var v = Volumes.Filled(W, W, D, (short)50).Box(W, W, 7, 10, 7, 11, 0, 2, (short)300)
            .Box(W, W, 7, 10, 7, 11, 5, 8, (short)300).Box(W, W, 7, 10, 7, 9, 2, 3, (short)300)
            .Box(W, W, 8, 9, 8, 9, 3, 4, (short)300).Box(W, W, 8, 10, 8, 10, 4, 5, (short)300)
            .Box(W, W, 6, 7, 8, 10, 6, 7, (short)900);
        var image = Volumes.Image(v, W, W, D, 0.5, 0.5, 2);
        // Centre points are in voxel indices, one per layer at (8, 8, z).
        float[] Line(int n) => Enumerable.Range(0, n).SelectMany(z => new float[] { 8, 8, z }).ToArray();
        dynamic algo;
        if (coronary)
        {
            var c = new CoronaryAnalysisAlgo();
            c.SetVesselModel();
            select = n => c.SetSelectVesselData(image, Line(n));
            algo = c;
        }
        else
        {
            var a = new VesselAnalysisAlgo(image, 2);
            select = n => a.SetSelectVesselData(Line(n));
            algo = a;
        }
        // Selection succeeds only with at least two points.
        Assert.Equal(points >= 2, select(points));
        return algo;
    }

    [Theory]
    [InlineData(true, 0.5, new short[] { 50, 300, 300, 300, 300 })] // y 6..10
    [InlineData(false, 1.0, new short[] { 50, 50, 300, 300, 50 })] // y 4, 6, .., 12
    public void StraightensOneRowPerPointAtTheFixedSpacing(bool coronary, double spacing, short[] row0)
    {
        // One row per centre point, five samples across. The coronary form samples every 0.5 mm,
        // one voxel, centred on y 8; the abdomen form samples every 1 mm, two voxels, so its row
        // spans y 4 to 12.
        vtkImageData image = Algo(coronary).GetStraightenImage(90f, 5);
        Assert.Equal(new[] { 5, D, 1 }, image.GetDimensions());
        // The z spacing of this single-layer image is reported as 0.
        Assert.Equal(new[] { spacing, spacing, 0 }, image.GetSpacing());
        Assert.Equal(row0, DataHelper.GetShortArray(image).Take(5));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void StacksOneAxialPatchPerPointAtTheFixedLayerSpacing(bool coronary)
    {
        vtkImageData stack = Algo(coronary).GetVesselSectionInfo();
        Assert.Equal(new[] { S, S, D }, stack.GetDimensions());
        double[] spacing = stack.GetSpacing();
        Assert.Equal(new[] { 0.5, 0.5 }, spacing.Take(2));
        // The layer spacing is 1.2 mm, not the 2 mm slice spacing.
        Assert.Equal(1.2, spacing[2], 5);
        short[] v = DataHelper.GetShortArray(stack);
        // Row 1 of layer 0 is y 7 over x 6..10, and the lumen fills x 7..9.
        Assert.Equal(new short[] { 50, 300, 300, 300, 50 }, v.Skip(S).Take(S));
        // Layer 3, row 2 is y 8, where only the single lumen voxel at x 8 is dense.
        Assert.Equal(new short[] { 50, 50, 300, 50, 50 }, v.Skip(3 * S * S + 2 * S).Take(S));
        // Layer 6, row 2, column 0 is x 6, y 8: the 900 spot.
        Assert.Equal(900, v[6 * S * S + 2 * S]);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void FindsTheNarrowestSectionBetweenItsBeginAndEnd(bool coronary)
    {
        var a = Algo(coronary);
        // Areas are lumen voxels times 0.25 mm², so 12 gives 3, 6 gives 1.5, 1 gives 0.25 and 4
        // gives 1. Layer 6 stays at 3, so the 900 spot is not counted.
        Assert.Equal(new[] { 3, 3, 1.5f, 0.25f, 1, 3, 3, 3 }, (float[])a.GetAllVesselSectionArea());
        NarrowModel m = a.NarrowAnalysis();
        // Begin and end match the nearest layer on each side whose area is at least the mean:
        // layers 2 and 4 fall below 2.22, and layers 1 and 5 do not.
        Assert.Equal((3, 1, 5), (m.NarrowIndex, m.NarrowBeginIndex, m.NarrowEndIndex)); // mean area 2.22
        Assert.Equal(1 - 0.25 / 3, m.NarrowValue, 5);
        // 71 = 12+12+6+1+4+12+12+12, the lumen voxels of all eight layers, again without the 900
        // spot.
        Assert.Equal(71, m.VesselMarkSection.Sum(b => b));
        // Layer 3, row 2, column 2 is the single voxel at x 8, y 8.
        Assert.Equal(1, m.VesselMarkSection[3 * S * S + 2 * S + 2]);
        float two = a.GetNarrowRateByTow(2, 5, 3), single = a.GetNarrowRateBySingle(2, 3);
        // 2.25 is the mean of the areas of layers 2 and 5: (1.5 + 3) / 2.
        Assert.Equal(1 - 0.25 / 2.25, two, 5);
        // The reference is layer 2's area of 1.5.
        Assert.Equal(1 - 0.25 / 1.5, single, 5);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void MeasuresTheContourAndAxesOfASection(bool coronary)
    {
        var a = Algo(coronary, out Func<int, bool> select);
        float[] longs = a.GetAllLongAxis(), shorts = a.GetAllShortAxis(); // first, right after the selection
        Assert.Equal(Math.Sqrt(5) / 2, longs[2], 4); // layer 2: lumen x 1..3, y 1..2
        // The short axis is the width across the long axis. Corners (3,1) and (1,2) lie 2/√5
        // pixels either side of the diagonal (1,1)-(3,2), so the width is 4/√5 pixels, or 2/√5 mm.
        Assert.Equal(2 / Math.Sqrt(5), shorts[2], 4);
        Assert.Equal((0f, 0f), (longs[3], shorts[3])); // a single pixel
        SelectedSectionModel s = a.GetSelectedSectionInfo(0); // lumen x 1..3, y 1..4 of the section
        // A 3×4 block has 10 border pixels: 12 minus the 2 inner ones.
        Assert.Equal(10, s.ConterPointNums);
        // The border as pixel (x, y) pairs in row order: (1,1), (2,1), (3,1), (1,2), (3,2).
        Assert.Equal(new float[] { 1, 1, 2, 1, 3, 1, 1, 2, 3, 2 }, s.ContourPoints.Take(10));
        Assert.Equal((new Point(1, 1), new Point(3, 4)), (s.LongAxisPoint1, s.LongAxisPoint2));
        Assert.Equal(Math.Sqrt(13) / 2, s.LongAxisLength, 4);
        Assert.Equal((new Point(3, 1), new Point(1, 4)), (s.ShortAxisPoint1, s.ShortAxisPoint2));
        // (3,1) and (1,4) are the border pixels farthest either side of the long axis, ±6/√13
        // pixels from it. The length is therefore 12/√13 pixels times 0.5 mm, not their distance
        // apart.
        Assert.Equal(6 / Math.Sqrt(13), s.ShortAxisLength, 4);
        select(4); // a shorter line: the axes of its own four sections
        Assert.Equal(longs.Take(4), (float[])a.GetAllLongAxis());
        Assert.Equal(shorts.Take(4), (float[])a.GetAllShortAxis());
    }

    [Theory, InlineData(true), InlineData(false)]
    public void MarksTheCalcificationOfTheSections(bool coronary)
    {
        var a = Algo(coronary);
        a.VesselCalcificationAnalysis();
        byte[] layer = a.CalcificationMarkSection2D(6);
        // Indices 10 and 15 are column 0 of rows 2 and 3, that is x 6 at y 8 and 9: the 900 spot.
        Assert.Equal(new[] { 10, 15 }, Enumerable.Range(0, S * S).Where(i => layer[i] == 1));
        vtkImageData mask = a.CalcificationMarkSection3D();
        Assert.Equal(new[] { S, S, D }, mask.GetDimensions());
        var all = new byte[S * S * D];
        Marshal.Copy(mask.GetScalarPointer(), all, 0, all.Length);
        // The same two pixels offset by layer 6: 6·25 + 10 and 6·25 + 15.
        Assert.Equal(new[] { 160, 165 }, Enumerable.Range(0, all.Length).Where(i => all[i] == 1));
        // The spot's pixels in the section as (x, y) pairs.
        Assert.Equal(new float[] { 0, 2, 0, 3 }, (float[])a.CalcificationContourPoints2D(6));
        Assert.Empty((float[])a.CalcificationContourPoints2D(0));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void ReturnsNullWhenTheWrapperFails(bool coronary)
    {
        var a = Algo(coronary);
        // Layer D is one past the last section.
        Assert.Null(a.GetSelectedSectionInfo(D));
        var none = Algo(coronary, 0); // no centre line, so no section
        Assert.Null(none.NarrowAnalysis());
        Assert.Null(none.GetSelectedSectionInfo(0));
        Assert.Null(none.GetAllVesselSectionArea());
    }
}
