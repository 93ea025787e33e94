// Stands in for the native SelectVesselAnalysisWapper (analysis along a selected vessel: straightened
// image, cross-sections, narrowing, section axes, calcification). A plain stand-in: it computes its
// outputs by the simple rules of its issue (sampling along the centre line, axial patches, a
// contrast flood fill per section, dense voxels), no clinical algorithm.
using System;
using System.Collections.Generic;
using System.Linq;

public unsafe class SelectVesselAnalysisWapper
{
    public int m_ColumnsStraighten, m_RowsStraighten, m_ColumnsSection, m_RowsSection, m_LayersSection;
    public float m_SpacingStraighten, m_Angle, m_ColumnSpacingSection, m_RowSpacingSection;
    public short* m_ImageStraighten, m_ImageSection3D, m_ImageSection2D;
    public float* m_SectionAreaArray, m_ContourPoints2D, m_CalcificationContourPoints2D;
    public float m_MaximumNarrowRate, m_LongAxisLength2D, m_ShortAxisLength2D;
    public int m_NarrowBeginIndex, m_NarrowEndIndex, m_NarrowIndex, m_ConterPointNums2D;
    public byte* m_MarkSection3D, m_MarkSection2D, m_CalcificationMarkSection2D, m_CalcificationMarkSection3D;
    public float[] m_LongAxisPoint1 = new float[2], m_LongAxisPoint2 = new float[2], m_ShortAxisPoint1 = new float[2], m_ShortAxisPoint2 = new float[2];

    Volume vol;
    float[] line;
    short[] sections;
    byte[] lumen, calcification;
    float[] areas;
    readonly Results results = new Results();

    /// <summary>The stand-in's rules are the same for every vessel model.</summary>
    public void SetVesselModel(int m) { }

    public bool SetSelectVesselData(short* p, int w, int h, int d, float sx, float sy, float sz, float* line, int n)
    {
        Forget();
        vol = new Volume(p, w, h, d, sx, sy, sz);
        this.line = StandIn.Copy(line, n * 3);
        GetImageSection(); GetVesselCalcificationAnalysis(); // the section sizes and stacks of this vessel
        return n >= 2;
    }

    /// <summary>One row per centre-line point, sampled across it at the angle (degrees) in the x/y plane.</summary>
    public void GetImageStraighten(int columns, float spacing, float angle)
    {
        int rows = line.Length / 3;
        double a = angle * Math.PI / 180, step = spacing / vol.Sx;
        var image = new short[columns * rows];
        for (int i = 0; i < rows; i++)
            for (int j = 0; j < columns; j++)
            {
                double t = (j - columns / 2) * step;
                image[i * columns + j] = vol.Sample(line[3 * i] + t * Math.Cos(a), line[3 * i + 1] + t * Math.Sin(a), line[3 * i + 2]);
            }
        m_ColumnsStraighten = columns; m_RowsStraighten = rows; m_SpacingStraighten = spacing; m_Angle = angle;
        m_ImageStraighten = results.Put("straighten", image);
    }

    /// <summary>One layer per centre-line point: the axial W/4 x W/4 patch centred on it.</summary>
    public void GetImageSection()
    {
        int s = Math.Max(1, vol.W / 4), n = line.Length / 3;
        sections = new short[s * s * n];
        for (int i = 0; i < n; i++)
        {
            int x0 = (int)Math.Round(line[3 * i]) - s / 2, y0 = (int)Math.Round(line[3 * i + 1]) - s / 2;
            for (int v = 0; v < s; v++)
                for (int u = 0; u < s; u++) sections[(i * s + v) * s + u] = vol.Sample(x0 + u, y0 + v, line[3 * i + 2]);
        }
        m_ColumnsSection = m_RowsSection = s; m_LayersSection = n;
        m_ColumnSpacingSection = vol.Sx; m_RowSpacingSection = vol.Sy;
        m_ImageSection3D = results.Put("sections", sections);
    }

    /// <summary>Lumen per layer = contrast flood fill from the patch centre; its areas and narrowest layer.</summary>
    public bool GetVesselNarrowAnalysis()
    {
        int s = m_ColumnsSection, n = m_LayersSection;
        lumen = new byte[sections.Length];
        areas = new float[n];
        for (int i = 0; i < n; i++)
        {
            int o = i * s * s;
            var fill = StandIn.FloodFill(s, s, 1, new[] { s / 2 * s + s / 2 }, j => StandIn.IsContrast(sections[o + j]));
            foreach (int j in fill) lumen[o + j] = 1;
            areas[i] = fill.Count * vol.Sx * vol.Sy;
        }
        m_MarkSection3D = results.Put("lumen", lumen);
        m_SectionAreaArray = results.Put("areas", areas);
        if (n == 0) return false;
        float least = areas.Min(), mean = areas.Average();
        int k = m_NarrowIndex = Array.IndexOf(areas, least);
        m_MaximumNarrowRate = 1 - least / areas.Max();
        m_NarrowBeginIndex = Enumerable.Range(0, k).Where(i => areas[i] >= mean).DefaultIfEmpty(0).Last();
        m_NarrowEndIndex = Enumerable.Range(k + 1, n - k - 1).Where(i => areas[i] >= mean).DefaultIfEmpty(n - 1).First();
        return true;
    }

