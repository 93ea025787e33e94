/*
 * Drives one native vessel-selection wrapper through a coronary analysis and copies each native
 * result into managed arrays, models or VTK images. SetSelectVesselData loads the volume and
 * centerline first. Each Get call then asks the wrapper to compute something and reads the
 * wrapper's result fields right afterwards, such as the straightened image, the section stack,
 * narrowing data or calcification marks. Several section methods read dimension fields such as
 * m_LayersSection that they do not compute themselves. Null is returned where the wrapper reports
 * failure or leaves a null buffer.
 */
using Kitware.VTK;
using Melvevan.WS.Renderer;
using System;
using System.Windows;

namespace Melvevan.WS.Algorithm
{
    public class CoronaryAnalysisAlgo
    {
        private SelectVesselAnalysisWapper selectVesselAnalysisWapper;
        public CoronaryAnalysisAlgo()
        {
            this.selectVesselAnalysisWapper = new SelectVesselAnalysisWapper();
        }

        /// <summary>
        /// The index, 2 by default, is passed to the wrapper unchanged and is not interpreted here.
        /// </summary>
        public void SetVesselModel(int modeIndex = 2)
        {
            this.selectVesselAnalysisWapper.SetVesselModel(modeIndex);
        }

        /// <summary>
        /// The image's raw scalar pointer is passed as Int16, so the image must hold short scalars.
        /// The centerline is pinned only for the call and is read as flat x,y,z triples: 30 floats
        /// give 10 points, and any trailing partial triple is dropped by integer division.
        /// </summary>
        public unsafe bool SetSelectVesselData(vtkImageData imageData, float[] centerLine)
        {
            int[] dims = imageData.GetDimensions();
            double[] spacing = imageData.GetSpacing();
            Int16 *imageDataPtr = (Int16 *)imageData.GetScalarPointer().ToPointer();
            fixed (float* centerLinePtr = centerLine)
            {
                return selectVesselAnalysisWapper.SetSelectVesselData(imageDataPtr, dims[0], dims[1], dims[2], (float)spacing[0], (float)spacing[1], (float)spacing[2], centerLinePtr, centerLine.Length / 3);
            }
            
        }

        /// <summary>
        /// Requests a straightened image at a fixed 0.5 spacing with the given column count and
        /// angle, then reads the result size and pixel pointer from wrapper fields. With 121
        /// columns and 400 rows, 48,400 shorts are copied into a 121×400×1 image. Its spacing is
        /// spaceXY in-plane and 0 along the single slice. Returns null when no pixel buffer exists.
        /// </summary>
        public unsafe vtkImageData GetStraightenImage(float angle, int imageColumnsStraighten = 121)
        {
            float spacing = 0.5f;//固定的 
            this.selectVesselAnalysisWapper.GetImageStraighten(imageColumnsStraighten, spacing, angle);
            int col = this.selectVesselAnalysisWapper.m_ColumnsStraighten;
            int rows = this.selectVesselAnalysisWapper.m_RowsStraighten;
            float spaceXY = this.selectVesselAnalysisWapper.m_SpacingStraighten;
            Int16 *imageStraightenGet = this.selectVesselAnalysisWapper.m_ImageStraighten;
            if (imageStraightenGet != null)
            {
                int layerColSlice = col * rows;
                Int16[] StraightenImageData = new Int16[layerColSlice];
                System.Threading.Tasks.Parallel.For(0, layerColSlice, i =>
                {
                    StraightenImageData[i] = imageStraightenGet[i];
                });
                return DataHelper.ShortToImage(StraightenImageData, new int[] { col, rows, 1 }, new double[] { spaceXY, spaceXY, 0 });
            }
            return null;
        }

