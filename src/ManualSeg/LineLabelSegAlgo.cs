/*
 * Segments a region from a CT volume between two positions, using a native segmenter. The image
 * buffer and its geometry go in through SetImagData, and the two positions through SetLinePos.
 * Reading ComputeSuccess runs the segmentation, and GetSegIndexArray copies the resulting voxel
 * indices into a managed array.
 */
using Kitware.VTK;
namespace Melvevan.WS.Algorithm.ManualSeg {
    public class LineLabelSegAlgo {
        private LineLabelSegWapper lineLabelSegWapper;

        public LineLabelSegAlgo() {
            lineLabelSegWapper = new LineLabelSegWapper();
        }

        unsafe public void SetImagData(vtkImageData imageData) {
            int[] dims = imageData.GetDimensions();
            double[] spacings = imageData.GetSpacing();
            lineLabelSegWapper.SetImageData((short*)imageData.GetScalarPointer(), dims[0], dims[1], dims[2], (float)spacings[0], (float)spacings[1], (float)spacings[2]);
        }

        public void SetLinePos(int pos1,int pos2) {
            lineLabelSegWapper.SetLinePos(pos1, pos2);
        }

        /// <summary>
        /// This property getter runs SegMask on every read, so each access recomputes the
        /// segmentation.
        /// </summary>
        public bool ComputeSuccess { get { return lineLabelSegWapper.SegMask(); } }

        unsafe public int[] GetSegIndexArray() {
            int resultLength = 0;
            // The native call writes resultLength, and that many ints are copied; zero gives an
            // empty array.
            int* resultArray = lineLabelSegWapper.GetSegIndexArray(&resultLength);
            int[] segArray = new int[resultLength];
            for(int i = 0; i < resultLength; i++) {
                segArray[i] = resultArray[i];
            }
            return segArray;
        }

        public void Release() {
            lineLabelSegWapper.Release();
        }
    }
}
