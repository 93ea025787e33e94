using System.Linq;
using Melvevan.WS.Algorithm;
using Melvevan.WS.Renderer;
using Xunit;

public class VesselMaskAndCentreLineTests
{
    const int W = 12, H = 8, D = 6;
    static readonly int[] Dims = { W, H, D };
    static int I(int x, int y, int z) { return Volumes.Index(W, H, x, y, z); }
    static short[] Empty() { return Volumes.Filled(W, H, D, (short)0); }
    static byte[] Mask(short[] v, System.Func<short, int, bool> rule) { return v.Select((s, i) => (byte)(rule(s, i) ? 1 : 0)).ToArray(); }
    /// <summary>A centroid line at (x, y) over slices 0..n-1.</summary>
    static float[] Line(float x, float y, int n) { return Enumerable.Range(0, n).SelectMany(z => new[] { x, y, z }).ToArray(); }

    /// <summary>Tube A (2x2, all slices, left band), tube B (1x1, slices 0-4, right band), bone block (middle band).</summary>
    static short[] Vol()
    {
        return Empty().Box(W, H, 1, 3, 1, 3, 0, D, (short)300).Box(W, H, 9, 10, 5, 6, 0, 5, (short)300).Box(W, H, 5, 7, 2, 6, 0, D, (short)1000);
    }

    [Theory, InlineData(2), InlineData(3)]
    public void VesselAnalysisAlgo_MasksLinesPairLineAndPick(int proto)
    {
        var v = Vol();
        var img = Volumes.Image(v, W, H, D);
        var algo = new VesselAnalysisAlgo(img, proto);
        Assert.Equal(v, algo.GetImageData);
        Assert.True(algo.CanComputeBoneMarkAuto());
        Assert.True(algo.CanComputeVesselMarkAuto());
        Assert.Equal(Mask(v, (s, i) => s >= 500), algo.GetBoneMask());
        Assert.Equal(Mask(v, (s, i) => s == 300), algo.GetVesselMaskAuto());

        Assert.True(algo.CanAutoComputeCenterLine());
        Assert.Equal(2, algo.GetUnnamedLines());
        Assert.Equal(new[] { Line(1.5f, 1.5f, D), Line(9, 5, 5) }, algo.GetUnNamedCenterLines());
        // Named lines: only the non-empty ones count, and the count adds up until InitAlgo.
        float[] left = null, right = null, aorta = null;
        algo.GetCenterLine(ref left, ref right, ref aorta);
        Assert.Equal(Line(1.5f, 1.5f, D), left);
        Assert.Equal(Line(9, 5, 5), right);
        Assert.Null(aorta);
        Assert.Equal(2, algo.NamedLinesNums);
        algo.GetCenterLine(ref left, ref right, ref aorta);
        Assert.Equal(4, algo.NamedLinesNums);

        // Pair line on a diagonal, as points and as flat indices marked in vtkImage1.
        var path = new[] { I(0, 0, 0), I(1, 1, 1), I(2, 2, 2), I(3, 3, 3) };
        Assert.Equal(new float[] { 0, 0, 0, 1, 1, 1, 2, 2, 2, 3, 3, 3 }, algo.GetPariLine(path[0], path[3]));
        Assert.Equal(path, algo.GetPairLineVesselMark(path[0], path[3]));
        var image1 = Volumes.Image(Empty(), W, H, D);
        algo.GetPairLineVesselMark(path[0], path[3], image1, Volumes.Image(Empty(), W, H, D));
        Assert.Equal(Mask(Empty(), (s, i) => path.Contains(i)), Mask(DataHelper.GetShortArray(image1), (s, i) => s == 1));

        // Brightest voxel along row y=5 of slice 2 is the first bone voxel.
        Assert.Equal(I(5, 5, 2), algo.PickPoint(new float[] { 0, 5, 2 }, new float[] { 11, 5, 2 }));

        // Manual mask: the seed (col, row, layer) grows tube B only; a seed off the contrast grows nothing.
        Assert.Equal(Mask(v, (s, i) => s == 300 && i % W == 9), algo.GetVesselMaskManual(9, 5, 2));
        Assert.Null(algo.GetVesselMaskManual(0, 7, 0));

        Assert.True(algo.InitAlgo(img));
        Assert.Equal(0, algo.NamedLinesNums);
        algo.Dispose();
    }

