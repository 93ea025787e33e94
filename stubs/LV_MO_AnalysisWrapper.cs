// Plain stand-in for the native LV_MO_AnalysisWrapper (left ventricle and myocardium analysis over
// several cardiac phases); no clinical algorithm. Run labels contrast voxels 1 (LV blood pool) and
// soft voxels 2 (myocardium); update derives the volumes, the functional values, the polar maps and
// the LV axis from those labels by the plain rules of the issue.
using System;
using System.Collections.Generic;
using System.Linq;

public unsafe class LV_MO_AnalysisWrapper
{
    const int Sectors = 36;
    public int m_ESIndex, m_EDIndex, m_PolarMapColumns, m_PolarMapRows;
    public float* m_ES_PolarMap, m_ED_PolarMap, m_Thick_PolarMap, m_Motion_PolarMap;
    public float m_EF, m_EDV, m_ESV, m_SV, m_CO, m_MM, m_SI, m_CI, m_MOV, m_MMI, m_BSA;
    Volume vol;
    int series, slices, perSeries;
    float hr, height, weight;
    float[] axis;
    byte* labels;
    float* volumes, bottom, top, coordinate;
    readonly Results results = new Results();

    /// <summary>RepeatSetData hands the same sizes again, so they are not kept here.</summary>
    public bool SetAllDims(int w, int h, int layer, int count) { return true; }

    /// <summary>The seriesNum series lie one after another; dims[2] counts the slices of all of them.</summary>
    public bool RepeatSetData(short* data, int* dims, float* spacing, int seriesNum)
    {
        vol = new Volume(data, dims[0], dims[1], dims[2], spacing[0], spacing[1], spacing[2]);
        series = seriesNum;
        slices = dims[2] / seriesNum;
        perSeries = dims[0] * dims[1] * slices;
        return dims[2] % seriesNum == 0;
    }

    public void SetHR(float v) { hr = v; }
    public void SetHeight(float v) { height = v; }
    public void SetWeight(float v) { weight = v; }

    /// <summary>Labels 1 (contrast) and 2 (soft); ED is the series of greatest LV volume, ES of least.</summary>
    public void Run()
    {
        labels = results.Put("labels", vol.V.Select(v => (byte)(StandIn.IsContrast(v) ? 1 : StandIn.IsSoft(v) ? 2 : 0)).ToArray());
        var lv = LvVolumes();
        m_EDIndex = Array.IndexOf(lv, lv.Max());
        m_ESIndex = Array.IndexOf(lv, lv.Min());
        update();
    }

    public byte* Get_LV_MO_Mask() { return labels; }
    public float* Get_All_LV_Volumes() { return volumes; }
    public float* GetCoordinateBottom() { return bottom; }
    public float* GetCoordinateTop() { return top; }
    public float* GetCoordinate() { return coordinate; }

    /// <summary>The voxels of series s that carry the label, as flat indices within the series.</summary>
    List<int> Labelled(int s, int label)
    {
        var found = new List<int>();
        for (int i = 0; i < perSeries; i++) if (labels[s * perSeries + i] == label) found.Add(i);
        return found;
    }

    float Ml { get { return vol.Sx * vol.Sy * vol.Sz / 1000; } }

    float[] LvVolumes() { return Enumerable.Range(0, series).Select(s => Labelled(s, 1).Count * Ml).ToArray(); }

    /// <summary>The LV centroid (x, y, z within the series) of each slice of series s that holds LV voxels.</summary>
    List<float> Centres(int s) { return StandIn.CentroidLine(Labelled(s, 1), vol.W, vol.H); }

    public void update()
    {
        var lv = LvVolumes();
        volumes = results.Put("volumes", lv);
        m_EDV = lv[m_EDIndex];
        m_ESV = lv[m_ESIndex];
        m_SV = m_EDV - m_ESV;
        m_EF = m_SV / m_EDV * 100;
        m_CO = m_SV * hr / 1000;
        m_BSA = (float)Math.Sqrt(height * weight / 3600);
        m_SI = m_SV / m_BSA;
        m_CI = m_CO / m_BSA;
        m_MOV = Labelled(m_EDIndex, 2).Count * Ml;
        m_MM = m_MOV * 1.05f;
        m_MMI = m_MM / m_BSA;

        m_PolarMapRows = slices;
        m_PolarMapColumns = Sectors;
        float[] ed = PolarMap(m_EDIndex, 1), es = PolarMap(m_ESIndex, 1);
        m_ED_PolarMap = results.Put("ed", ed);
        m_ES_PolarMap = results.Put("es", es);
        m_Thick_PolarMap = results.Put("thick", PolarMap(m_EDIndex, 2));
        m_Motion_PolarMap = results.Put("motion", ed.Select((v, i) => v - es[i]).ToArray());

        var c = Centres(m_EDIndex);
        int n = c.Count / 3;
        float[] Point(int k) => c.Skip(3 * k).Take(3).ToArray();
        bottom = results.Put("bottom", Point(0));
        top = results.Put("top", Point(n - 1));
        coordinate = results.Put("coordinate", axis ?? Point(0).Concat(Point((n - 1) / 2)).Concat(Point(n - 1)).ToArray());
    }

    /// <summary>
    /// Voxels of the label in series s per slice (row) and 10-degree sector (column) around that
    /// slice's LV centroid; sector k spans angles [10k, 10k + 10) from +x towards +y.
    /// </summary>
    float[] PolarMap(int s, int label)
    {
        var map = new float[slices * Sectors];
        var c = Centres(s);
        var centre = Enumerable.Range(0, c.Count / 3).ToDictionary(k => (int)c[3 * k + 2], k => 3 * k);
        int wh = vol.W * vol.H;
        foreach (int i in Labelled(s, label))
            if (centre.TryGetValue(i / wh, out int k))
            {
                double deg = Math.Atan2(i / vol.W % vol.H - c[k + 1], i % vol.W - c[k]) * 180 / Math.PI;
                map[i / wh * Sectors + (int)((deg + 360) % 360 / 10)]++;
            }
        return map;
    }

    /// <summary>Nine values (three x, y, z points) that GetCoordinate returns from now on.</summary>
    public void Modify_MO_Axis(int* p)
    {
        axis = StandIn.Copy(p, 9).Select(v => (float)v).ToArray();
        coordinate = results.Put("coordinate", axis);
    }

    /// <summary>Copies the mask of series index over that series' labels.</summary>
    public void Modify_MO_Mask(byte* mask, int index)
    {
        Buffer.MemoryCopy(mask, labels + index * perSeries, perSeries, perSeries);
    }

    public void Reset_ES_ED_Index(int es, int ed)
    {
        m_ESIndex = es;
        m_EDIndex = ed;
    }

    public void Release()
    {
        results.Free();
        labels = null;
        volumes = bottom = top = coordinate = null;
        m_ES_PolarMap = m_ED_PolarMap = m_Thick_PolarMap = m_Motion_PolarMap = null;
    }
}