        /// <summary>
        /// Copies the wrapper's cross-section stack into a cols×rows×layers image. Column and row
        /// spacing come from the wrapper, but the layer spacing is fixed at 1.2 here. Null means no
        /// section buffer was produced.
        /// </summary>
        public unsafe vtkImageData GetVesselSectionInfo()
        {
            this.selectVesselAnalysisWapper.GetImageSection();
            int col = this.selectVesselAnalysisWapper.m_ColumnsSection;
            int rows = this.selectVesselAnalysisWapper.m_RowsSection;
            int layer = this.selectVesselAnalysisWapper.m_LayersSection;
            float spaceCol = this.selectVesselAnalysisWapper.m_ColumnSpacingSection;
            float spaceRow = this.selectVesselAnalysisWapper.m_RowSpacingSection;
            Int16 *imageSection3DGet = this.selectVesselAnalysisWapper.m_ImageSection3D;
            if (imageSection3DGet != null)
            {
                int num = col * rows * layer;
                Int16[] sectionData3D = new Int16[num];
                System.Threading.Tasks.Parallel.For(0, num, i =>
                {
                    sectionData3D[i] = imageSection3DGet[i];
                });
                return DataHelper.ShortToImage(sectionData3D, new int[] { col, rows, layer }, new double[] { spaceCol, spaceRow, 1.2f });
            }
            return null;
        }

        /// <summary>
        /// Runs the narrowing analysis and copies one area per section layer. Null is returned both
        /// when the analysis fails and when no area buffer exists.
        /// </summary>
        public unsafe float[] GetAllVesselSectionArea()
        {
            bool flag = this.selectVesselAnalysisWapper.GetVesselNarrowAnalysis();
            if (!flag)  return null;
            float *sectionAreas = this.selectVesselAnalysisWapper.m_SectionAreaArray;
            int layerSection = this.selectVesselAnalysisWapper.m_LayersSection;
            float[] areas = null;
            if (sectionAreas != null)
            {
                areas = new float[layerSection];
                for (int i = 0; i < layerSection; i++)
                {
                    areas[i] = sectionAreas[i];
                }
            }
            return areas;
        }

        /// <summary>
        /// Runs the same narrowing analysis and packs the maximum narrowing rate with its begin,
        /// end and peak layer indices into a NarrowModel; SectionAreas is left unset here. The 3D
        /// section mark is copied only when the wrapper exposes one, as cols×rows×layers bytes.
        /// </summary>
        public unsafe NarrowModel NarrowAnalysis()
        {
            bool flag = this.selectVesselAnalysisWapper.GetVesselNarrowAnalysis();
            if (!flag) return null;
            float narrowMaxRate = this.selectVesselAnalysisWapper.m_MaximumNarrowRate;
            int narrowBeginIdx = this.selectVesselAnalysisWapper.m_NarrowBeginIndex;
            int narrowEndIdx = this.selectVesselAnalysisWapper.m_NarrowEndIndex;
            int narrowIdx = this.selectVesselAnalysisWapper.m_NarrowIndex;
            byte *sectionMarkArr3D = this.selectVesselAnalysisWapper.m_MarkSection3D;
            NarrowModel narrow = new NarrowModel() { NarrowBeginIndex = narrowBeginIdx, NarrowEndIndex = narrowEndIdx, NarrowIndex = narrowIdx, NarrowValue = narrowMaxRate };
            //计算出最大狭窄的图片数据
            if (sectionMarkArr3D != null)
            {
                int num = this.selectVesselAnalysisWapper.m_ColumnsSection * this.selectVesselAnalysisWapper.m_RowsSection * this.selectVesselAnalysisWapper.m_LayersSection;
                byte[] VesselMarkSection = new byte[num];
                System.Threading.Tasks.Parallel.For(0, num, i =>
                {
                    VesselMarkSection[i] = sectionMarkArr3D[i];
                });
                narrow.VesselMarkSection = VesselMarkSection;
            }
            return narrow;
        }

