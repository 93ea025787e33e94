// Plain stand-ins for the native region growers (VascularRegionGrowWrapper, OrganRegionGrowWrapper,
// BoneDeleteWrapper, VascularRegionGrowAlgoWrapper, OrganRegionGrowAlgoWrapper and the liver lesion,
// supply and vessel growers); no clinical growing is attempted. All share the grow rule: the
// 6-connected voxels whose value is within 100 of the seed voxel's value, handed out as flat indices.
using System;

public unsafe class RegionGrower
{
    Volume volume;
    int seed;
    protected readonly Results results = new Results();

    public void SetData(short* p, int w, int h, int d) { volume = new Volume(p, w, h, d, 1, 1, 1); }
    public void InitialSeedPosition(int s) { seed = s; }

    /// <summary>The grown region's flat indices; the buffer stays valid until the next grow or Dispose.</summary>
    protected int* Grow(out int count)
    {
        short[] v = volume.V;
        int seedValue = v[seed];
        var region = StandIn.FloodFill(volume.W, volume.H, volume.D, new[] { seed }, j => Math.Abs(v[j] - seedValue) <= StandIn.GrowRange);
        count = region.Count;
        return results.Put("region", region.ToArray());
    }
}

public unsafe class RegionGrowWrapper : RegionGrower
{
    public int* m_RegionGrowPoints;
    public int m_RegionGrowPointsNumber;

    public void ComputeRegionGrow() { m_RegionGrowPoints = Grow(out m_RegionGrowPointsNumber); }

    public void Dispose()
    {
        results.Free();
        m_RegionGrowPoints = null;
        m_RegionGrowPointsNumber = 0;
    }
}

public class VascularRegionGrowWrapper : RegionGrowWrapper { }
public class OrganRegionGrowWrapper : RegionGrowWrapper { }
public class BoneDeleteWrapper : RegionGrowWrapper { }
public class OrganRegionGrowAlgoWrapper : RegionGrowWrapper { }

public class VascularRegionGrowAlgoWrapper : RegionGrowWrapper
{
    /// <summary>The grow rule is the same in the cardiac model.</summary>
    public void CardiacModelOn() { }
}

public unsafe class LiverNidusRegionGrowWapper : RegionGrower
{
    public int* m_LiverNidusRegionPoints;
    public int m_LiverNidusRegionPointsNum;

    public void ComputeRegionGrow() { m_LiverNidusRegionPoints = Grow(out m_LiverNidusRegionPointsNum); }
}

public unsafe class LiverSupplyRegionGrowWapper : RegionGrower
{
    public int* m_LiverSupplyRegionPoints;
    public int m_LiverSupplyRegionPointsNum;

    public void ComputeRegionGrow() { m_LiverSupplyRegionPoints = Grow(out m_LiverSupplyRegionPointsNum); }
}

public unsafe class LiverVesselRegionGrowWapper : RegionGrower
{
    public int* m_LiverVesselRegionPoints;
    public int m_LiverVesselRegionPointsNum;

    public void ComputeRegionGrow() { m_LiverVesselRegionPoints = Grow(out m_LiverVesselRegionPointsNum); }
}
