// Stands in for the native head-and-neck CTA wrapper BSCTAProcessWapper (CTA with an optional plain
// CT). A plain stand-in, not a clinical algorithm: bone = dense voxels of the CT when one was set,
// else of the CTA; vessel = contrast voxels of the CTA outside the bone; the four named lines are the
// centroid lines of vessel-less-bone in x/y quadrants. The rest is the shared vessel-wrapper base.
using System;
using System.Linq;

public unsafe class BSCTAProcessWapper : VesselAnalysisWapperBase
{
    Volume ct;

    public bool SetImageDataCTA(short* p, int w, int h, int d, float sx, float sy, float sz) { return SetImageData(p, w, h, d, sx, sy, sz); }

    public bool SetImageDataCT(short* p, int w, int h, int d, float sx, float sy, float sz)
    {
        ct = new Volume(p, w, h, d, sx, sy, sz);
        return ct.V.Length > 0;
    }

    /// <summary>Returns whether the bone mark has a voxel.</summary>
    public override bool ComputeBoneMarkAuto()
    {
        bool any = SetBone(StandIn.Mask((ct ?? Img).V, StandIn.IsDense));
        SetVessel(Less(StandIn.Mask(Img.V, StandIn.IsContrast), Bone));
        return any;
    }

    public byte* GetBoneMask() { return GetBoneMark(); }
    public byte* GetVesselMask() { return GetVesselMark(); }

    /// <summary>Takes the image and both marks as its own, then computes the lines of vessel less bone.</summary>
    public void ComputeCenterLineBoneRemove(short* p, byte* bone, byte* vessel, int w, int h, int d, float sx, float sy, float sz)
    {
        SetImageData(p, w, h, d, sx, sy, sz);
        SetBone(StandIn.Copy(bone, w * h * d));
        SetVessel(StandIn.Copy(vessel, w * h * d));
        ComputeLines(Less(Vessel, Bone), Quadrant("leftCarotid", false, false), Quadrant("leftVertebral", false, true),
            Quadrant("rightCarotid", true, false), Quadrant("rightVertebral", true, true));
    }

    public float* GetLeftCarotid(int* n) { return Line("leftCarotid", n); }
    public float* GetLeftVertebral(int* n) { return Line("leftVertebral", n); }
    public float* GetRightCarotid(int* n) { return Line("rightCarotid", n); }
    public float* GetRightVertebral(int* n) { return Line("rightVertebral", n); }

    public override void Release() { ct = null; base.Release(); }

    static byte[] Less(byte[] a, byte[] b) { return a.Select((v, i) => b[i] != 0 ? (byte)0 : v).ToArray(); }

    /// <summary>Right: x &gt;= W/2, else left; back (vertebral): y &gt;= H/2, else front (carotid).</summary>
    (string, Func<int, int, bool>) Quadrant(string name, bool right, bool back)
    {
        int w = Img.W, h = Img.H;
        return (name, (x, y) => (2 * x >= w) == right && (2 * y >= h) == back);
    }
}