        /// <summary>
        /// Runs the per-section analysis for one layer index and returns null on failure. On
        /// success it copies both axis lengths and converts the four float endpoints to WPF Points.
        /// When contour data is present, it also copies count×2 contour floats, so 50 contour
        /// points give 100 floats.
        /// </summary>
        public unsafe SelectedSectionModel GetSelectedSectionInfo(int index)
        {
            bool flag = this.selectVesselAnalysisWapper.GetVesselNarrowAnalysisEach(index);
            if(!flag)
                return null;
            int count = this.selectVesselAnalysisWapper.m_ConterPointNums2D;
            float *contourPoints2D = this.selectVesselAnalysisWapper.m_ContourPoints2D;
            float longAxisLength2D = this.selectVesselAnalysisWapper.m_LongAxisLength2D;
            float shortAxisLength2D = this.selectVesselAnalysisWapper.m_ShortAxisLength2D;
            float[] LongAxisPoint1 = new float[2];
            float[] LongAxisPoint2 = new float[2];
            float[] ShortAxisPoint1 = new float[2];
            float[] ShortAxisPoint2 = new float[2];
            LongAxisPoint1[0] = this.selectVesselAnalysisWapper.m_LongAxisPoint1[0];
            LongAxisPoint1[1] = this.selectVesselAnalysisWapper.m_LongAxisPoint1[1];
            LongAxisPoint2[0] = this.selectVesselAnalysisWapper.m_LongAxisPoint2[0];
            LongAxisPoint2[1] = this.selectVesselAnalysisWapper.m_LongAxisPoint2[1];
            ShortAxisPoint1[0] = this.selectVesselAnalysisWapper.m_ShortAxisPoint1[0];
            ShortAxisPoint1[1] = this.selectVesselAnalysisWapper.m_ShortAxisPoint1[1];
            ShortAxisPoint2[0] = this.selectVesselAnalysisWapper.m_ShortAxisPoint2[0];
            ShortAxisPoint2[1] = this.selectVesselAnalysisWapper.m_ShortAxisPoint2[1];
            SelectedSectionModel model = new SelectedSectionModel() { ConterPointNums = count, LongAxisLength = longAxisLength2D, ShortAxisLength = shortAxisLength2D, LongAxisPoint1 = new Point(LongAxisPoint1[0], LongAxisPoint1[1]), LongAxisPoint2 = new Point(LongAxisPoint2[0], LongAxisPoint2[1]), ShortAxisPoint1 = new Point(ShortAxisPoint1[0], ShortAxisPoint1[1]), ShortAxisPoint2 = new Point(ShortAxisPoint2[0], ShortAxisPoint2[1]) };
            if (contourPoints2D != null)
            {
                model.ContourPoints = new float[count * 2];
                for (int k = 0; k < count * 2; k++)
                {
                    model.ContourPoints[k] = contourPoints2D[k];
                }
            }
            return model;
        }

        /// <summary>
        /// For every layer from 0 to m_LayersSection−1, reruns the per-section analysis and reads
        /// the long-axis length right after the call. The layer count comes from the current
        /// wrapper state and is not computed here.
        /// </summary>
        public float[] GetAllLongAxis()
        {
            int count = this.selectVesselAnalysisWapper.m_LayersSection;
            float[] longAxes = new float[count];
            for (int j = 0; j < count; j++)
            {
                this.selectVesselAnalysisWapper.GetVesselNarrowAnalysisEach(j);
                longAxes[j] = this.selectVesselAnalysisWapper.m_LongAxisLength2D;
            }
            return longAxes;
        }


        /// <summary>
        /// Mirror of GetAllLongAxis that collects short-axis lengths instead. Calling both methods
        /// runs the per-section analysis twice for each layer.
        /// </summary>
        public float[] GetAllShortAxis()
        {
            int count = this.selectVesselAnalysisWapper.m_LayersSection;
            float[] shortAxes = new float[count];
            for (int j = 0; j < count; j++)
            {
                this.selectVesselAnalysisWapper.GetVesselNarrowAnalysisEach(j);
                shortAxes[j] = this.selectVesselAnalysisWapper.m_ShortAxisLength2D;
            }
            return shortAxes;
        }

