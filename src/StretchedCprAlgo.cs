/*
 * Wraps a native stretched-CPR wrapper. Callers load a short volume with SetImageData and a
 * centerline with SetCenterLine, and may set blend mode, blend thickness and extend mode.
 * ComputeCpr then renders the image and copies it, with the centerline path and projected points,
 * into a CprImageModel. GetCprRoi, GetPoint3DFrom2D and GetPointIndexPathCpr query the same
 * wrapper, and Release hands its native resources back.
 */
using Kitware.VTK;
using Melvevan.WS.Renderer;
using System;
using System.Windows.Media.Media3D;

namespace Melvevan.WS.Algorithm
{
    public class StretchedCprAlgo
    {
        private StretchedCprWapper stretchedCprWapperObj;
        public StretchedCprAlgo()
        {
            this.stretchedCprWapperObj = new StretchedCprWapper();
        }
        /// <summary>
        /// Dims and spacing come from the arguments rather than from img, so they must describe
        /// img's buffer. The scalar pointer is read as Int16.
        /// </summary>
        public unsafe bool SetImageData(vtkImageData img, int[] dims, double[] spacing)
        {
            Int16 *imgPtr = (Int16*)img.GetScalarPointer().ToPointer();
            return this.stretchedCprWapperObj.SetImageData(imgPtr, dims[0], dims[1], dims[2], (float)spacing[0], (float)spacing[1], (float)spacing[2]);
        }
        /// <summary>
        /// The array is pinned only for the call, and the point count is Length/3, so 12 floats
        /// give 4 points.
        /// </summary>
        public unsafe bool SetCenterLine(float[] linePoints)
        {
            fixed (float* linePointsPtr = linePoints)
            {
                return stretchedCprWapperObj.SetCenterLine(linePointsPtr, linePoints.Length / 3);
            }
        }

        public void SetBlendMode(int mode)
        {
            stretchedCprWapperObj.SetBlendMode(mode);
        }

        public void SetBlendThickness(float thickness)
        {
            stretchedCprWapperObj.SetBlendThickness(thickness);
        }

        public void SetExtendMode(bool flag)
        {
            stretchedCprWapperObj.SetExtendMode(flag);
        }
        /// <summary>
        /// The wrapper writes ROI sizes into the two locals, but the model takes its size from
        /// m_CprColumns and m_CprRows. A false flag returns null before anything is copied.
        /// </summary>
        public unsafe CprImageModel ComputeCpr(float[] ViewDir, float[] ColumnDir, float StretchedCprColumnSpacing, float StretchedCprRowSpacing, int ColumnDisPad)
        {
            int imageRowsRoi = 0,
                imageColumnsRoi = 0;
            bool flag = this.stretchedCprWapperObj.ComputeStretchedCpr(ViewDir, ColumnDir, &imageColumnsRoi, &imageRowsRoi, StretchedCprColumnSpacing, StretchedCprRowSpacing, ColumnDisPad);
            if (!flag) //结果失败则直接返回
            {
                return null;
            }
            CprImageModel cprModel = new CprImageModel() { Col = this.stretchedCprWapperObj.m_CprColumns, Row = this.stretchedCprWapperObj.m_CprRows, CprPathNums = this.stretchedCprWapperObj.m_PathCprNums, CprPointsNum = this.stretchedCprWapperObj.m_PointCprNums };
            cprModel.CprImageData = new Int16[cprModel.Row * cprModel.Col];
            for (int k = 0; k < cprModel.Col * cprModel.Row; k++)
            {
                cprModel.CprImageData[k] = this.stretchedCprWapperObj.m_ImageDataCpr[k];
            }
            cprModel.CenterLinePath = new float[this.stretchedCprWapperObj.m_PathCprNums];
            for (int i = 0; i < this.stretchedCprWapperObj.m_PathCprNums; i++)
            {
                cprModel.CenterLinePath[i] = this.stretchedCprWapperObj.m_CenterPathCpr[i];
            }

            // Points are stored as two blocks of n values each. The loop fills index i and index
            // i+n together, so with n=3 it writes indices 0–2 and 3–5.
            cprModel.CenterLinePoints = new float[this.stretchedCprWapperObj.m_PointCprNums * 2];
            for (int i = 0; i < this.stretchedCprWapperObj.m_PointCprNums; i++)
            {
                cprModel.CenterLinePoints[i] = this.stretchedCprWapperObj.m_CenterPointCpr[i];
                cprModel.CenterLinePoints[i + this.stretchedCprWapperObj.m_PointCprNums] = this.stretchedCprWapperObj.m_CenterPointCpr[i + this.stretchedCprWapperObj.m_PointCprNums];
            }
            return cprModel;
        }

        /// <summary>
        /// Both sizes start at 1 and are overwritten by the wrapper. They are then copied to the
        /// ref parameters and size the copy of columns×rows shorts from the returned pointer.
        /// </summary>
        public unsafe Int16[] GetCprRoi(ref int columnRoi,ref int rowsRoi)
        {
            int columnRoiInner = 1;
            int rowsRoiInner = 1;
            Int16* cprROI = this.stretchedCprWapperObj.GetCPRRoi(&columnRoiInner, &rowsRoiInner);
            columnRoi = columnRoiInner;
            rowsRoi = rowsRoiInner;
            Int16[] arr = new Int16[columnRoi * rowsRoi];
            for (int i = 0; i < (columnRoi * rowsRoi); i++)
            {
                arr[i] = cprROI[i];
            }
            return arr;
        }

        public float[] GetPoint3DFrom2D(float[] point2D)
        {
            // Allocates the three-float output buffer that the wrapper fills.
            float[] point3d = new float[3];
            this.stretchedCprWapperObj.GetPoint3DFrom2D(point2D, point3d);
            return point3d;
        }

        public int GetPointIndexPathCpr(int centerLinePointIndex)
        {
            return this.stretchedCprWapperObj.GetPointIndexPathCpr(centerLinePointIndex);
        }

        public void Release()
        {
            this.stretchedCprWapperObj.Release();
        }
    }
}
