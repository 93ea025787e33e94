/*
 * Registers CT series to a CTA series through a native registration object and keeps pointers to
 * the registered CT volumes. Each series is loaded by DicomRead, which fills the voxel array,
 * dimensions and spacing through ref arguments. The three-series path picks a mode based on
 * whether the two CT series share geometry, while the two-series path always uses mode 2. On both
 * paths the configuration calls and SetImageDataCTA come before SetImageDataCT and the native
 * ComputerRegist. The results are exposed as raw short pointers through GetImageDataCT1 and
 * GetImageDataCT3.
 */
using System;
using Kitware.VTK;

namespace Melvevan.WS.Algorithm.Registration {
    /// <summary>
    /// CTA-CT数据配准算法
    /// </summary>
    public partial class RegistrationAlgo {
        private RegistProcessWapper registProcessWapperObj;

        /// <summary>
        /// These hold pointers returned by the native object after registration. They are not
        /// copied into managed arrays, and each keeps its last value until another registration
        /// overwrites it.
        /// </summary>
        unsafe private short* imageDataCT1Fixed;
        unsafe private short* imageDataCT3Fixed;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RegistrationAlgo() {
            registProcessWapperObj = new RegistProcessWapper();
        }

        /// <summary>
        /// 读取三组序列数据执行配准算法
        /// </summary>
        unsafe public void ComputerRegist(string series1, string series2, string series3) {
            int widthCT1 = 0;
            int heightCT1 = 0;
            int layerCT1 = 0;
            float spaceCT1X = 0;
            float spaceCT1Y = 0;
            float spaceCT1Z = 0;
            string seriesCT1 = series1;
            short[] imageArrayCT1 = new short[] { 1, 2, 3 };
            // DicomRead receives every argument by ref, so it replaces the array and geometry
            // values set above with what it reads from the series.
            DicomRead(ref imageArrayCT1, ref widthCT1, ref heightCT1, ref layerCT1, ref spaceCT1X, ref spaceCT1Y, ref spaceCT1Z, ref seriesCT1);

            int widthCTA = 0;
            int heightCTA = 0;
            int layerCTA = 0;
            float spaceCTAX = 0;
            float spaceCTAY = 0;
            float spaceCTAZ = 0;
            string seriesCTA = series2;
            short[] imageArrayCTA = new short[] { 1, 2, 3 };
            DicomRead(ref imageArrayCTA, ref widthCTA, ref heightCTA, ref layerCTA, ref spaceCTAX, ref spaceCTAY, ref spaceCTAZ, ref seriesCTA);

            int widthCT3 = 0;
            int heightCT3 = 0;
            int layerCT3 = 0;
            float spaceCT3X = 0;
            float spaceCT3Y = 0;
            float spaceCT3Z = 0;
            string seriesCT3 = series3;
            short[] imageArrayCT3 = new short[] { 1, 2, 3 };
            DicomRead(ref imageArrayCT3, ref widthCT3, ref heightCT3, ref layerCT3, ref spaceCT3X, ref spaceCT3Y, ref spaceCT3Z, ref seriesCT3);

            // Compares the geometry of the two CT series using exact float equality for the
            // spacings. Any mismatch in width, height, slice count or spacing sends them through
            // two separate registrations in mode 3. Exact equality allows one combined
            // registration in mode 4.
            if (widthCT1 != widthCT3 || heightCT1 != heightCT3 || layerCT1 != layerCT3 ||
                spaceCT1X != spaceCT3X || spaceCT1Y != spaceCT3Y || spaceCT1Z != spaceCT3Z) {

                registProcessWapperObj.SetRegistMode(3);

                registProcessWapperObj.SetRoughRegFlag(true);

                // Math.Pow(.5, 3) is 0.125; it is passed with 1.0 as the two elastic zoom
                // coefficients.
                registProcessWapperObj.SetElasticZoomCoefficient((float)Math.Pow(.5, 3), 1.0f);

                // &imageArrayCTA[0] needs a non-empty array; an empty one throws
                // IndexOutOfRangeException here.
                fixed (short* imageDataCTA = &imageArrayCTA[0]) {
                    registProcessWapperObj.SetImageDataCTA(imageDataCTA, widthCTA, heightCTA, layerCTA, spaceCTAX, spaceCTAY, spaceCTAZ);
                }
                fixed (short* imageDataCT1 = &imageArrayCT1[0]) {
                    registProcessWapperObj.SetImageDataCT(imageDataCT1, widthCT1, heightCT1, layerCT1, spaceCT1X, spaceCT1Y, spaceCT1Z);

                    registProcessWapperObj.ComputerRegist();
                    Console.WriteLine("The first registration is over!");
                    // The first result is read before CT3 replaces CT1, because the next
                    // SetImageDataCT and ComputerRegist calls reuse the same native object.
                    imageDataCT1Fixed = registProcessWapperObj.GetImageDataFix();
                    Console.WriteLine("ImageDataCT1Fixed is ok!");
                }
                fixed (short* imageDataCT3 = &imageArrayCT3[0]) {
                    registProcessWapperObj.SetImageDataCT(imageDataCT3, widthCT3, heightCT3, layerCT3, spaceCT3X, spaceCT3Y, spaceCT3Z);

                    registProcessWapperObj.ComputerRegist();
                    Console.WriteLine("The second registration is over!");
                    imageDataCT3Fixed = registProcessWapperObj.GetImageDataFix();
                    Console.WriteLine("ImageDataCT3Fixed is ok!");
                }
            } else {
                registProcessWapperObj.SetRegistMode(4);
                registProcessWapperObj.SetRoughRegFlag(true);
                registProcessWapperObj.SetElasticZoomCoefficient((float)Math.Pow(.5, 3), 1.0f);
                fixed (short* imageDataCTA = &imageArrayCTA[0]) {
                    registProcessWapperObj.SetImageDataCTA(imageDataCTA, widthCTA, heightCTA, layerCTA, spaceCTAX, spaceCTAY, spaceCTAZ);
                }
                fixed (short* imageDataCT1 = &imageArrayCT1[0]) {
                    fixed (short* imageDataCT3 = &imageArrayCT3[0]) {
                        // Both CT volumes and their geometry go in a single call, and the two
                        // results are fetched with the liver getters instead of GetImageDataFix.
                        registProcessWapperObj.SetImageDataCT(imageDataCT1, widthCT1, heightCT1, layerCT1, spaceCT1X, spaceCT1Y, spaceCT1Z, imageDataCT3, widthCT3, heightCT3, layerCT3, spaceCT3X, spaceCT3Y, spaceCT3Z);
                        registProcessWapperObj.ComputerRegist();
                        Console.WriteLine("The Combination Liver registration is over!");
                        imageDataCT1Fixed = registProcessWapperObj.GetLiverImageDataCT1Fix();
                        imageDataCT3Fixed = registProcessWapperObj.GetLiverImageDataCT3Fix();
                        Console.WriteLine("ImageDataCT1Fixed is ok!");
                    }
                }
            }
        }

