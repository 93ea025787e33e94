/*
 * Removes the bed from CT volumes through a native library, giving either a new 16-bit image or a
 * one-byte-per-voxel mask. InitAlgo must run first, because it stores the body part text and
 * reconstruction diameter that every native call uses, and GetBodyIndex turns that text into a
 * numeric index. Each public method allocates an unmanaged output buffer and calls the native
 * routine through a private helper. The helper turns a zero return into true and anything else, a
 * throw included, into false. On success the buffer is copied into a managed array, then it is
 * freed and a garbage collection is forced.
 */
using System;
using System.Runtime.InteropServices;

namespace Melvevan.WS.Algorithm
{
    public class RemoveBedBoardAlgo
    {
        /// <summary>
        /// Read only by GetBodyIndex. It stays null until InitAlgo runs, and GetBodyIndex then
        /// throws inside the helpers' try, so the public methods return null.
        /// </summary>
        private string _bodyPartExamined;//头颈胸腹退腿
        private float reconDiameter;

        public RemoveBedBoardAlgo()
        {
           
        }

        public void InitAlgo(string bodyPart, float reconDiameter)
        {
            this._bodyPartExamined = bodyPart;
            this.reconDiameter = reconDiameter;
        }

        /// <summary>
        /// The output buffer is width*height*depth*2 bytes, one short per voxel. For example,
        /// 512x512x300 gives 157286400 bytes. The source stays pinned during the native call, and
        /// both the pin and the buffer are released on every path, a throw included. Returns null
        /// on failure.
        /// </summary>
        public short[] RemoveBed(short[] imageData,int[] dims,float[] spacings)
        {
            System.Diagnostics.Stopwatch sp = new System.Diagnostics.Stopwatch();
            sp.Start();
           
            GCHandle src = GCHandle.Alloc(imageData, GCHandleType.Pinned);//固定源数组指针            
            IntPtr intPtr = IntPtr.Zero;//创建非托管内存目标数组
            try
            {
                intPtr = Marshal.AllocCoTaskMem(dims[0] * dims[1] * dims[2] * 2);//初始化非托管内存空间
                bool isSucceed = RemoveBedBoard(src.AddrOfPinnedObject() , intPtr , dims , spacings);
                // Elapsed milliseconds divided by 1000.0, so 2350 ms prints 2.35. The copy that
                // follows is not included.
                var useTime = sp.ElapsedMilliseconds / 1000.0;
                Console.WriteLine(string.Format("去床板时间:{0}", useTime));
                if (isSucceed)
                {
                    // Marshal.Copy takes a count of elements, which here is the voxel count rather
                    // than the byte size given to AllocCoTaskMem.
                    short[] destImgData = new short[dims[0] * dims[1] * dims[2]];//复制到目标数组中
                    Marshal.Copy(intPtr , destImgData, 0, dims[0] * dims[1] * dims[2]);
                    return destImgData;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(intPtr);//释放非托管指针
                src.Free();//指针不托管
                // A full collection is forced after every call, successful or not.
                GC.Collect();
            }
        }

        /// <summary>
        /// The caller's pointer must stay valid for the native call, and the image must hold one
        /// short per voxel. The mask buffer is dims[0]*dims[1]*dims[2] bytes, so 512x512x300 needs
        /// 78643200.
        /// </summary>
        public unsafe byte[] RemoveBedGetMask(short* imageData, int[] dims, double[] spacings)
        {
            System.Diagnostics.Stopwatch sp = new System.Diagnostics.Stopwatch();
            sp.Start();                        
            IntPtr intPtr = Marshal.AllocCoTaskMem(dims[0]*dims[1]*dims[2]);//初始化非托管内存空间
            bool isSucceed = RemoveBedBoardGetMask(imageData, intPtr, dims, spacings);
            var useTime = sp.ElapsedMilliseconds / 1000.0;
            Console.WriteLine(string.Format("去床板时间:{0}", useTime));
            if (isSucceed)
            {              
                byte[] destMask= new byte[dims[0] * dims[1] * dims[2]];//复制到目标数组中
                Marshal.Copy(intPtr, destMask, 0, dims[0] * dims[1] * dims[2]);
                Marshal.FreeCoTaskMem(intPtr);//释放非托管指针              
                GC.Collect();
                return destMask;
            }
            else
            {               
                Marshal.FreeCoTaskMem(intPtr);//释放非托管指针
                GC.Collect();
                return null;
            }
        }

        /// <summary>
        /// Same as the pointer overload, but dims, spacing and the scalar pointer come from the VTK
        /// image, whose scalars are read as shorts.
        /// </summary>
        public unsafe byte[] RemoveBedGetMask(Kitware.VTK.vtkImageData imageData)
        {
            System.Diagnostics.Stopwatch sp = new System.Diagnostics.Stopwatch();
            sp.Start();
            int[] dims = imageData.GetDimensions();
            double[] spacing = imageData.GetSpacing();
            IntPtr intPtr = Marshal.AllocCoTaskMem(dims[0] * dims[1] * dims[2]);//初始化非托管内存空间
            bool isSucceed = RemoveBedBoardGetMask((short*)imageData.GetScalarPointer(), intPtr, dims, spacing);
            var useTime = sp.ElapsedMilliseconds / 1000.0;
            Console.WriteLine(string.Format("去床板时间:{0}", useTime));
            if (isSucceed)
            {
                byte[] destMask = new byte[dims[0] * dims[1] * dims[2]];//复制到目标数组中
                Marshal.Copy(intPtr, destMask, 0, dims[0] * dims[1] * dims[2]);
                Marshal.FreeCoTaskMem(intPtr);//释放非托管指针              
                GC.Collect();
                return destMask;
            }
            else
            {
                Marshal.FreeCoTaskMem(intPtr);//释放非托管指针
                GC.Collect();
                return null;
            }
        }

        private bool RemoveBedBoard(IntPtr inImgDataPtr, IntPtr outImgData, int[] dims, float[] spacing)
        {          
            try
            {  
                int nBody = GetBodyIndex();               
                // The constant 1 goes to nBedIndex and reconDiameter is passed as stored. Spacing
                // is taken in x, y, z order.
                int nRet =  Removed_CTImgBed(inImgDataPtr, dims[0], dims[1], dims[2], spacing[0], spacing[1], spacing[2], 1, nBody, reconDiameter, ref outImgData);
                // Only 0 counts as success; any other code falls through to false.
                if(nRet==0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        private unsafe bool RemoveBedBoardGetMask(short *inImgDataPtr, IntPtr outImgData, int[] dims, double[] spacing)
        {
            try
            {                
                int nBody = GetBodyIndex();
                // The double spacing is narrowed to float to match the native signature.
                int nRet = Removed_CTImgBed_GetMask(inImgDataPtr, dims[0], dims[1], dims[2], (float)spacing[0], (float)spacing[1], (float)spacing[2], 1, nBody, reconDiameter, ref outImgData);
                if (nRet == 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        [DllImport("RecPWinLibImgCTRemoveBedAndBackgroundTool_x64_Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Removed_CTImgBed(IntPtr pSrcData, int nWidth, int nHeight, int nSlicNum,
               float fPixelSize_x, float fPixelSize_y, float fPixelSize_z, int nBedIndex, int nBodyIndex, float fReconDiameter, ref IntPtr pDstData);

        [DllImport("RecPWinLibImgCTRemoveBedAndBackgroundTool_x64_Release.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int Removed_CTImgBed_GetMask(short* pSrcData, int nWidth, int nHeight, int nSlicNum,
                 float fPixelSize_x, float fPixelSize_y, float fPixelSize_z, int nBedIndex, int nBodyIndex, float fReconDiameter, ref IntPtr pDstData);

        private int GetBodyIndex()
        {
            // Trailing NUL characters are stripped and case is dropped, so "CHEST\0\0" matches
            // "chest" and yields 4.
            string part = _bodyPartExamined.TrimEnd('\0').ToLower();
            switch (part)
            {
                case "head":
                    return 0;
                case "foot":
                // Both texts map to index 1.
                case "lowerextremity":
                    return 1;
                case "neck":
                    return 2;
                case "cardic":
                    return 3;
                case "chest":
                    return 4;
                // Any unlisted part, empty text included, gets 0, the same index as head.
                default:
                    return 0;
            }
        }
    }
}
