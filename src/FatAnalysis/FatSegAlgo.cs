/*
 * Runs native fat segmentation on CT data and packs its outputs into FatAnalysisAlgoResult. Each
 * entry point pins managed ushort buffers and passes them, with the raw VTK scalar pointer, to the
 * native segmenter. It then copies the masks into short arrays and reads counts and HU statistics
 * back through pointer out-parameters. Mask buffers are sized 512 × 512 per slice whatever the
 * image's x and y dimensions are. Every method returns null when the native call reports failure
 * or throws, and only the two-argument constructor sets the fat HU window.
 */
using Kitware.VTK;
using System;
using System.Threading.Tasks;

namespace Melvevan.WS.Algorithm.FatAnalysis {
    /// <summary>
    /// 脂肪分析算法类
    /// </summary>
    public class FatAnalysisAlgo {
        /// <summary>
        /// One native segmenter is shared by all calls on this instance, so settings made through
        /// it, such as the HU window from the constructor, apply to every later call.
        /// </summary>
        FatSegProcessWapper fatSegProcessWapper;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FatAnalysisAlgo() {
            fatSegProcessWapper = new FatSegProcessWapper();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="LowThreshold">
        /// Fat low Hu value
        /// </param>
        /// <param name="HighThreshold">
        /// Fat high Hu value
        /// </param>
        public FatAnalysisAlgo(int LowThreshold, int HighThreshold) {
            // The parameterless constructor skips SetFatHu and leaves the HU window to the native
            // object.
            fatSegProcessWapper = new FatSegProcessWapper();
            fatSegProcessWapper.SetFatHu(LowThreshold, HighThreshold);
        }

        /// <summary>
        /// 一个断层的脂肪分割法
        /// </summary>
        /// <param name="image">图像数据</param>
        unsafe public FatAnalysisAlgoResult FatSplit1S(vtkImageData image) {
            //获取原始图像数据
            short* imagedata = (short*)image.GetScalarPointer();

            // The result starts with every count and statistic at zero and both masks null.
            // FatSplit1S fills only the two counts.
            FatAnalysisAlgoResult fatAnalysisAlgoResult = new FatAnalysisAlgoResult();

            //实例化皮下脂肪Mask数据缓冲区
            ushort[] subMask = new ushort[512 * 512];

            //实例化内脏脂肪Mask数据缓冲区
            ushort[] visMask = new ushort[512 * 512];

            // The native call writes the subcutaneous and visceral counts through the addresses of
            // these locals.
            int subNum = 0;

            int visNum = 0;

            bool fatSplitFlag = false;

            try {
                // fixed pins both mask arrays only for the duration of the native call. The masks
                // are then dropped, so this method returns counts but no mask.
                fixed (ushort* visMaskPtr = visMask, subMaskPtr = subMask) {

                    fatSplitFlag = fatSegProcessWapper.FatSplit1S(imagedata, subMaskPtr, visMaskPtr, &subNum, &visNum);
                }

                if(fatSplitFlag) {
                    fatAnalysisAlgoResult.subcutaneousFatNum = subNum;
                    fatAnalysisAlgoResult.veseralFatNum = visNum;
                    return fatAnalysisAlgoResult;
                }

            } catch(Exception) {
                // Any exception is only logged to the console, and the method then falls through
                // to return null, just as a failed split does.
                Console.WriteLine("调用异常");
            }
            return null;
        }

        /// <summary>
        /// 放射影像的脂肪分割方法
        /// </summary>
        /// <param name="imageData">图像数据</param>
        unsafe public FatAnalysisAlgoResult FatSplitImageData(vtkImageData imageData, int startLayer, int endLayer) {
            //设置层数
            int layerNum = imageData.GetDimensions()[2];

            //获取原始图像数据
            short* imagedata = (short*)imageData.GetScalarPointer();

            FatAnalysisAlgoResult fatAnalysisAlgoResult = new FatAnalysisAlgoResult();

            //实例化皮下脂肪和内脏脂肪的Mask数据缓冲区
            ushort[] subcutaneousFatMask = new ushort[512 * 512 * layerNum];

            // Like the subcutaneous buffer above, this holds one 512 × 512 plane per slice. For
            // example, 100 slices give 512 × 512 × 100 = 26,214,400 elements per mask, so memory
            // grows linearly with layerNum.
            ushort[] veseralFatMask = new ushort[512 * 512 * layerNum];

            //皮下脂肪计数
            int subNum = 0;

            //内脏脂肪计数
            int visNum = 0;

            //放射影像脂肪分割标识
            bool fatSplitFlag = false;

            //设置分割的开始和结束层数
            fatSplitFlag = fatSegProcessWapper.SetLayers(startLayer, endLayer);

            // If SetLayers fails, the && below skips the native split entirely. The masks are
            // still copied, all zero, and the method then returns null.
            try {
                fixed (ushort* visMaskPtr = veseralFatMask, subMaskPtr = subcutaneousFatMask) {

                    //放射影像脂肪分割调用
                    fatSplitFlag = fatSplitFlag && fatSegProcessWapper.FatSplitImageData(imagedata, layerNum, subMaskPtr, visMaskPtr, &subNum, &visNum);

                    //返回内脏脂肪Mask
                    fatAnalysisAlgoResult.veseralFatMask = new short[veseralFatMask.Length];

                    // Copies the mask into the result in parallel, converting each value to short;
                    // each index is written by one iteration only. A ushort value above 32767
                    // becomes negative after the cast.
                    Parallel.For(0, veseralFatMask.Length, (int i) => {
                        fatAnalysisAlgoResult.veseralFatMask[i] = (short)veseralFatMask[i];
                    });

                    //返回皮下脂肪Mask
                    fatAnalysisAlgoResult.subcutaneousFatMask = new short[subcutaneousFatMask.Length];

                    Parallel.For(0, subcutaneousFatMask.Length, (int i) => {
                        fatAnalysisAlgoResult.subcutaneousFatMask[i] = (short)subcutaneousFatMask[i];
                    });
                }

                //如果脂肪分割成功
                if(fatSplitFlag) {
                    //返回皮下脂肪数
                    fatAnalysisAlgoResult.subcutaneousFatNum = subNum;

                    //返回内脏脂肪数
                    fatAnalysisAlgoResult.veseralFatNum = visNum;

                    // The same four locals are reused for each statistics group. Result fields are
                    // written only when that group's call succeeds, so a failed group leaves its
                    // fields at zero while the method still returns the result.
                    int max = 0; int min = 0; int mean = 0; float sd = 0;

                    fatSplitFlag = fatSegProcessWapper.GetSubcutaneousStasticalParameters(&max, &min, &mean, &sd);
                    if(fatSplitFlag) {
                        fatAnalysisAlgoResult.subcutaneousHuMax = max;
                        fatAnalysisAlgoResult.subcutaneousHuMin = min;
                        fatAnalysisAlgoResult.subcutaneousHuMean = mean;
                        fatAnalysisAlgoResult.subcutaneousHuStandardDeviation = sd;
                    }

                    fatSplitFlag = fatSegProcessWapper.GetVeseralStasticalParameters(&max, &min, &mean, &sd);
                    if(fatSplitFlag) {
                        fatAnalysisAlgoResult.veseralHuMax = max;
                        fatAnalysisAlgoResult.veseralHuMin = min;
                        fatAnalysisAlgoResult.veseralHuMean = mean;
                        fatAnalysisAlgoResult.veseralHuStandardDeviation = sd;
                    }

                    // Fetches total statistics over both fat kinds. From here on, fatSplitFlag
                    // only gates each copy and no longer affects whether the result is returned.
                    fatSplitFlag = fatSegProcessWapper.GetTotolStasticalParameters(&max, &min, &mean, &sd);
                    if(fatSplitFlag) {
                        fatAnalysisAlgoResult.huMax = max;
                        fatAnalysisAlgoResult.huMin = min;
                        fatAnalysisAlgoResult.huMean = mean;
                        fatAnalysisAlgoResult.huStandardDeviation = sd;
                    }
                    // The slice range echoed back is the one the caller requested, not one
                    // reported by the native side.
                    fatAnalysisAlgoResult.startSliceNumber = startLayer;
                    fatAnalysisAlgoResult.endSliceNumber = endLayer;
                    return fatAnalysisAlgoResult;
                }
            } catch(Exception) {
                Console.WriteLine("调用异常");
            }
            return null;
        }

        /// <summary>
        /// This overload takes two byte masks tied to a start slice and an end slice, and the
        /// native side builds the pie-chart split from them. Unlike the 3D-mask overload, it
        /// fetches no total statistics, so huMax, huMin, huMean and huStandardDeviation stay zero.
        /// </summary>
        unsafe public FatAnalysisAlgoResult FatSplitPieChart(vtkImageData imageData, byte[] mask1, int startLayer, byte[] mask2, int endLayer) {
            //设置层数
            int layerNum = imageData.GetDimensions()[2];

            //获取原始图像数据
            short* imagedata = (short*)imageData.GetScalarPointer();

            FatAnalysisAlgoResult fatAnalysisAlgoResult = new FatAnalysisAlgoResult();

            //实例化皮下脂肪和内脏脂肪的Mask数据缓冲区
            ushort[] subcutaneousFatMask = new ushort[512 * 512 * layerNum];

            ushort[] veseralFatMask = new ushort[512 * 512 * layerNum];

            //皮下脂肪计数
            int subNum = 0;

            //内脏脂肪计数
            int visNum = 0;

            //脂肪分割标识
            bool fatSplitFlag = false;

            // The native API takes ushort masks, so each byte is widened; values from 0 to 255
            // carry over unchanged.
            ushort[] startMask = new ushort[mask1.Length];

            Parallel.For(0, mask1.Length, (int i) => {
                startMask[i] = mask1[i];
                // Every nonzero element triggers a console write from a parallel iteration, so the
                // number and order of these lines follow the mask contents and scheduling.
                if(startMask[i] > 0) {
                    Console.WriteLine("有标记");
                }
            });

            ushort[] endMask = new ushort[mask2.Length];

            Parallel.For(0, mask2.Length, (int i) => {
                endMask[i] = mask2[i];
            });

            try {
                // All four arrays are pinned together so the native call can read both slice masks
                // and write both output masks.
                fixed (ushort* visMaskPtr = veseralFatMask, subMaskPtr = subcutaneousFatMask, startMaskPtr = startMask, endMaskPtr = endMask) {

                    //扇形统计
                    fatSplitFlag = fatSegProcessWapper.FatSplitPieChart(imagedata, layerNum, startMaskPtr, startLayer, endMaskPtr, endLayer, subMaskPtr, visMaskPtr, &subNum, &visNum);

                    //返回内脏脂肪Mask
                    fatAnalysisAlgoResult.veseralFatMask = new short[veseralFatMask.Length];

                    Parallel.For(0, veseralFatMask.Length, (int i) => {
                        fatAnalysisAlgoResult.veseralFatMask[i] = (short)veseralFatMask[i];
                    });

                    //返回皮下脂肪Mask
                    fatAnalysisAlgoResult.subcutaneousFatMask = new short[subcutaneousFatMask.Length];

                    Parallel.For(0, subcutaneousFatMask.Length, (int i) => {
                        fatAnalysisAlgoResult.subcutaneousFatMask[i] = (short)subcutaneousFatMask[i];
                    });
                }

                //如果脂肪分割成功
                if(fatSplitFlag) {
                    //返回皮下脂肪数
                    fatAnalysisAlgoResult.subcutaneousFatNum = subNum;

                    //返回内脏脂肪数
                    fatAnalysisAlgoResult.veseralFatNum = visNum;

                    int max = 0; int min = 0; int mean = 0; float sd = 0;

                    // Pie-chart statistics come from separate native getters, not the whole-range
                    // ones that FatSplitImageData uses.
                    fatSplitFlag = fatSegProcessWapper.GetPieChartSubcutaneousStasticalParameters(&max, &min, &mean, &sd);
                    if(fatSplitFlag) {
                        fatAnalysisAlgoResult.subcutaneousHuMax = max;
                        fatAnalysisAlgoResult.subcutaneousHuMin = min;
                        fatAnalysisAlgoResult.subcutaneousHuMean = mean;
                        fatAnalysisAlgoResult.subcutaneousHuStandardDeviation = sd;
                    }

                    fatSplitFlag = fatSegProcessWapper.GetPieChartVeseralStasticalParameters(&max, &min, &mean, &sd);
                    if(fatSplitFlag) {
                        fatAnalysisAlgoResult.veseralHuMax = max;
                        fatAnalysisAlgoResult.veseralHuMin = min;
                        fatAnalysisAlgoResult.veseralHuMean = mean;
                        fatAnalysisAlgoResult.veseralHuStandardDeviation = sd;
                    }

                    fatAnalysisAlgoResult.startSliceNumber = startLayer;
                    fatAnalysisAlgoResult.endSliceNumber = endLayer;
                    return fatAnalysisAlgoResult;
                }
            } catch(Exception) {
                Console.WriteLine("调用异常");
            }
            return null;
        }

        /// <summary>
        /// This overload takes one ushort mask for the whole volume and pins it as is, with no
        /// conversion copy, unlike the two-mask overload.
        /// </summary>
        unsafe public FatAnalysisAlgoResult FatSplitPieChart(vtkImageData imageData, ushort[] mask3D, int startLayer, int endLayer) {
            //设置层数
            int layerNum = imageData.GetDimensions()[2];

            //获取原始图像数据
            short* imagedata = (short*)imageData.GetScalarPointer();

            FatAnalysisAlgoResult fatAnalysisAlgoResult = new FatAnalysisAlgoResult();

            //实例化皮下脂肪和内脏脂肪的Mask数据缓冲区
            ushort[] subcutaneousFatMask = new ushort[512 * 512 * layerNum];

            ushort[] veseralFatMask = new ushort[512 * 512 * layerNum];

            //皮下脂肪计数
            int subNum = 0;

            //内脏脂肪计数
            int visNum = 0;

            //脂肪分割标识
            bool fatSplitFlag = false;

            try {
                fixed(ushort* visMaskPtr = veseralFatMask, subMaskPtr = subcutaneousFatMask, mask3DPtr = mask3D) {

                    //扇形统计
                    fatSplitFlag = fatSegProcessWapper.FatSplitPieChart(imagedata, layerNum, mask3DPtr, subMaskPtr, visMaskPtr, &subNum, &visNum);

                    //返回内脏脂肪Mask
                    fatAnalysisAlgoResult.veseralFatMask = new short[veseralFatMask.Length];

                    Parallel.For(0, veseralFatMask.Length, (int i) => {
                        fatAnalysisAlgoResult.veseralFatMask[i] = (short)veseralFatMask[i];
                    });

                    //返回皮下脂肪Mask
                    fatAnalysisAlgoResult.subcutaneousFatMask = new short[subcutaneousFatMask.Length];

                    Parallel.For(0, subcutaneousFatMask.Length, (int i) => {
                        fatAnalysisAlgoResult.subcutaneousFatMask[i] = (short)subcutaneousFatMask[i];
                    });
                }

                //如果脂肪分割成功
                if(fatSplitFlag) {
                    //返回皮下脂肪数
                    fatAnalysisAlgoResult.subcutaneousFatNum = subNum;

                    //返回内脏脂肪数
                    fatAnalysisAlgoResult.veseralFatNum = visNum;

                    int max = 0; int min = 0; int mean = 0; float sd = 0;

                    fatSplitFlag = fatSegProcessWapper.GetPieChartSubcutaneousStasticalParameters(&max, &min, &mean, &sd);
                    if(fatSplitFlag) {
                        fatAnalysisAlgoResult.subcutaneousHuMax = max;
                        fatAnalysisAlgoResult.subcutaneousHuMin = min;
                        fatAnalysisAlgoResult.subcutaneousHuMean = mean;
                        fatAnalysisAlgoResult.subcutaneousHuStandardDeviation = sd;
                    }

                    fatSplitFlag = fatSegProcessWapper.GetPieChartVeseralStasticalParameters(&max, &min, &mean, &sd);
                    if(fatSplitFlag) {
                        fatAnalysisAlgoResult.veseralHuMax = max;
                        fatAnalysisAlgoResult.veseralHuMin = min;
                        fatAnalysisAlgoResult.veseralHuMean = mean;
                        fatAnalysisAlgoResult.veseralHuStandardDeviation = sd;
                    }

                    // Unlike the two-mask overload, this one also asks for total statistics, using
                    // the same getter as FatSplitImageData.
                    fatSplitFlag = fatSegProcessWapper.GetTotolStasticalParameters(&max, &min, &mean, &sd);
                    if(fatSplitFlag) {
                        fatAnalysisAlgoResult.huMax = max;
                        fatAnalysisAlgoResult.huMin = min;
                        fatAnalysisAlgoResult.huMean = mean;
                        fatAnalysisAlgoResult.huStandardDeviation = sd;
                    }
                    fatAnalysisAlgoResult.startSliceNumber = startLayer;
                    fatAnalysisAlgoResult.endSliceNumber = endLayer;
                    return fatAnalysisAlgoResult;
                }
            } catch(Exception) {
                Console.WriteLine("调用异常");
            }
            return null;
        }
    }

