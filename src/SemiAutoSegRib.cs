/*
 * Drives a native rib segmentation tool through one static instance. Create makes the instance,
 * SetImageData passes the volume, CompteOneRib_CenterLine derives a rib's center line from its
 * mask, and SetCenterLine hands a line back. The three GetOneRib methods then produce reformatted
 * images along that line using the fixed viewDir and columnDir vectors. Sizes travel through ref
 * parameters, which go in as the caller's values and come back as the native ones, and each result
 * is copied from native memory into a new managed array. Release disposes the tool and clears the
 * instance.
 */
using System.Threading.Tasks;

namespace Melvevan.WS.Algorithm
{
    public class SemiAutoSegRib
    {
        /// <summary>
        /// The two vectors are perpendicular, since 0.7*-0.7 + 0.7*0.7 + 0 = 0, and both have a
        /// zero third component. They are pinned and passed to every GetOneRib call.
        /// </summary>
        float[] viewDir = new float[3] { 0.7f, 0.7f, 0.0f };
        float[] columnDir = new float[3] { -0.7f, 0.7f, 0.0f };

        static SemiAutoSegRib algorithm;
        CSemiAutoSegmentTool wapper = new CSemiAutoSegmentTool();

        /// <summary>
        /// These fields hold references to the caller's arrays, which stay reachable here but are
        /// pinned only during SetImage.
        /// </summary>
        int[] imageDims;
        float[] imageSpace;

        short[] imageData;

        public static void Create()
        {
            algorithm = new SemiAutoSegRib();
           
        }
        public static unsafe bool SetImageData(short[] data, int[] dims, float[] space)
        {
            if (algorithm == null)
            {
                return false;
            }
            algorithm.imageData = data;
            algorithm.imageDims = dims;
            algorithm.imageSpace = space;
            fixed(short* pData=&algorithm.imageData[0])
            {
                fixed(int* pDims=&algorithm.imageDims[0])
                {
                    fixed(float* pSpace=&algorithm.imageSpace[0])
                    {
                        algorithm.wapper.SetImage(pData, pDims, pSpace);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// algorithm is not checked here, so Create must have run. lineNum enters as the caller's
        /// value and returns as the point count, so 120 points give 360 floats.
        /// </summary>
        public static unsafe float[] CompteOneRib_CenterLine(byte[] oneRibMask,int[] dims,float[] spaces,ref int lineNum)
        {
          
            int num = lineNum;
            float* p = null;
            fixed (byte* pOneRibMask = &oneRibMask[0])
            {
                fixed(int* pdims=&dims[0])
                {
                    fixed(float* pSpaces=&spaces[0])
                    {
                        p = algorithm.wapper.CompteOneRib_CenterLine(pOneRibMask, pdims, pSpaces, &num);
                    }
                }
            }
            lineNum = num;
            float[] output = new float[num * 3];
            // p is native memory returned by the call, so it is read after the pinned inputs are
            // released.
            Parallel.For(0, output.Length, i =>
             {
                 output[i] = p[i];
             });
            return output;
        }

        public static unsafe bool SetCenterLine(float[] centerline,int lineNum,float dis)
        {
            fixed (float* pCenterline=&centerline[0])
            {
                return algorithm.wapper.SetCenterLine(pCenterline, lineNum, dis);
            }
        }

        /// <summary>
        /// Returns null without touching column, row or layer when Create has not run. Otherwise
        /// the three sizes come back from native code, and 64x200x5 yields 64000 shorts.
        /// </summary>
        public static unsafe short[] GetOneRib_Multi5CPRData(float zSpace,ref int column,ref int row,ref int layer)
        {
            if(algorithm==null)
            {
                return null;
            }
            short* p = null;
            int columnNum, rowNum, layerNum;
            columnNum = column;
            rowNum = row;
            layerNum = layer;
            fixed (float* pViewDir = &algorithm.viewDir[0])
            {
                fixed (float* pColumn = &algorithm.columnDir[0])
                {
                    p = algorithm.wapper.GetOneRib_Multi5CPRData(zSpace, pViewDir, pColumn,&columnNum,&rowNum,&layerNum);
                }
            }
            column = columnNum;
            row = rowNum;
            layer = layerNum;
            short[] output = new short[column * row * layer];
            Parallel.For(0, output.Length, i =>
             {
                 output[i] = p[i];
             });
            return output;
        }

        public static unsafe short[] GetOneRib_CprStrainghten(ref int column, ref int row)
        {
            if (algorithm==null)
            {
                return null;
            }
            short* p = null;
            int columnNum, rowNum;
            columnNum = column;
            rowNum = row;
            fixed (float* pViewDir = &algorithm.viewDir[0])
            {
                fixed (float* pColumn = &algorithm.columnDir[0])
                {
                    p = algorithm.wapper.GetOneRib_CprStrainghten(pViewDir, pColumn, &columnNum, &rowNum);
                }
            }
            column = columnNum;
            row = rowNum;
            // One plane only, so column*row shorts.
            short[] output = new short[column*row];
            Parallel.For(0, output.Length, i =>
             {
                 output[i] = p[i];
             });
            return output;
        }

        public static unsafe short[] GetOneRib_CrossSection(float xSpace, float ySpace, float fTheta,ref int column, ref int row, ref int layer)
        {
            if(algorithm==null)
            {
                return null;
            }
            short*p=null;
            int columnNum, rowNum, layerNum;
            columnNum = column;
            rowNum = row;
            layerNum = layer;
            fixed (float* pViewDir = &algorithm.viewDir[0])
            {
                fixed (float* pColumn = &algorithm.columnDir[0])
                {
                    p = algorithm.wapper.GetOneRib_CrossSection(xSpace, ySpace, fTheta, pViewDir, pColumn, &columnNum, &rowNum, &layerNum);
                }
            }
            column = columnNum;
            row = rowNum;
            layer = layerNum;
            // Same sizing as the Multi5 call: column*row*layer shorts.
            short[] output = new short[column * row * layer];
            Parallel.For(0, output.Length, i =>
              {
                  output[i] = p[i];
              });
            return output;
        }

        /// <summary>
        /// Create must have run first, and afterwards every method needs a new Create.
        /// </summary>
        public static void Release()
        {
            algorithm.wapper.Dispose();
            algorithm = null;
        }
    }
}
