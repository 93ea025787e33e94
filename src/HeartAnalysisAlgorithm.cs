/*
 * Exposes one native LV_MO_AnalysisWrapper through static methods that all share the single static
 * algorithm instance. Create builds a fresh instance, keeps the volume width, height, layer and
 * count, and hands them to SetAllDims. SetData pins the caller's arrays for one native call, and
 * the setters, Run, the Modify and Reset calls and Update drive the wrapper. The getters copy
 * wrapper fields or native buffers into new managed arrays. The other methods read algorithm, so
 * Create must come first, and Dispose ends the session until Create runs again.
 */
using System.Threading.Tasks;

namespace Melvevan.WS.Algorithm
{
    public class HeartAnalysisAlgorithm
    {
        /// <summary>
        /// Shared by every static method; a second Create replaces it, so two callers cannot hold
        /// separate analyses at once.
        /// </summary>
        static HeartAnalysisAlgorithm algorithm;
        LV_MO_AnalysisWrapper wapper = new LV_MO_AnalysisWrapper();
        /// <summary>
        /// Dimensions kept from Create. GetLvMoMask sizes one mask from all four, and
        /// GetAllLVVolumes sizes its result from mCount.
        /// </summary>
        int mWidth;
        int mHeight;
        int mLayer;
        int mCount;
        public static bool Create(int width, int height, int layer, int count)
        {
            // Any exception from construction or SetAllDims is turned into false, so callers see a
            // failed setup rather than a throw.
            try
            {
                algorithm = new HeartAnalysisAlgorithm();

                algorithm.mWidth = width;
                algorithm.mHeight = height;
                algorithm.mLayer = layer;
                algorithm.mCount = count;
                return algorithm.wapper.SetAllDims(width, height, layer,count);
            }
            catch
            {
                return false;
            }
        }

        public static unsafe bool SetData(short[] datas,int[] dims,float[] spaces,int seriesNum)
        {
            // Each array is pinned only while RepeatSetData runs. Taking &x[0] of an empty array
            // throws IndexOutOfRangeException before the native call is reached.
            fixed (short* pDatas=&datas[0])
            {
                fixed(int* pDims=&dims[0])
                {
                    fixed(float* pSpace=&spaces[0])
                    {
                       return algorithm.wapper.RepeatSetData(pDatas, pDims,pSpace, seriesNum);
                    }
                }
            }
        }

        public static void Run()
        {
            algorithm.wapper.Run();
        }

        public static int GetSeriesIndex(int index)
        {
            // 0 returns m_ESIndex and 1 returns m_EDIndex. Any other index gives -1 without
            // touching algorithm.
            switch(index)
            {
                case 0:
                    return algorithm.wapper.m_ESIndex;
                case 1:
                    return algorithm.wapper.m_EDIndex;
                default:
                    return -1;
            }
        }

        public static unsafe byte[] GetLvMoMask(int number)
        {
            var pMask = algorithm.wapper.Get_LV_MO_Mask();
            // One mask's byte count is the whole volume split over mCount, with integer division.
            // For 256*256*240 with count 20 that is 786432 bytes, and number 2 copies the block
            // starting at 1572864.
            byte[] mask = new byte[algorithm.mWidth * algorithm.mHeight * algorithm.mLayer / algorithm.mCount];
            Parallel.For(0, mask.Length, i =>
              {
                  mask[i] = pMask[i + number * mask.Length];
              });
            return mask;
        }

        public static void SetHR(float value)
        {
            algorithm.wapper.SetHR(value);
        }

        public static void SetHeight(float value)
        {
            algorithm.wapper.SetHeight(value);
        }

        public static void SetWeight(float value)
        {
            algorithm.wapper.SetWeight(value);
        }

        public static unsafe float[] GetAllLVVolumes()
        {
            var LV = algorithm.wapper.Get_All_LV_Volumes();
            // mCount entries, read in order from the native buffer.
            float[] volumes = new float[algorithm.mCount];
            Parallel.For(0, volumes.Length, i =>
              {
                  volumes[i] = LV[i];
              });
            return volumes;
        }

