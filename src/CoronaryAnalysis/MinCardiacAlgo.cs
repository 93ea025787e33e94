/*
 * Wraps a native coronary-analysis object behind a managed API. The CT volume goes in as a raw
 * pointer, and heart and cardiac masks are computed on request and returned as native byte
 * pointers. Centerlines for three named vessels, point pairs and interactive tracing come back as
 * flat float arrays. Each float-array getter asks the native side for a point count, then copies
 * count × 3 floats into a new managed array. Release hands cleanup to the native object.
 */
using Kitware.VTK;

namespace Melvevan.WS.Algorithm.CoronaryAnalysis {
    public class MinCardiacAlgo {
        private VesselCardiacAnalysisWapper vesselCardiacAnalysisWapper;

        private int[] dimension;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MinCardiacAlgo() {
            vesselCardiacAnalysisWapper = new VesselCardiacAnalysisWapper();
        }

        /// <summary>
        /// Passes the VTK scalar buffer as short* without copying it, so the vtkImageData must stay
        /// alive and unchanged while the native side uses it. dims and spacings are read in x, y, z
        /// order, and the spacings are narrowed to float.
        /// </summary>
        unsafe public bool SetImageData(vtkImageData img,int[] dims, double[] spacings) {
            return vesselCardiacAnalysisWapper.SetImageData((short*)img.GetScalarPointer(),dims[0], dims[1], dims[2],
                  (float)spacings[0], (float)spacings[1], (float)spacings[2]);
        }

        public bool CanComputeHeartMask() {
           return vesselCardiacAnalysisWapper.ComputeHeartMask();
        }
      
        /// <summary>
        /// The pointer comes straight from the native object and is not copied into managed memory.
        /// </summary>
        unsafe public byte* GetHeartMask() {
            return vesselCardiacAnalysisWapper.GetHeartMask();
        }

        public bool CanComputeCardiacMask() {
            return vesselCardiacAnalysisWapper.ComputeCardiacMask();
        }

        unsafe public byte* GetCardiacMask() {
            return vesselCardiacAnalysisWapper.GetCardiacMask();
        }

        /// <summary>
        /// Takes a mask pointer, such as the one from GetHeartMask, and reports whether the native
        /// centerline computation succeeded.
        /// </summary>
        public unsafe bool CanComputeCenterLine(byte* heartMask)
        {
            return vesselCardiacAnalysisWapper.ComputeCenterLine(heartMask);
        }

        /// <summary>
        /// The native call writes the point count into len, and three floats per point are copied.
        /// For example, len = 4 gives a 12-float array, and len = 0 gives an empty array.
        /// </summary>
        public unsafe float[] GetLAD() {
            int len = 0;
            float *resultPtr = vesselCardiacAnalysisWapper.GetLAD(&len);
            float[] resultLineArray = new float[len * 3];
            for (int i = 0; i < len * 3; i++) {
                resultLineArray[i] = resultPtr[i];
            }
            return resultLineArray;
        }

        public unsafe float[] GetRCA() {
            int len = 0;
            float* resultPtr = vesselCardiacAnalysisWapper.GetRCA(&len);
            float[] resultLineArray = new float[len * 3];
            for(int i = 0; i < len * 3; i++) {
                resultLineArray[i] = resultPtr[i];
            }
            return resultLineArray;
        }

        public unsafe float[] GetLCX() {
            int len = 0;
            float* resultPtr = vesselCardiacAnalysisWapper.GetLCX(&len);
            float[] resultLineArray = new float[len * 3];
            for (int i = 0; i < len * 3; i++) {
                resultLineArray[i] = resultPtr[i];
            }
            return resultLineArray;
        }

        public double GetPointBetweenDis()
        {
            return vesselCardiacAnalysisWapper.GetPointBetweenDis();
        }

        public unsafe float[] GetPairLine(int beginPos, int endPos)
        {
            int len = 0;
            float* resultPtr = vesselCardiacAnalysisWapper.GetPairLine(beginPos, endPos,&len);
            float[] resultLineArray = new float[len*3];
            for(int i = 0; i < resultLineArray.Length; i++) {
                resultLineArray[i] = resultPtr[i];
            }
            return resultLineArray;
        }

        public void SetTracingInitial() {
            vesselCardiacAnalysisWapper.SetTracingInitial();
        }

        /// <summary>
        /// If the native side returns fewer than two points, this yields null instead of an array,
        /// so callers must check for null. Otherwise the copy works as in GetLAD.
        /// </summary>
        public unsafe float[] AddTracing(int beginPos) {
            int len = 0;
            float* resultPtr = vesselCardiacAnalysisWapper.AddTracingPos(beginPos,&len);
            if(len < 2) {
                return null;
            }
            float[] resultLineArray = new float[len * 3];
            for (int i = 0; i < resultLineArray.Length; i++) {
                resultLineArray[i] = resultPtr[i];
            }
            return resultLineArray;
        }

        /// <summary>
        /// Uses the same count-then-copy pattern as GetLAD, applied to the result of the native
        /// TracingBack call.
        /// </summary>
        public unsafe float[] TrackingBack() {
            int len = 0;
            float* resultPtr = vesselCardiacAnalysisWapper.TracingBack(&len);
            float[] resultLineArray = new float[len * 3];
            for (int i = 0; i < resultLineArray.Length; i++) {
                resultLineArray[i] = resultPtr[i];
            }
            return resultLineArray;
        }

        public void Release()
        {
            vesselCardiacAnalysisWapper.Release();
        }
    }
}
