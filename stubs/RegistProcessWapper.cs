// Plain stand-in for the native RegistProcessWapper (CT to CTA registration); no registration is
// attempted. ComputerRegist resamples the CT onto the CTA grid: each CTA voxel takes the CT voxel
// nearest to the same physical position (origin 0 for both), -1024 outside the CT.
public unsafe class RegistProcessWapper
{
    int registMode;
    Volume cta, ct, ct1, ct3;
    short* imageDataFix, liverCT1Fix, liverCT3Fix;
    int runs;
    readonly Results results = new Results();

    public void SetRegistMode(int mode) { registMode = mode; }
    /// <summary>No rough or elastic step is attempted, so these settings are not kept.</summary>
    public void SetRoughRegFlag(bool flag) { }
    public void SetElasticZoomCoefficient(float first, float second) { }

    public void SetImageDataCTA(short* p, int w, int h, int d, float sx, float sy, float sz)
    {
        cta = new Volume(p, w, h, d, sx, sy, sz);
    }

    public void SetImageDataCT(short* p, int w, int h, int d, float sx, float sy, float sz)
    {
        ct = new Volume(p, w, h, d, sx, sy, sz);
    }

    public void SetImageDataCT(short* p1, int w1, int h1, int d1, float sx1, float sy1, float sz1,
        short* p3, int w3, int h3, int d3, float sx3, float sy3, float sz3)
    {
        ct1 = new Volume(p1, w1, h1, d1, sx1, sy1, sz1);
        ct3 = new Volume(p3, w3, h3, d3, sx3, sy3, sz3);
    }

    /// <summary>Mode 4 resamples both CTs of the two-volume form, any other mode the one CT last set.</summary>
    public void ComputerRegist()
    {
        if (registMode == 4)
        {
            liverCT1Fix = Resample(ct1);
            liverCT3Fix = Resample(ct3);
        }
        else imageDataFix = Resample(ct);
    }

    /// <summary>Each run writes a new buffer, so earlier results stay valid until Release.</summary>
    short* Resample(Volume source)
    {
        var fixedData = new short[cta.V.Length];
        for (int z = 0; z < cta.D; z++)
            for (int y = 0; y < cta.H; y++)
                for (int x = 0; x < cta.W; x++)
                    fixedData[cta.Index(x, y, z)] = source.Sample(x * cta.Sx / source.Sx, y * cta.Sy / source.Sy, z * cta.Sz / source.Sz);
        return results.Put("run" + runs++, fixedData);
    }

    public short* GetImageDataFix() { return imageDataFix; }
    public short* GetLiverImageDataCT1Fix() { return liverCT1Fix; }
    public short* GetLiverImageDataCT3Fix() { return liverCT3Fix; }

    public void Release()
    {
        results.Free();
        imageDataFix = liverCT1Fix = liverCT3Fix = null;
    }
}
