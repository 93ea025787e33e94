/*
 * Drives a native spine analysis through one static instance. Create makes the instance, and
 * SetImageData passes the volume and keeps its dims. Each later step computes on the native side
 * and then copies a native buffer into a new managed array. The spine mask and name mask are sized
 * from the stored dims, the center line and section centers from counts the native side writes
 * back, and the CPR and section volumes from sizes and spacings it reports. Every public method
 * except Create and Release returns false or null when Create has not run.
 */
using System.Threading.Tasks;

namespace Melvevan.WS.Algorithm
{
    public class SpineAnalysisAlgorithm
    {
        int[] imageDims = new int[3];
        SpineAnalysisWapper wapper = new SpineAnalysisWapper();

        static SpineAnalysisAlgorithm algorithm;

        public static void Create()
        {
            algorithm = new SpineAnalysisAlgorithm();
        }

        public static unsafe bool SetImageData(short[] data,int[] dims,float[] spaces)
        {
            if (algorithm == null)
                return false;

            // This keeps the caller's array itself, not a copy, and stores it before the native
            // call even if that call then fails. Later mask sizes are taken from it.
            algorithm.imageDims = dims;
            fixed (short* p = &data[0])
            {
                return algorithm.wapper.SetImageData(p, dims[0], dims[1], dims[2], spaces[0], spaces[1], spaces[2]);
            }
        }

        public static unsafe byte[] GetSpineMask()
        {
            if (algorithm == null)
                return null;
            if(algorithm.wapper.ComputeSpineMask())
            {
                // One byte per voxel, so 512*512*300 gives 78643200.
                int volumes = algorithm.imageDims[0] * algorithm.imageDims[1]*algorithm.imageDims[2];
                byte[] mask = new byte[volumes];
                var p = algorithm.wapper.GetSpineMask();
                Parallel.For(0, volumes, i =>
                  {
                      mask[i] = p[i];
                  });
                return mask;
            }
            return null;
        }

        public static bool ComputeSpineCenterLine(int index=-1)
        {
            if (algorithm == null)
                return false;
            // A negative index, the default -1 included, uses the overload without an index.
            if(index<0)
            {
                return algorithm.wapper.ComputeSpineCenterLine();
            }
            else
            {
                return algorithm.wapper.ComputeSpineCenterLine(index);
            }
        }

        public static unsafe float[] GetSpineCenterLine(ref int number,ref float space)
        {
            if (algorithm == null)
                return null;
            // number and space go in as the caller's values and come back as the native ones. 80
            // points give 240 floats.
            int lineNumber = number;
            float localSpace = space;
            var line = algorithm.wapper.GetSpineCenterLine(&lineNumber,&localSpace);
            number = lineNumber;
            space = localSpace;
            float[] points = new float[lineNumber * 3];
            Parallel.For(0, points.Length, i =>
              {
                  points[i] = line[i];
              });
            return points;
        }

        public static unsafe int[] GetSpineSectionCenter(ref int number)
        {
            if (algorithm == null)
                return null;
            int localNumber = number;
            // Centers come back as int triplets, so 12 centers give 36 values.
            var points = algorithm.wapper.GetSpineBetweenCenter(&localNumber);
            number = localNumber;
            int[] centers = new int[localNumber * 3];
            Parallel.For(0, centers.Length, i =>
              {
                  centers[i] = points[i];
              });
            return centers;
        }

        public static byte[] GetSpineName()
        {
            if (algorithm == null)
                return null;
            if(algorithm.wapper.ComputeSpineName())
            {
               return algorithm.GetSpineNameMask();
            }
            return null;
        }

        /// <summary>
        /// centerline is pinned only during ComputeSpineName, and number is passed along with it.
        /// </summary>
        public static unsafe byte[]  GetSpineName(float[] centerline,int number)
        {
            if (algorithm == null)
                return null;
            fixed(float* p=&centerline[0])
            {
                if(algorithm.wapper.ComputeSpineName(p,number))
                {
                    return algorithm.GetSpineNameMask();
                }
            }
            return null;
        }

        public static bool ComputeCprData(int number = 5,float interval=1.0f)
        {
            if (algorithm == null)
                return false;
            // Both settings are applied before ComputeCprData, so each call uses its own
            // arguments. The defaults are 5 and 1.0.
            algorithm.wapper.SetCprNums(number);
            algorithm.wapper.SetCprPixelInterval(interval);
            return algorithm.wapper.ComputeCprData();
        }

        public static unsafe short[] GetCprData(ref int[] dims,ref float[] spaces) 
        {
            if (algorithm == null)
                return null;
            int xSize, ySize, zSize;
            float xSpace, ySpace, zSpace;
            // The native call writes the sizes and spacings. The caller's dims and spaces are
            // replaced by new arrays, leaving the old ones untouched.
            var value = algorithm.wapper.GetCprData(&xSize, &ySize, &zSize, 
                &xSpace, &ySpace, &zSpace);
            short[] cprData = new short[xSize * ySize * zSize];
            Parallel.For(0, cprData.Length, i =>
              {
                  cprData[i] = value[i];
              });
            dims = new int[] { xSize, ySize, zSize };
            spaces = new float[] { xSpace, ySpace, zSpace };
            return cprData;
        }

        public static bool ComputeSectionData(int number = 10, float interval=1.0f)
        {
            if (algorithm == null)
                return false;
            // The defaults are 10 images and 1.0 spacing, applied before ComputeSectionData.
            algorithm.wapper.SetSectionImageNums(number);
            algorithm.wapper.SetSectionSpacing(interval);
            return algorithm.wapper.ComputeSectionData();
        }

        public static unsafe short[] GetSectionData(ref int[] dims,ref float[] spaces)
        {
            if (algorithm == null)
                return null;
            int xSize, ySize, zSize;
            float xSpace, ySpace, zSpace;
            var value = algorithm.wapper.GetSectionData(&xSize, &ySize, &zSize, &xSpace, &ySpace, &zSpace);
            short[] sectionData = new short[xSize * ySize * zSize];
            Parallel.For(0, sectionData.Length, i =>
            {
                sectionData[i] = value[i];
            });
            dims = new int[] { xSize, ySize, zSize };
            spaces = new float[] { xSpace, ySpace, zSpace };
            return sectionData;
        }

        /// <summary>
        /// Despite sharing the GetSectionData name, this overload returns the section lines:
        /// lineNum*pointNum points of three floats each, so 10 lines of 50 points give 1500 floats.
        /// </summary>
        public static unsafe float[] GetSectionData(ref int lineCount,ref int pointCount)
        {
            if (algorithm == null)
                return null;
            int lineNum, pointNum;
            float spacing;
            var line = algorithm.wapper.GetSectionLine(&lineNum, &pointNum, &spacing);
            float[] linePoints = new float[lineNum * pointNum*3];
            Parallel.For(0, linePoints.Length, i =>
              {
                  linePoints[i] = line[i];
              });
            lineCount = lineNum;
            pointCount = pointNum;
            return linePoints;
        }

        public static void Release()
        {
            // This dereferences algorithm directly, so it needs Create first.
            algorithm.wapper.Release();
            algorithm = null;
        }

        private unsafe byte[] GetSpineNameMask()
        {
            // Sized from the dims kept by the last SetImageData.
            int volumes = imageDims[0] * imageDims[1] * imageDims[2];
            byte[] mask = new byte[volumes];
            var p = wapper.GetSpineName();
            Parallel.For(0, volumes, i =>
            {
                mask[i] = p[i];
            });
            return mask;
        }
    }
}