        public static unsafe float[] GetPolarMap(int index,ref int width,ref int height)
        {
            // width and height are written back before the index is checked, so the caller
            // receives the map size even when an unknown index returns null.
            width = algorithm.wapper.m_PolarMapColumns;
            height = algorithm.wapper.m_PolarMapRows;
            float[] polar=new float[width*height];
            // Indexes 0 to 3 choose m_ES_PolarMap, m_ED_PolarMap, m_Thick_PolarMap and
            // m_Motion_PolarMap, each copied as width*height floats.
            switch(index)
            {
                case 0:
                    Parallel.For(0, polar.Length, i =>
                      {
                          polar[i] = algorithm.wapper.m_ES_PolarMap[i];
                      });
                    break;
                case 1:
                    Parallel.For(0, polar.Length, i =>
                    {
                        polar[i] = algorithm.wapper.m_ED_PolarMap[i];
                    });
                    break;
                case 2:
                    Parallel.For(0, polar.Length, i =>
                    {
                        polar[i] = algorithm.wapper.m_Thick_PolarMap[i];
                    });
                    break;
                case 3:
                    Parallel.For(0, polar.Length, i =>
                    {
                        polar[i] = algorithm.wapper.m_Motion_PolarMap[i];
                    });
                    break;
                default:
                    return null;
            }
            return polar;
        }

        public static float GetAnalysisResult(int index)
        {
            // An index outside 0 to 10 returns -1 without touching algorithm.
            switch (index)
            {
                case 0:
                    return algorithm.wapper.m_EF;
                case 1:
                    return algorithm.wapper.m_EDV;
                case 2:
                    return algorithm.wapper.m_ESV;
                case 3:
                    return algorithm.wapper.m_SV;
                case 4:
                    return algorithm.wapper.m_CO;
                case 5:
                    return algorithm.wapper.m_MM;
                case 6:
                    return algorithm.wapper.m_SI;
                case 7:
                    return algorithm.wapper.m_CI;
                case 8:
                    return algorithm.wapper.m_MOV;
                case 9:
                    return algorithm.wapper.m_MMI;
                case 10:
                    return algorithm.wapper.m_BSA;
                default:
                    return -1;
            }
        }

        public static unsafe float[] GetCoordinateBottom()
        {
            var center = algorithm.wapper.GetCoordinateBottom();
            // Three floats are copied from the pointer GetCoordinateBottom returns.
            // GetCoordinateTop reads three the same way, and GetCoordinate reads nine.
            float[] result = new float[3];
            Parallel.For(0, result.Length, i =>
              {
                  result[i] = center[i];
              });
            return result;
        }

        public static unsafe float[] GetCoordinateTop()
        {
            var center = algorithm.wapper.GetCoordinateTop();
            float[] result = new float[3];
            Parallel.For(0, result.Length, i =>
            {
                result[i] = center[i];
            });
            return result;
        }

        public static unsafe float[] GetCoordinate()
        {
            var line = algorithm.wapper.GetCoordinate();
            float[] result = new float[9];
            Parallel.For(0, result.Length, i =>
              {
                  result[i] = line[i];
              });
            return result;
        }

        

        public static unsafe void ModifyMoAxis(int[] points)
        {
            // points is pinned only during Modify_MO_Axis, and an empty array throws before the
            // call.
            fixed (int* pPoints=&points[0])
            {
                algorithm.wapper.Modify_MO_Axis(pPoints);
            }
        }

        public static unsafe void ModifyMoMask(byte[] mask,int index)
        {
            // mask is pinned only during Modify_MO_Mask, and index is passed through unchanged.
            fixed(byte* pMask=&mask[0])
            {
                algorithm.wapper.Modify_MO_Mask(pMask,index);
            }
        }

        public static void ResetEsEd(int es,int ed)
        {
            algorithm.wapper.Reset_ES_ED_Index(es, ed);
        }

        public static void Update()
        {
            algorithm.wapper.update();
        }

        public static void Dispose()
        {
            // After Release the static reference is cleared, so any later call that reaches
            // algorithm throws NullReferenceException until Create runs again.
            algorithm.wapper.Release();
            algorithm = null;
        }
    }
}