    /// <summary>
    /// 脂肪分析结果
    /// </summary>
    public class FatAnalysisAlgoResult {
        /// <summary>
        /// Holds the requested startLayer; only the success paths of the range-based methods set
        /// it.
        /// </summary>
        public int startSliceNumber { get; set; }

        public int endSliceNumber { get; set; }

        /// <summary>
        /// 皮下脂肪Mask
        /// </summary>
        public short[] subcutaneousFatMask { get; set; }

        /// <summary>
        /// 内脏脂肪Mask
        /// </summary>
        public short[] veseralFatMask { get; set; }

        /// <summary>
        /// 皮下脂肪数
        /// </summary>
        public int subcutaneousFatNum { get; set; }

        /// <summary>
        /// 内脏脂肪数
        /// </summary>
        public int veseralFatNum { get; set; }


        /// <summary>
        /// 皮下脂肪Hu最大值
        /// </summary>
        public int subcutaneousHuMax { get; set; }

        /// <summary>
        /// 皮下脂肪Hu最小值
        /// </summary>
        public int subcutaneousHuMin { get; set; }

        /// <summary>
        /// 皮下脂肪Hu均值
        /// </summary>
        public int subcutaneousHuMean { get; set; }

        /// <summary>
        /// 皮下脂肪Hu标准差
        /// </summary>
        public float subcutaneousHuStandardDeviation { get; set; }

        /// <summary>
        /// 内脏脂肪Hu最大值
        /// </summary>
        public int veseralHuMax { get; set; }

        /// <summary>
        /// 内脏脂肪Hu最小值
        /// </summary>
        public int veseralHuMin { get; set; }

        /// <summary>
        /// 内脏脂肪Hu均值
        /// </summary>
        public int veseralHuMean { get; set; }

        /// <summary>
        /// 内脏脂肪Hu标准差
        /// </summary>
        public float veseralHuStandardDeviation { get; set; }

        /// <summary>
        /// 总的脂肪Hu最大值
        /// </summary>
        public int huMax { get; set; }

        /// <summary>
        /// 总的脂肪Hu最小值
        /// </summary>

        public int huMin { get; set; }

        /// <summary>
        /// 总的脂肪Hu均值
        /// </summary>

        public int huMean { get; set; }

        /// <summary>
        /// 总的脂肪Hu标准差
        /// </summary>
        public float huStandardDeviation { get; set; }
    }
}