        /// <summary>
        /// 通过两个面积计算狭窄率
        /// </summary>
        public float GetNarrowRateByTow(int referIndexFront, int referIndexBehid, int selectIndex)
        {
            // The three indices are passed to the wrapper unchanged; no range check happens here.
            return this.selectVesselAnalysisWapper.GetNarrowRateByTwo(referIndexFront, referIndexBehid, selectIndex);
        }

        /// <summary>
        /// 根据面积计算狭窄率 
        /// </summary>
        public float GetNarrowRateBySingle(int referIndexFront, int selectIndex)
        {
            // Same pass-through as GetNarrowRateByTow, but with a single reference index.
            return this.selectVesselAnalysisWapper.GetNarrowBySingle(referIndexFront, selectIndex);
        }

        /// <summary>
        /// 血管的综合钙化分析
        /// </summary>
        public void VesselCalcificationAnalysis()
        {
            this.selectVesselAnalysisWapper.GetVesselCalcificationAnalysis();
        }

        /// <summary>
        /// Runs the calcification analysis for one section, then copies cols×rows bytes of its 2D
        /// mark. The column and row counts are the section sizes the wrapper currently holds.
        /// </summary>
        public unsafe byte[] CalcificationMarkSection2D(int index)
        {
            this.selectVesselAnalysisWapper.GetVesselCalcificationAnalysisEach(index);
            int col = this.selectVesselAnalysisWapper.m_ColumnsSection;
            int rows = this.selectVesselAnalysisWapper.m_RowsSection;
           
            int num = col * rows;
            byte[] mask = new byte[num];
            System.Threading.Tasks.Parallel.For(0, num, i =>
            {
                mask[i] = this.selectVesselAnalysisWapper.m_CalcificationMarkSection2D[i];
            });
            return mask;
        }

        /// <summary>
        /// Runs no analysis itself, so it copies whatever 3D calcification mark the wrapper
        /// currently holds, such as after VesselCalcificationAnalysis. The image gets unit spacing
        /// 1,1,1, not the section spacings used by GetVesselSectionInfo.
        /// </summary>
        public unsafe vtkImageData CalcificationMarkSection3D()
        {
            int num = this.selectVesselAnalysisWapper.m_ColumnsSection * this.selectVesselAnalysisWapper.m_RowsSection * this.selectVesselAnalysisWapper.m_LayersSection;
            byte[] byteData = new byte[num];
            System.Threading.Tasks.Parallel.For(0, num, i =>
            {
                byteData[i] = this.selectVesselAnalysisWapper.m_CalcificationMarkSection3D[i];
            });
            int[] dims = new int[]{ this.selectVesselAnalysisWapper.m_ColumnsSection,
               this.selectVesselAnalysisWapper.m_RowsSection,
               this.selectVesselAnalysisWapper.m_LayersSection};
            return DataHelper.ByteToImage(ref byteData, dims, new double[] { 1, 1, 1 });
        }

        /// <summary>
        /// Runs the per-section calcification analysis and copies m_ConterPointNums2D×2 contour
        /// floats. This is the same count field that GetSelectedSectionInfo uses for its contour.
        /// </summary>
        public unsafe float[] CalcificationContourPoints2D(int index)
        {
            this.selectVesselAnalysisWapper.GetVesselCalcificationAnalysisEach(index);
            int num = this.selectVesselAnalysisWapper.m_ConterPointNums2D ;
            float[] arr = new float[num * 2];
            for (int iter = 0; iter < num * 2; iter++)
            {
                arr[iter] = this.selectVesselAnalysisWapper.m_CalcificationContourPoints2D[iter];
            }
            return arr;
        }
    }
}
