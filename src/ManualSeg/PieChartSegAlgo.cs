/*
 * Wraps a native pie-chart mask builder. Set3DMask passes a VTK mask volume by pointer, and
 * GetPieChartMask runs the computation and returns the native result pointer, or null if it fails.
 */
using Kitware.VTK;

namespace Melvevan.WS.Algorithm.ManualSeg {
    public class PieChartSegAlgo {
        private PieChartSegWapper pieChartSegWapper;

        public PieChartSegAlgo() {
            pieChartSegWapper = new PieChartSegWapper();
        }

        unsafe public void Set3DMask(vtkImageData maskData) {
            int[] dims = maskData.GetDimensions();
            // The scalar buffer is read as bytes, one byte per voxel.
            pieChartSegWapper.Set3DMask((byte*)maskData.GetScalarPointer(), dims[0], dims[1], dims[2]);
        }

        unsafe public byte* GetPieChartMask() {
            if (pieChartSegWapper.ComputePieChart()){
                return pieChartSegWapper.GetPieChartMask();
            }
            return null;
        }

        public void Release() {
            pieChartSegWapper.Release();
        }
    }
}