        /// <summary>
        /// 读取两组序列数据执行配准算法
        /// </summary>
        unsafe public void ComputerRegist(string series1, string series2) {
            int widthCT1 = 0;
            int heightCT1 = 0;
            int layerCT1 = 0;
            float spaceCT1X = 0;
            float spaceCT1Y = 0;
            float spaceCT1Z = 0;
            // Here series2 is the CT and series1 is the CTA, whereas the three-series overload
            // uses series1 as CT and series2 as CTA.
            string seriesCT1 = series2;
            short[] imageArrayCT1 = new short[] { 1, 2, 3 };
            DicomRead(ref imageArrayCT1, ref widthCT1, ref heightCT1, ref layerCT1, ref spaceCT1X, ref spaceCT1Y, ref spaceCT1Z, ref seriesCT1);

            int widthCTA = 0;
            int heightCTA = 0;
            int layerCTA = 0;
            float spaceCTAX = 0;
            float spaceCTAY = 0;
            float spaceCTAZ = 0;
            string seriesCTA = series1;
            short[] imageArrayCTA = new short[] { 1, 2, 3 };
            DicomRead(ref imageArrayCTA, ref widthCTA, ref heightCTA, ref layerCTA, ref spaceCTAX, ref spaceCTAY, ref spaceCTAZ, ref seriesCTA);

            // This path uses mode 2 with a second zoom coefficient of 1.25, and it does not call
            // SetRoughRegFlag. imageDataCT3Fixed is not touched, so GetImageDataCT3 keeps any
            // earlier value.
            registProcessWapperObj.SetRegistMode(2);

            registProcessWapperObj.SetElasticZoomCoefficient((float)Math.Pow(.5, 3), 1.25f);
            fixed (short* imageDataCTA = &imageArrayCTA[0]) {
                registProcessWapperObj.SetImageDataCTA(imageDataCTA, widthCTA, heightCTA, layerCTA, spaceCTAX, spaceCTAY, spaceCTAZ);
            }
            fixed (short* imageDataCT1 = &imageArrayCT1[0]) {
                registProcessWapperObj.SetImageDataCT(imageDataCT1, widthCT1, heightCT1, layerCT1, spaceCT1X, spaceCT1Y, spaceCT1Z);

                registProcessWapperObj.ComputerRegist();
                Console.WriteLine("The first registration is over!");
                imageDataCT1Fixed = registProcessWapperObj.GetImageDataFix();
                Console.WriteLine("ImageDataCT1Fixed is ok!");
            }
        }

        /// <summary>
        /// These properties return the stored pointers as is, and each is null until a registration
        /// has stored it.
        /// </summary>
        unsafe public short* GetImageDataCT1 { get { return imageDataCT1Fixed; } }
        unsafe public short* GetImageDataCT3 { get { return imageDataCT3Fixed; } }

        /// <summary>
        /// 该函数用于释放资源
        /// </summary>
        public void Release() {
            registProcessWapperObj.Release();
        }
    }
}