    /// <summary>One layer's lumen contour (x, y pairs), long axis and short axis, lengths in mm.</summary>
    public bool GetVesselNarrowAnalysisEach(int index)
    {
        float[] area = Areas();
        if (index < 0 || index >= area.Length) return false;
        m_ImageSection2D = m_ImageSection3D + index * m_ColumnsSection * m_RowsSection;
        m_MarkSection2D = m_MarkSection3D + index * m_ColumnsSection * m_RowsSection;
        var xy = new List<float>();
        m_ContourPoints2D = Contour("contour", lumen, index, xy);
        if (xy.Count == 0) xy.AddRange(new float[2]); // an empty lumen has both axes at 0, 0
        int n = xy.Count / 2, a = 0, b = 0;
        double best = 0;
        double X(int p) => xy[2 * p] * vol.Sx;
        double Y(int p) => xy[2 * p + 1] * vol.Sy;
        for (int i = 0; i < n; i++)
            for (int j = i + 1; j < n; j++)
            {
                double dist = Math.Sqrt((X(i) - X(j)) * (X(i) - X(j)) + (Y(i) - Y(j)) * (Y(i) - Y(j)));
                if (dist > best) { best = dist; a = i; b = j; }
            }
        // Projection on the direction perpendicular to the long axis (not normalised: divided below).
        double Across(int p) => X(p) * (Y(a) - Y(b)) + Y(p) * (X(b) - X(a));
        var order = Enumerable.Range(0, n).OrderBy(Across).ToList();
        int lo = order[0], hi = order[n - 1];
        m_LongAxisLength2D = (float)best;
        m_ShortAxisLength2D = best > 0 ? (float)((Across(hi) - Across(lo)) / best) : 0;
        foreach (var (point, p) in new[] { (m_LongAxisPoint1, a), (m_LongAxisPoint2, b), (m_ShortAxisPoint1, lo), (m_ShortAxisPoint2, hi) })
        {
            point[0] = xy[2 * p]; point[1] = xy[2 * p + 1];
        }
        return true;
    }

    public float GetNarrowRateByTwo(int f, int b, int s) { float[] a = Areas(); return 1 - a[s] / ((a[f] + a[b]) / 2); }

    public float GetNarrowBySingle(int f, int s) { float[] a = Areas(); return 1 - a[s] / a[f]; }

    public void GetVesselCalcificationAnalysis()
    {
        calcification = StandIn.Mask(sections, StandIn.IsDense);
        m_CalcificationMarkSection3D = results.Put("calcification", calcification);
    }

    public void GetVesselCalcificationAnalysisEach(int index)
    {
        m_CalcificationMarkSection2D = m_CalcificationMarkSection3D + index * m_ColumnsSection * m_RowsSection;
        m_CalcificationContourPoints2D = Contour("calcificationContour", calcification, index, new List<float>());
    }

    public void Release() { results.Free(); Forget(); }

    public void Dispose() { Release(); }

    float[] Areas()
    {
        if (lumen == null) GetVesselNarrowAnalysis();
        return areas;
    }

    /// <summary>The layer's mask pixels with a 4-neighbour outside the mask, as x, y pairs into xy.</summary>
    float* Contour(string slot, byte[] mask, int layer, List<float> xy)
    {
        int s = m_ColumnsSection, o = layer * s * s;
        bool In(int u, int v) => u >= 0 && v >= 0 && u < s && v < s && mask[o + v * s + u] != 0;
        for (int v = 0; v < s; v++)
            for (int u = 0; u < s; u++)
                if (In(u, v) && !(In(u - 1, v) && In(u + 1, v) && In(u, v - 1) && In(u, v + 1))) xy.AddRange(new float[] { u, v });
        m_ConterPointNums2D = xy.Count / 2;
        return results.Put(slot, xy.ToArray());
    }

    /// <summary>Drops the computed stack and masks, so they are computed anew from the next data.</summary>
    void Forget() { sections = null; lumen = calcification = null; }
}