    [Fact]
    public void VesselAnalysisAlgo_HeadProtocolsTakeMasksFromHeadAndLinesFromBscta()
    {
        // The BSCTA volume holds tube A only.
        var bscta = new BSCTAAlgoModel();
        Assert.True(bscta.SetImageDataCTA(Volumes.Image(Empty().Box(W, H, 1, 3, 1, 3, 0, D, (short)300), W, H, D)));
        Assert.True(bscta.SetImageDataCT(Empty(), Dims, new float[] { 1, 1, 1 }));
        foreach (int proto in new[] { 0, 1 })
        {
            bscta.ComputeBoneMarkAuto();
            var v = Vol();
            var algo = new VesselAnalysisAlgo(Volumes.Image(v, W, H, D), proto);
            algo.SetBSCTAAlgo(bscta.GetBSCTAProcessWapper());
            Assert.True(algo.CanComputeBoneMarkAuto());
            Assert.Equal(Mask(v, (s, i) => s >= 500), algo.GetBoneMask());
            Assert.True(algo.CanComputeVesselMarkAuto());
            Assert.Equal(Mask(v, (s, i) => s == 300), algo.GetVesselMaskAuto());
            Assert.True(algo.CanAutoComputeCenterLine());
            Assert.Equal(1, algo.GetUnnamedLines());
            Assert.Equal(new[] { Line(1.5f, 1.5f, D) }, algo.GetUnNamedCenterLines());
            // Tube B is in the head volume but not in the BSCTA one, which grows the manual mask.
            Assert.Null(algo.GetVesselMaskManual(9, 5, 2));
            algo.Dispose();
        }
    }

    [Fact]
    public void BoneRemoveAlgoModel_SwitchesWrapperWithProtoIndex()
    {
        var v = Vol();
        var model = new BoneRemoveAlgoModel();
        model.SetImageData(v, Dims, new float[] { 1, 1, 1 });
        Assert.True(model.InitAlgo(v));
        Assert.Same(v, model.GetImageData);
        var bone = Mask(v, (s, i) => s >= 500);
        var vessel = Mask(v, (s, i) => s == 300);
        foreach (int proto in new[] { 2, 0, 3 })
        {
            model.SetProtoIndex(proto);
            Assert.Equal(new byte[v.Length], model.GetBoneMask());
            Assert.True(model.CanComputeBoneMarkAuto());
            Assert.True(model.CanComputeVesselMarkAuto());
            Assert.Equal(bone, model.GetBoneMask());
            Assert.Equal(vessel, model.GetVesselMaskAuto());
        }
        // Clear releases the abdomen wrapper only: the limbs wrapper in use keeps its marks.
        model.Clear();
        Assert.Null(model.GetImageData);
        Assert.Equal(bone, model.GetBoneMask());
        model.Dispose();

        // Clear after a head-only start, with no abdomen wrapper, still drops the image.
        var head = new BoneRemoveAlgoModel();
        head.SetImageData(v, Dims, new float[] { 1, 1, 1 });
        head.SetProtoIndex(0);
        head.Clear();
        Assert.Null(head.GetImageData);
        head.Dispose();
    }

    [Fact]
    public void BSCTAAlgoModel_MasksFromCtaAndCtAndQuadrantLines()
    {
        // Four tubes, one per quadrant, and a block that is contrast in the CTA but dense in the CT.
        var cta = Empty().Box(W, H, 1, 2, 1, 2, 0, D, (short)300).Box(W, H, 1, 2, 6, 7, 0, D, (short)300)
            .Box(W, H, 10, 11, 1, 2, 0, D, (short)300).Box(W, H, 10, 11, 6, 7, 0, D, (short)300).Box(W, H, 5, 7, 3, 5, 0, D, (short)300);
        var ct = Empty().Box(W, H, 5, 7, 3, 5, 0, D, (short)1000);
        var spacing = new double[] { 1, 1, 1 };
        var model = new BSCTAAlgoModel();
        Assert.True(model.SetImageDataCTA(cta, Dims, spacing));
        Assert.True(model.SetImageDataCT(Volumes.Image(ct, W, H, D)));
        Assert.Equal(W * H * D, model.DataLength);
        Assert.True(model.ComputeBoneMarkAuto());
        var bone = model.GetBoneMask();
        Assert.Equal(Mask(ct, (s, i) => s >= 500), bone);
        Assert.Equal(Mask(cta, (s, i) => s == 300 && ct[i] < 500), model.GetVesselMask());
        Assert.True(model.CanAutoComputeCenterLine());

        // Given a vessel mark that holds the bone block too, the lines come from vessel less bone.
        var vessel = Mask(cta, (s, i) => s == 300);
        model.ComputeCenterLineBoneRemove(cta, bone, vessel, Dims, spacing);
        Assert.Equal(vessel, model.GetVesselMask());
        Assert.Equal(Line(1, 1, D), model.GetLeftCarotid());
        Assert.Equal(Line(1, 6, D), model.GetLeftVertebral());
        Assert.Equal(Line(10, 1, D), model.GetRightCarotid());
        Assert.Equal(Line(10, 6, D), model.GetRightVertebral());

        // Without the right vertebral tube its getter returns null.
        model.ComputeCenterLineBoneRemove(Volumes.Image(cta, W, H, D), bone, vessel.Box(W, H, 10, 11, 6, 7, 0, D, (byte)0));
        Assert.Null(model.GetRightVertebral());
        Assert.Equal(Line(1, 1, D), model.GetLeftCarotid());
        model.Release();
    }
}
