// TEMPORARY compile skeleton of the native wrapper stand-ins; each part is replaced by its own file.
using System;
#pragma warning disable CS0649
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
    public void SetVesselModel(int m) => throw new NotImplementedException();
    public bool SetSelectVesselData(short* p, int w, int h, int d, float sx, float sy, float sz, float* line, int n) => throw new NotImplementedException();
    public void GetImageStraighten(int columns, float spacing, float angle) => throw new NotImplementedException();
    public void GetImageSection() => throw new NotImplementedException();
    public bool GetVesselNarrowAnalysis() => throw new NotImplementedException();
    public bool GetVesselNarrowAnalysisEach(int i) => throw new NotImplementedException();
    public float GetNarrowRateByTwo(int f, int b, int s) => throw new NotImplementedException();
    public float GetNarrowBySingle(int f, int s) => throw new NotImplementedException();
    public void GetVesselCalcificationAnalysis() => throw new NotImplementedException();
    public void GetVesselCalcificationAnalysisEach(int i) => throw new NotImplementedException();
    public void Release() => throw new NotImplementedException();
    public void Dispose() => throw new NotImplementedException();
}
public unsafe class VesselCardiacAnalysisWapper
{
    public bool SetImageData(short* p, int w, int h, int d, float sx, float sy, float sz) => throw new NotImplementedException();
    public bool ComputeHeartMask() => throw new NotImplementedException();
    public byte* GetHeartMask() => throw new NotImplementedException();
    public bool ComputeCardiacMask() => throw new NotImplementedException();
    public byte* GetCardiacMask() => throw new NotImplementedException();
    public bool ComputeCenterLine(byte* mask) => throw new NotImplementedException();
    public float* GetLAD(int* n) => throw new NotImplementedException();
    public float* GetRCA(int* n) => throw new NotImplementedException();
    public float* GetLCX(int* n) => throw new NotImplementedException();
    public double GetPointBetweenDis() => throw new NotImplementedException();
    public float* GetPairLine(int b, int e, int* n) => throw new NotImplementedException();
    public void SetTracingInitial() => throw new NotImplementedException();
    public float* AddTracingPos(int pos, int* n) => throw new NotImplementedException();
    public float* TracingBack(int* n) => throw new NotImplementedException();
    public void Release() => throw new NotImplementedException();
}
public unsafe class LV_MO_AnalysisWrapper
{
    public int m_ESIndex, m_EDIndex, m_PolarMapColumns, m_PolarMapRows;
    public float* m_ES_PolarMap, m_ED_PolarMap, m_Thick_PolarMap, m_Motion_PolarMap;
    public float m_EF, m_EDV, m_ESV, m_SV, m_CO, m_MM, m_SI, m_CI, m_MOV, m_MMI, m_BSA;
    public bool SetAllDims(int w, int h, int layer, int count) => throw new NotImplementedException();
    public bool RepeatSetData(short* data, int* dims, float* spacing, int n) => throw new NotImplementedException();
    public void Run() => throw new NotImplementedException();
    public byte* Get_LV_MO_Mask() => throw new NotImplementedException();
    public void SetHR(float v) => throw new NotImplementedException();
    public void SetHeight(float v) => throw new NotImplementedException();
    public void SetWeight(float v) => throw new NotImplementedException();
    public float* Get_All_LV_Volumes() => throw new NotImplementedException();
    public float* GetCoordinateBottom() => throw new NotImplementedException();
    public float* GetCoordinateTop() => throw new NotImplementedException();
    public float* GetCoordinate() => throw new NotImplementedException();
    public void Modify_MO_Axis(int* p) => throw new NotImplementedException();
    public void Modify_MO_Mask(byte* m, int i) => throw new NotImplementedException();
    public void Reset_ES_ED_Index(int es, int ed) => throw new NotImplementedException();
    public void update() => throw new NotImplementedException();
    public void Release() => throw new NotImplementedException();
}
public unsafe class FatSegProcessWapper
{
    public void SetFatHu(int lo, int hi) => throw new NotImplementedException();
    public bool FatSplit1S(short* p, ushort* sub, ushort* vis, int* subNum, int* visNum) => throw new NotImplementedException();
    public bool SetLayers(int s, int e) => throw new NotImplementedException();
    public bool FatSplitImageData(short* p, int layers, ushort* sub, ushort* vis, int* S, int* Z) => throw new NotImplementedException();
    public bool FatSplitPieChart(short* p, int layers, ushort* m1, int s, ushort* m2, int e, ushort* sub, ushort* vis, int* S, int* Z) => throw new NotImplementedException();
    public bool FatSplitPieChart(short* p, int layers, ushort* m3, ushort* sub, ushort* vis, int* S, int* Z) => throw new NotImplementedException();
    public bool GetSubcutaneousStasticalParameters(int* max, int* min, int* mean, float* sd) => throw new NotImplementedException();
    public bool GetVeseralStasticalParameters(int* max, int* min, int* mean, float* sd) => throw new NotImplementedException();
    public bool GetTotolStasticalParameters(int* max, int* min, int* mean, float* sd) => throw new NotImplementedException();
    public bool GetPieChartSubcutaneousStasticalParameters(int* max, int* min, int* mean, float* sd) => throw new NotImplementedException();
    public bool GetPieChartVeseralStasticalParameters(int* max, int* min, int* mean, float* sd) => throw new NotImplementedException();
}
public unsafe class SpineAnalysisWapper
{
    public bool SetImageData(short* p, int w, int h, int d, float sx, float sy, float sz) => throw new NotImplementedException();
    public bool ComputeSpineMask() => throw new NotImplementedException();
    public byte* GetSpineMask() => throw new NotImplementedException();
    public bool ComputeSpineCenterLine() => throw new NotImplementedException();
    public bool ComputeSpineCenterLine(int i) => throw new NotImplementedException();
    public float* GetSpineCenterLine(int* n, float* space) => throw new NotImplementedException();
    public int* GetSpineBetweenCenter(int* n) => throw new NotImplementedException();
    public bool ComputeSpineName() => throw new NotImplementedException();
    public bool ComputeSpineName(float* line, int n) => throw new NotImplementedException();
    public byte* GetSpineName() => throw new NotImplementedException();
    public void SetCprNums(int n) => throw new NotImplementedException();
    public void SetCprPixelInterval(float f) => throw new NotImplementedException();
    public bool ComputeCprData() => throw new NotImplementedException();
    public short* GetCprData(int* x, int* y, int* z, float* sx, float* sy, float* sz) => throw new NotImplementedException();
    public void SetSectionImageNums(int n) => throw new NotImplementedException();
    public void SetSectionSpacing(float f) => throw new NotImplementedException();
    public bool ComputeSectionData() => throw new NotImplementedException();
    public short* GetSectionData(int* x, int* y, int* z, float* sx, float* sy, float* sz) => throw new NotImplementedException();
    public float* GetSectionLine(int* lines, int* points, float* spacing) => throw new NotImplementedException();
    public void Release() => throw new NotImplementedException();
}
public unsafe class CSemiAutoSegmentTool
{
    public void SetImage(short* p, int* dims, float* spacing) => throw new NotImplementedException();
    public float* CompteOneRib_CenterLine(byte* m, int* dims, float* spacing, int* n) => throw new NotImplementedException();
    public bool SetCenterLine(float* line, int n, float dis) => throw new NotImplementedException();
    public short* GetOneRib_Multi5CPRData(float zSpace, float* view, float* column, int* c, int* r, int* l) => throw new NotImplementedException();
    public short* GetOneRib_CprStrainghten(float* view, float* column, int* c, int* r) => throw new NotImplementedException();
    public short* GetOneRib_CrossSection(float xs, float ys, float theta, float* view, float* column, int* c, int* r, int* l) => throw new NotImplementedException();
    public void Dispose() => throw new NotImplementedException();
}
public unsafe class StretchedCprWapper
{
    public int m_CprColumns, m_CprRows, m_PathCprNums, m_PointCprNums;
    public short* m_ImageDataCpr;
    public float* m_CenterPathCpr, m_CenterPointCpr;
    public bool SetImageData(short* p, int w, int h, int d, float sx, float sy, float sz) => throw new NotImplementedException();
    public bool SetCenterLine(float* line, int n) => throw new NotImplementedException();
    public void SetBlendMode(int m) => throw new NotImplementedException();
    public void SetBlendThickness(float t) => throw new NotImplementedException();
    public void SetExtendMode(bool f) => throw new NotImplementedException();
    public bool ComputeStretchedCpr(float[] view, float[] column, int* c, int* r, float cs, float rs, int pad) => throw new NotImplementedException();
    public short* GetCPRRoi(int* c, int* r) => throw new NotImplementedException();
    public void GetPoint3DFrom2D(float[] p2, float[] p3) => throw new NotImplementedException();
    public int GetPointIndexPathCpr(int i) => throw new NotImplementedException();
    public void Release() => throw new NotImplementedException();
}
public class SubdivideCurveWapper
{
    public int m_PointNumsSubdivid;
    public float[] m_ColumnArraySubdivide, m_RowArraySubdivide, m_LayerArraySubdivide;
    public void ComputeSubdivideCurve3D(float[] c, float[] r, float[] l, float sx, float sy, float sz, int n, float dis, int smooth) => throw new NotImplementedException();
}
