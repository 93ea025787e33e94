/*
 * Builds a one-byte-per-voxel mask for a native BroomCleanWapper, either by thresholding a 16-bit
 * volume or by taking a byte VTK image as is. IsInit records whether the wrapper accepted it, and
 * GetAbodonMark passes straight through to the wrapper.
 */
using System.Threading.Tasks;

namespace Melvevan.WS.Algorithm
{
    public class TissueFilterAlgo
    {
        BroomCleanWapper broomCleanWapper;
        int imageSize;

        public bool IsInit
        {
            get;
            set;
        }

        public TissueFilterAlgo()
        {
            broomCleanWapper = new BroomCleanWapper();
        }

        public unsafe bool SetData(short[] imageData,int[] dims,float[] spacing)
        {
            imageSize = dims[0] * dims[1] * dims[2];
            // Voxels above 76 become 1 and the rest keep the new array's 0, so 76 gives 0 and 77
            // gives 1.
            int segTh = 76;
            byte[] imageMark = new byte[imageSize];
            Parallel.For(0, imageSize, i =>
              {
                  if (imageData[i] > segTh)
                      imageMark[i] = 1;
              });
            fixed (byte* pimageMark = imageMark)
            {
                IsInit=broomCleanWapper.SetData(pimageMark ,dims[0], dims[1], dims[2],
                       spacing[0], spacing[1], spacing[2]);
            }
            return IsInit;
        }

        public unsafe bool SetData(Kitware.VTK.vtkImageData imageData)
        {
            int[] dims = imageData.GetDimensions();
            double[] spacing = imageData.GetSpacing();
            // No threshold is applied here. The scalars are read as one byte per voxel, so the
            // image must already be a mask.
            byte* data = (byte*)imageData.GetScalarPointer();
            IsInit = broomCleanWapper.SetData(data, dims[0], dims[1], dims[2],
                     (float)spacing[0], (float) spacing[1], (float)spacing[2]);
            return IsInit;
        }

        public unsafe  byte* GetAbodonMark(int abodonPhysicalSize)
        {
           // Returns the wrapper's native pointer as is; nothing is copied.
           return broomCleanWapper.GetAbodonMark(abodonPhysicalSize);
        }
    }
}
