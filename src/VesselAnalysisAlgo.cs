/*
 * Holds one CT volume of short voxels and sends each analysis request to a wrapper object chosen
 * by ProtoIndex: 0 or 1 goes to the head wrapper (the center-line calls go to the injected BSCTA
 * wrapper), 3 goes to the limbs wrapper, and any other value goes to the abdomen wrapper. Init
 * records the dimensions and spacing and then calls InitAlgo, which passes the image's scalar
 * pointer to the chosen wrapper. The skeleton and center-line methods copy the masks, index paths
 * and point lists that the wrappers return as pointers into managed arrays. The vessel-analysis
 * methods work on one selected center line through a separate wrapper, so SetSelectVesselData must
 * run before them. Dispose releases the wrappers this class created.
 */
using System;
using System.Collections.Generic;
using Kitware.VTK;
using Melvevan.WS.Renderer;
using System.Windows;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
namespace Melvevan.WS.Algorithm
{
    /// <summary>
    /// Wraps several wrapper objects behind one API, so callers don't branch on ProtoIndex
    /// themselves.
    /// </summary>
    public class VesselAnalysisAlgo
    {
        /// <summary>
        /// The volume last passed to InitAlgo(imageData). PickPoint, SetSelectVesselData and
        /// GetImageData read its scalar memory directly, so it must stay alive and unchanged while
        /// they run.
        /// </summary>
        vtkImageData _imgData;
        /// <summary>
        /// Source for the parameterless InitAlgo overload, which reads its dimensions, spacing and
        /// scalars from this reader's output.
        /// </summary>
        vtkDICOMImageReader _imgReader;
        /// <summary>
        /// Selects the wrapper for each call. The default of 2 matches none of the branches for 0,
        /// 1 or 3, so an object built without Init uses the abdomen wrapper.
        /// </summary>
        public int ProtoIndex { get; internal set; } = 2;
        public VesselAnalysisAlgo()
        {
        }

        /// <summary>
        /// Builds a ready object in one step; see Init for the required order.
        /// </summary>
        public VesselAnalysisAlgo(vtkImageData imageData,int protoIndex)
        {
            Init(imageData,protoIndex);
        }
        /// <summary>
        /// Dims and Spacing must be set before InitAlgo runs, because InitAlgo(imageData) passes
        /// them to SetImageData. Calling InitAlgo alone on a new object would dereference a null
        /// Dims.
        /// </summary>
        public void Init(vtkImageData imageData, int protoIndex)
        {
            Dims = imageData.GetDimensions();
            // The spacing is narrowed from double to float because every wrapper's SetImageData
            // takes float spacing.
            Spacing = new float[] { (float)imageData.GetSpacing()[0], (float)imageData.GetSpacing()[1], (float)imageData.GetSpacing()[2] };
            ProtoIndex = protoIndex;
            InitAlgo(imageData);

        }
        #region image info get
        /// <summary>
        /// Holds the voxel counts along x, y and z. The flat voxel index used throughout is
        /// layer*Dims[0]*Dims[1] + row*Dims[0] + col.
        /// </summary>
        public int[] Dims { get; private set; }
        public float[] Spacing { get; private set; }
        /// <summary>
        /// Nothing in this class writes or reads this property; it is exposed for callers to store
        /// their own section areas.
        /// </summary>
        public float[] SectionAreas { get; set; }
        /// <summary>
        /// Runs the wrapper's automatic bone segmentation and returns its success flag, so the name
        /// describes a side effect and not just a check. GetBoneMask later reads the mark this
        /// computation leaves in the wrapper.
        /// </summary>
        public bool CanComputeBoneMarkAuto()
        {
            if (ProtoIndex == 0 || ProtoIndex == 1)
                return _vesselHeadAnalysisWapper.ComputeBoneMarkAuto();
            else if (ProtoIndex == 3)
                return _vesselLimbsAnalysisWapper.ComputeBoneMarkAuto();
            else
                return _vesselAbdomenAnalysisWapper.ComputeBoneMarkAuto();

        }
        /// <summary>
        /// Runs the automatic vessel segmentation in the selected wrapper; GetVesselMaskAuto then
        /// copies the resulting mark.
        /// </summary>
        public bool CanComputeVesselMarkAuto()
        {
            if (ProtoIndex == 0 || ProtoIndex == 1)
                return _vesselHeadAnalysisWapper.ComputeVesselMarkAuto();
            else if (ProtoIndex == 3)
                return _vesselLimbsAnalysisWapper.ComputeVesselMarkAuto();
            else
                return _vesselAbdomenAnalysisWapper.ComputeVesselMarkAuto();
        }

        /// <summary>
        /// For ProtoIndex 0 or 1 the center line is computed by the injected BSCTA wrapper, not the
        /// head wrapper, so SetBSCTAAlgo must have been called first.
        /// </summary>
        public bool CanAutoComputeCenterLine()
        {
            if (ProtoIndex == 0 || ProtoIndex == 1)
                return _BSCTAProcessWapper.ComputeCenterLine();

            else if (ProtoIndex == 3)
                return _vesselLimbsAnalysisWapper.ComputeCenterLine();
            else
                return _vesselAbdomenAnalysisWapper.ComputeCenterLine();
        }
        /// <summary>
        /// Returns how many unnamed center lines the selected wrapper currently holds.
        /// GetUnNamedCenterLines uses the same count to fetch them by index.
        /// </summary>
        public int GetUnnamedLines()
        {
            if (ProtoIndex == 0 || ProtoIndex == 1)
                return _BSCTAProcessWapper.GetUnnamedLineNums();
            else if (ProtoIndex == 3)
                return _vesselLimbsAnalysisWapper.GetUnnamedLineNums();
            else
                return _vesselAbdomenAnalysisWapper.GetUnnamedLineNums();
        }
        /// <summary>
        /// Counts the named lines (left, right, aorta) found by GetCenterLine. It accumulates
        /// across calls and is reset to 0 only by InitAlgo.
        /// </summary>
        public int NamedLinesNums { get; set; }
        private VesselAbdomenAnalysisWapper _vesselAbdomenAnalysisWapper;
        private SelectVesselAnalysisWapper _selectVesselAnalysisWapper;
        private VesselLimbsAnalysisWapper _vesselLimbsAnalysisWapper;
        private VesselHeadAnalysisWapper _vesselHeadAnalysisWapper;
        /// <summary>
        /// Injected through SetBSCTAAlgo and never created here. Dispose does not release it.
        /// </summary>
        private BSCTAProcessWapper _BSCTAProcessWapper;
        public short[] GetImageData
        {
            get
            {
               // Converts the volume set by InitAlgo(imageData) into a managed short array on each
               // read, so repeated reads build new arrays.
               return DataHelper.GetShortArray(_imgData);
            }
        }

        /// <summary>
        /// Reader-based setup: it reads the dimensions and spacing from _imgReader's output instead
        /// of Init, then hands a short pointer to a newly created wrapper.
        /// </summary>
        private unsafe bool InitAlgo()
        {
            NamedLinesNums = 0;
            bool initImg=false;
            this.Dims = _imgReader.GetOutput().GetDimensions();
            var spacing = _imgReader.GetOutput().GetSpacing();
            this.Spacing = new float[] { (float)spacing[0], (float)spacing[1], (float)spacing[2] };
            // Any scalar type other than short is cast to short first, because every wrapper reads
            // the buffer as a short array.
            if (_imgReader.GetOutput().GetScalarType()!=DataHelper.VtkShortScalarType)
            {
                vtkImageCast imageCast=vtkImageCast.New();
                imageCast.SetInputConnection(_imgReader.GetOutputPort());
                imageCast.SetOutputScalarTypeToShort();
                imageCast.Update();
                // This pointer belongs to imageCast's output image, so that image must stay alive
                // for as long as the wrapper reads from the pointer.
                IntPtr imgPtr = imageCast.GetOutput().GetScalarPointer();
                if (ProtoIndex == 0 || ProtoIndex == 1)
                {
                    _vesselHeadAnalysisWapper = new VesselHeadAnalysisWapper();
                    initImg = _vesselHeadAnalysisWapper.SetImageData((short*)imgPtr.ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)spacing[0], (float)spacing[1], (float)spacing[2]);
                }
                else if (ProtoIndex == 3)
                {
                    _vesselLimbsAnalysisWapper = new VesselLimbsAnalysisWapper();
                    initImg = _vesselLimbsAnalysisWapper.SetImageData((short*)imgPtr.ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)spacing[0], (float)spacing[1], (float)spacing[2]);
                }
                else
                {
                    _vesselAbdomenAnalysisWapper = new VesselAbdomenAnalysisWapper();
                    initImg = _vesselAbdomenAnalysisWapper.SetImageData((short*)imgPtr.ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)spacing[0], (float)spacing[1], (float)spacing[2]);
                }
                
            }
            else if (ProtoIndex == 0 || ProtoIndex == 1)
            {
                _vesselHeadAnalysisWapper = new VesselHeadAnalysisWapper();
                initImg = _vesselHeadAnalysisWapper.SetImageData((short*)_imgReader.GetOutput().GetScalarPointer().ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)spacing[0], (float)spacing[1], (float)spacing[2]);
            }
            else if (ProtoIndex == 3)
            {
                _vesselLimbsAnalysisWapper = new VesselLimbsAnalysisWapper();
                initImg = _vesselLimbsAnalysisWapper.SetImageData((short*)_imgReader.GetOutput().GetScalarPointer().ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)spacing[0], (float)spacing[1], (float)spacing[2]);
            }
            else
            {
                _vesselAbdomenAnalysisWapper = new VesselAbdomenAnalysisWapper();
                initImg = _vesselAbdomenAnalysisWapper.SetImageData((short*)_imgReader.GetOutput().GetScalarPointer().ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)spacing[0], (float)spacing[1], (float)spacing[2]);
            }
            return initImg;
           
        }

        /// <summary>
        /// Stores the image and binds its scalar memory to the wrapper for the current ProtoIndex.
        /// An existing wrapper is reused and only given new data, so calling this again switches
        /// volumes without building a new wrapper.
        /// </summary>
        public unsafe bool InitAlgo(vtkImageData imageData)
        {
            // Resetting the count here makes NamedLinesNums start fresh for each new volume.
            NamedLinesNums = 0;
            _imgData = imageData;
            // Reinterprets the scalars as shorts without checking the type. Unlike the reader
            // overload, no cast happens here, so the caller must supply short data.
            short* imgPtr = (short*)imageData.GetScalarPointer().ToPointer();
            bool initImg = false;
            if (ProtoIndex == 0 || ProtoIndex == 1)
            {
                if (_vesselHeadAnalysisWapper == null)
                {
                    _vesselHeadAnalysisWapper = new VesselHeadAnalysisWapper();
                }
                initImg = _vesselHeadAnalysisWapper.SetImageData(imgPtr, this.Dims[0], this.Dims[1], this.Dims[2], this.Spacing[0], this.Spacing[1], this.Spacing[2]);
            }
            else if (ProtoIndex == 3)
            {
                if (_vesselLimbsAnalysisWapper == null)
                {
                    _vesselLimbsAnalysisWapper = new VesselLimbsAnalysisWapper();
                }
                initImg = _vesselLimbsAnalysisWapper.SetImageData(imgPtr, this.Dims[0], this.Dims[1], this.Dims[2], this.Spacing[0], this.Spacing[1], this.Spacing[2]);
            }
            else
            {
                if (_vesselAbdomenAnalysisWapper == null)
                {
                    _vesselAbdomenAnalysisWapper = new VesselAbdomenAnalysisWapper();
                }
                initImg = _vesselAbdomenAnalysisWapper.SetImageData(imgPtr, this.Dims[0], this.Dims[1], this.Dims[2], this.Spacing[0], this.Spacing[1], this.Spacing[2]);
            }
            return initImg;
        }
        #endregion

        #region skeleton center line compute
        /// <summary>
        /// Passes the whole volume and two 3-element points to PickCenterPointWapper. The native
        /// call writes an integer result into block through its address.
        /// </summary>
        public unsafe int PickPoint(float[] point1,float[] point2)
        {
            int block = 0;
            short* imageData = (short*)_imgData.GetScalarPointer().ToPointer();
            // fixed pins both float arrays, so the garbage collector cannot move them while the
            // native call holds their addresses.
            fixed(float*p1=point1,p2=point2)
            {
                PickCenterPointWapper.PickPoint(imageData, Dims[0], Dims[1], Dims[2], p1, p2, &block);
            }
            return block;
        }

        /// <summary>
        /// Copies the wrapper's bone mark into a managed array of one byte per voxel. The wrapper's
        /// buffer must hold at least Dims[0]*Dims[1]*Dims[2] bytes, for example 512*512*300 =
        /// 78,643,200.
        /// </summary>
        public unsafe byte[] GetBoneMask()
        {
            byte* boneMark;
            byte[] mask = new byte[Dims[0] * Dims[1] * Dims[2]];

            if (ProtoIndex == 0 || ProtoIndex == 1)
                boneMark = _vesselHeadAnalysisWapper.GetBoneMark();
            else if (ProtoIndex == 3)
                boneMark = _vesselLimbsAnalysisWapper.GetBoneMark();
            else
                boneMark = _vesselAbdomenAnalysisWapper.GetBoneMark();
            // Each index is written by exactly one iteration, so the parallel copy needs no
            // locking.
            Parallel.For(0, Dims[0] * Dims[1] * Dims[2], (i) =>
            {
                mask[i] = boneMark[i];
            });
            return mask;
        }

        /// <summary>
        /// Copies the vessel mark left by CanComputeVesselMarkAuto into a new managed byte array
        /// with one entry per voxel.
        /// </summary>
        public unsafe byte[] GetVesselMaskAuto()
        {
            byte* vesselMark;
            byte[] mask = new byte[Dims[0] * Dims[1] * Dims[2]];


            if (ProtoIndex == 0 || ProtoIndex == 1)
                vesselMark = _vesselHeadAnalysisWapper.GetVesselMark();
            else if (ProtoIndex == 3)
                vesselMark = _vesselLimbsAnalysisWapper.GetVesselMark();
            else
                vesselMark = _vesselAbdomenAnalysisWapper.GetVesselMark();
            Parallel.For(0, Dims[0] * Dims[1] * Dims[2], (i) =>
            {
                mask[i] = vesselMark[i];
            });
            // Only the local pointer is cleared; the wrapper's buffer itself is left untouched.
            vesselMark=null;
            return mask;
        }

        /// <summary>
        /// Grows a vessel mark from one seed voxel and returns a copy of it, or null when the
        /// wrapper reports no result, so callers must check for null.
        /// </summary>
        public unsafe byte[] GetVesselMaskManual(int col,int row,int layer)
        {
            byte* vesselMark;
            byte[] mask = new byte[Dims[0] * Dims[1] * Dims[2]];
            // Flattens (col,row,layer) in x-fastest order. For example, with Dims 512x512x300 and
            // col 10, row 20, layer 2, the index is 2*262144 + 20*512 + 10 = 534538.
            int startPos = layer * Dims[0] * Dims[1] + row * Dims[0] + col;
            bool hasResult;
            if (ProtoIndex == 0 || ProtoIndex == 1)
                hasResult = _BSCTAProcessWapper.ComputeVesselMarkSelectPos(startPos);
            else if (ProtoIndex == 3)
                hasResult= _vesselLimbsAnalysisWapper.ComputeVesselMarkSelectPos(startPos);
            else
                hasResult= _vesselAbdomenAnalysisWapper.ComputeVesselMarkSelectPos(startPos);
            if (!hasResult)
            {
                return null;
            }
            if (ProtoIndex == 0 || ProtoIndex == 1)
                vesselMark = _vesselHeadAnalysisWapper.GetVesselMark();
            else if (ProtoIndex == 3)
                vesselMark = _vesselLimbsAnalysisWapper.GetVesselMark();
            else
                vesselMark = _vesselAbdomenAnalysisWapper.GetVesselMark();
            Parallel.For(0, Dims[0] * Dims[1] * Dims[2], (i) =>
            {
                mask[i] = vesselMark[i];
            });
            vesselMark = null;
            return mask;
        }

      

        /// <summary>
        /// Marks each voxel on the path between two flat indices by writing 1 into vtkImage1.
        /// vtkImage1 must hold short scalars and use the same flat indexing as the analysed volume.
        /// When the wrapper returns no path, the image is left unchanged.
        /// </summary>
        public unsafe void GetPairLineVesselMark(int beginPos, int endPos,vtkImageData  vtkImage1, vtkImageData  vtkImage2)
        {
            int* pathIndices;
            short* image1Ptr, image2Ptr;
            int pointNum = 0;
            if (ProtoIndex == 0 || ProtoIndex == 1)
                pathIndices = _BSCTAProcessWapper.GetPairLineVesselMark(beginPos, endPos, &pointNum);
            else if (ProtoIndex == 3)
                pathIndices = _vesselLimbsAnalysisWapper.GetPairLineVesselMark(beginPos, endPos, &pointNum);
            else
                pathIndices = _vesselAbdomenAnalysisWapper.GetPairLineVesselMark(beginPos, endPos, &pointNum);

            if (pathIndices != null)
            {
                image1Ptr = (short*)vtkImage1.GetScalarPointer().ToPointer();
                 image2Ptr = (short*)vtkImage2.GetScalarPointer().ToPointer();
                // Writing the same value 1 from several threads is harmless even if path indices
                // repeat.
                Parallel.For(0, pointNum, i =>
                {
                    image1Ptr[pathIndices[i]] = 1;
                });
            }
          
            
        }
        /// <summary>
        /// Returns the same path as flat voxel indices. The wrapper sets pointNum through its
        /// address, so a path of 0 points gives an empty array.
        /// </summary>
        public unsafe int[] GetPairLineVesselMark(int beginPos, int endPos )
        {
            int pointNum = 0;
            int* pathIndices;
            if (ProtoIndex == 0 || ProtoIndex == 1)
                pathIndices = _BSCTAProcessWapper.GetPairLineVesselMark(beginPos, endPos, &pointNum);
            else if (ProtoIndex == 3)
                pathIndices = _vesselLimbsAnalysisWapper.GetPairLineVesselMark(beginPos, endPos, &pointNum);
            else
                pathIndices = _vesselAbdomenAnalysisWapper.GetPairLineVesselMark(beginPos, endPos, &pointNum);
            int[] backArray = new int[pointNum];
            for (int i = 0; i < backArray.Length; i++)
            {
                backArray[i] = pathIndices[i];
            }
            return backArray;
            
        }

       
        /// <summary>
        /// Fills the three ref arrays with xyz triples, so n points become 3n floats. Any
        /// ProtoIndex other than 3 reads from the abdomen wrapper. A ref array is left as passed in
        /// when its line is missing or empty.
        /// </summary>
        public unsafe void GetCenterLine(ref float[] leftLine,ref float[] rightLine, ref float[] aortaLine)
        {
            int aortaNums, leftNums, rightNums;
            float* aortaData,leftData,rightData;
            if (ProtoIndex == 3)
            {
                aortaData = _vesselLimbsAnalysisWapper.GetAortaLine(&aortaNums);
                leftData = _vesselLimbsAnalysisWapper.GetLeftLine(&leftNums);
                rightData = _vesselLimbsAnalysisWapper.GetRightLine(&rightNums);
            }
            else
            {
                aortaData = _vesselAbdomenAnalysisWapper.GetAortaLine(&aortaNums);
                leftData = _vesselAbdomenAnalysisWapper.GetLeftLine(&leftNums);
                rightData = _vesselAbdomenAnalysisWapper.GetRightLine(&rightNums);
            }
            
            // Checking both the pointer and the count avoids reading through null and avoids
            // allocating zero-length lines.
            if (leftData != null && leftNums != 0)
            {
                leftLine = new float[leftNums * 3];
                for (int i = 0; i < leftNums * 3; i++)
                {
                    leftLine[i] = leftData[i];
                }
                // Each line actually returned adds one. For example, when only the left line and
                // the aorta are present, NamedLinesNums grows by 2.
                NamedLinesNums += 1;
            }

            if (rightData != null && rightNums != 0)
            {
                rightLine = new float[rightNums * 3];
                for (int i = 0; i < rightNums * 3; i++)
                {
                    rightLine[i] = rightData[i];
                }
                NamedLinesNums += 1;
            }

            if (aortaData != null && aortaNums != 0)
            {
                aortaLine = new float[aortaNums * 3];
                for (int i = 0; i < aortaNums * 3; i++)
                {
                    aortaLine[i] = aortaData[i];
                }
                NamedLinesNums += 1;
            }

        }

        /// <summary>
        /// Fetches the unnamed center lines one by one by index, with 3 floats per point. Lines
        /// that come back null or empty are skipped, so the list can be shorter than the reported
        /// count.
        /// </summary>
        public unsafe List<float[]> GetUnNamedCenterLines()
        {
            List<float[]> lines = new List<float[]>();
            int num;
            if (ProtoIndex == 0 || ProtoIndex == 1)
                num = _BSCTAProcessWapper.GetUnnamedLineNums();
            else if (ProtoIndex == 3)
                num = _vesselLimbsAnalysisWapper.GetUnnamedLineNums();
             else
                num = _vesselAbdomenAnalysisWapper.GetUnnamedLineNums();
            for (int i = 0; i < num; i++)
            {
                float* lineData;
                float[] line;
                int lineNum;
                if (ProtoIndex == 0 || ProtoIndex == 1)
                    lineData = _BSCTAProcessWapper.GetSelectLine(i, &lineNum);
                else if (ProtoIndex == 3)
                {
                
                    lineData = _vesselLimbsAnalysisWapper.GetSelectLine(i, &lineNum);
                }
                else
                {
                   
                    lineData = _vesselAbdomenAnalysisWapper.GetSelectLine(i, &lineNum);
                }


                if (lineNum != 0&&lineData!=null)
                {
                    line = new float[lineNum * 3];
                  
                    // Copies the line's 3*lineNum floats in parallel. Each index is independent,
                    // so there is no shared write.
                    Parallel.For(0, lineNum * 3, p =>
                    {
                        line[p] = lineData[p];
                    });
                    lines.Add(line);
                }
            }
            return lines;
        }

        /// <summary>
        /// Returns the center line between two flat voxel indices as xyz triples, or null when the
        /// wrapper finds none.
        /// </summary>
        public unsafe float[] GetPariLine(int beginPos, int endPos)
        {
            float[] line=null;
            int lineNum;
            float* lines;
            if (ProtoIndex == 0 || ProtoIndex == 1)
                lines = _BSCTAProcessWapper.GetPairLine(beginPos, endPos, &lineNum);
            else if (ProtoIndex == 3)
                lines = _vesselLimbsAnalysisWapper.GetPairLine(beginPos, endPos, &lineNum);
            else
                lines = _vesselAbdomenAnalysisWapper.GetPairLine(beginPos, endPos, &lineNum);
            if (lines != null && lineNum!=0)
            {
                line = new float[lineNum * 3];
                for (int p = 0; p < lineNum * 3; p++)
                {
                    line[p] = lines[p];
                }
            }
            return line;
        }
        #endregion

        #region vessel Analysis
        /// <summary>
        /// Creates the selection wrapper on first use and gives it the volume plus one center line.
        /// The point count is centerLine.Length/3, so 30 floats give 10 points. This must run
        /// before any straighten, section, narrowing or calcification call, because those use the
        /// wrapper without a null check.
        /// </summary>
        public unsafe bool SetSelectVesselData(float[] centerLine)
        {
            if (_selectVesselAnalysisWapper == null)
                _selectVesselAnalysisWapper = new SelectVesselAnalysisWapper();
            short* imageData = (short*)_imgData.GetScalarPointer().ToPointer();
            // Pins the center-line array for the duration of the native call.
            fixed (float* p = centerLine)
            {
                return _selectVesselAnalysisWapper.SetSelectVesselData(imageData, Dims[0], Dims[1], Dims[2], Spacing[0], Spacing[1], Spacing[2],p, centerLine.Length/3);
            }
        }


        /// <summary>
        /// Asks the wrapper for a straightened view at the given angle and then reads the size,
        /// spacing and buffer that it leaves in its public fields. The result is a single-slice
        /// short image of columns x rows x 1, or null when no buffer was produced.
        /// </summary>
        public unsafe vtkImageData GetStraightenImage(float angle,int imageColumnsStraighten=121)
        {
            // Fixed at one unit per row and passed to the wrapper with the column count; the
            // wrapper reports the spacing it actually used in m_SpacingStraighten.
            float imageRowSpacingStraighten = 1.0f;
            _selectVesselAnalysisWapper.GetImageStraighten(imageColumnsStraighten, imageRowSpacingStraighten, angle);
            int columnsStraighten = _selectVesselAnalysisWapper.m_ColumnsStraighten;
            int rowsStraighten = _selectVesselAnalysisWapper.m_RowsStraighten;
            float spacingStraighten = _selectVesselAnalysisWapper.m_SpacingStraighten;
            short[] straightenImageData;
            short* imageStraightenGet = _selectVesselAnalysisWapper.m_ImageStraighten;
            if (imageStraightenGet != null)
            {
                int num = columnsStraighten * rowsStraighten;
                straightenImageData = new short[num];
                Parallel.For(0, num, i =>
                {
                    straightenImageData[i] = imageStraightenGet[i];
                });
                // The z spacing is 0 because the image has only one slice.
                return ShortToImageData(straightenImageData, new int[] { columnsStraighten, rowsStraighten, 1 }, new float[] { spacingStraighten, spacingStraighten, 0 });
            }
            return null;
        }
    

        /// <summary>
        /// Computes the cross sections along the selected line and returns them as a short volume
        /// of columns x rows x layers, or null when the wrapper has no section buffer.
        /// NarrowAnalysis and the calcification methods later read the section sizes this call
        /// sets.
        /// </summary>
        public unsafe vtkImageData GetVesselSectionInfo()
        {
            _selectVesselAnalysisWapper.GetImageSection();
            int columns = _selectVesselAnalysisWapper.m_ColumnsSection;
            int rows = _selectVesselAnalysisWapper.m_RowsSection;
            int layers = _selectVesselAnalysisWapper.m_LayersSection;
            float columnSpacing = _selectVesselAnalysisWapper.m_ColumnSpacingSection;
            float rowSpacing = _selectVesselAnalysisWapper.m_RowSpacingSection;
            short[] sectionData3D;
            short* imageSection3D = _selectVesselAnalysisWapper.m_ImageSection3D;
            if (imageSection3D != null)
            {
                int num = columns * rows * layers;

                sectionData3D = new short[num];
                Parallel.For(0, num, i =>
                {
                    sectionData3D[i] = imageSection3D[i];
                });
                // The spacing between section layers is fixed at 1.2 here and is not read from the
                // wrapper.
                return ShortToImageData(sectionData3D, new int[] { columns, rows, layers },new float[] { columnSpacing, rowSpacing, 1.2f });
            }
            return null;
        }
        /// <summary>
        /// Builds a single-component short vtkImageData at the origin and copies the array into its
        /// scalars. imgArr must hold at least dims[0]*dims[1]*dims[2] values, because that product
        /// sets the copy length.
        /// </summary>
        vtkImageData ShortToImageData(short[] imgArr,int[] dims,float[] spacing)
        {
            vtkInformation inf = vtkInformation.New();
            vtkImageData image = vtkImageData.New();
            image.SetDimensions(dims[0], dims[1], dims[2]);
            vtkImageData.SetScalarType(DataHelper.VtkShortScalarType, inf);
            vtkImageData.SetNumberOfScalarComponents(1, inf);
            image.SetSpacing(spacing[0], spacing[1], spacing[2]);
            image.SetOrigin(0, 0, 0);
            // Scalars are allocated from the information object that carries the type and
            // component count set above, so the buffer matches those settings.
            image.AllocateScalars(inf);
            IntPtr ptr = image.GetScalarPointer();
            Marshal.Copy(imgArr, 0, ptr, dims[0] * dims[1] * dims[2]);
            return image;
        }
        /// <summary>
        /// Runs the narrowing analysis and returns one area per section layer, or null when the
        /// analysis fails or yields no area buffer.
        /// </summary>
        public unsafe float[] GetAllVesselSectionArea()
        {
            float[] areas = null;
            if (!_selectVesselAnalysisWapper.GetVesselNarrowAnalysis())
            {
                return areas;
            }
            float* sectionAreas = _selectVesselAnalysisWapper.m_SectionAreaArray;
            int layers = _selectVesselAnalysisWapper.m_LayersSection;
            if (sectionAreas != null)
            {
                areas = new float[layers];
                Parallel.For(0, layers, i =>
                {
                    areas[i] = sectionAreas[i];
                });
            }
            return areas;
        }
        /// <summary>
        /// Runs the narrowing analysis again and packages the worst-narrowing rate, its start, end
        /// and peak section indices, and, when available, a copy of the 3D section mark sized
        /// columns*rows*layers. Returns null on failure.
        /// </summary>
        public unsafe NarrowModel NarrowAnalysis()
        {
            NarrowModel model = null;
            if (!_selectVesselAnalysisWapper.GetVesselNarrowAnalysis())
            {
                return model;
            }
            float narrowMaxRate = _selectVesselAnalysisWapper.m_MaximumNarrowRate;
            int narrowBeginIndex = _selectVesselAnalysisWapper.m_NarrowBeginIndex;
            int narrowEndIndex = _selectVesselAnalysisWapper.m_NarrowEndIndex;
            int narrowIndex = _selectVesselAnalysisWapper.m_NarrowIndex;
            byte[] vesselMarkSection;
            byte* markSection3D = _selectVesselAnalysisWapper.m_MarkSection3D;
            model = new NarrowModel() { NarrowBeginIndex = narrowBeginIndex, NarrowEndIndex = narrowEndIndex, NarrowIndex = narrowIndex, NarrowValue = narrowMaxRate };
            if (markSection3D != null)
            {
                int num = _selectVesselAnalysisWapper.m_ColumnsSection*_selectVesselAnalysisWapper.m_RowsSection*_selectVesselAnalysisWapper.m_LayersSection;
                vesselMarkSection = new byte[num];
                Parallel.For(0, num, i =>
                {
                    vesselMarkSection[i] = markSection3D[i];
                });
                model.VesselMarkSection = vesselMarkSection;
            }
            return model;
        }
        /// <summary>
        /// Analyses one section by index and returns its contour and its long and short axes. The
        /// contour is stored as x,y pairs, so n points use 2n floats. ContourPoints stays null when
        /// the wrapper gives no contour.
        /// </summary>
        public unsafe SelectedSectionModel GetSelectedSectionInfo(int index)
        {
            SelectedSectionModel model = null;
            if (!_selectVesselAnalysisWapper.GetVesselNarrowAnalysisEach(index))
            {
                return model;
            }
            int contourPointNums = _selectVesselAnalysisWapper.m_ConterPointNums2D;
            float* contourPoints2D = _selectVesselAnalysisWapper.m_ContourPoints2D;
            float longAxisLength = _selectVesselAnalysisWapper.m_LongAxisLength2D;
            float shortAxisLength = _selectVesselAnalysisWapper.m_ShortAxisLength2D;
            // Each axis end point is read as two floats and then turned into a
            // System.Windows.Point.
            float[] longAxisPoint1 = new float[2], longAxisPoint2 = new float[2], shortAxisPoint1 = new float[2], shortAxisPoint2 = new float[2];
            longAxisPoint1[0] = _selectVesselAnalysisWapper.m_LongAxisPoint1[0];
            longAxisPoint1[1] = _selectVesselAnalysisWapper.m_LongAxisPoint1[1];
            longAxisPoint2[0] = _selectVesselAnalysisWapper.m_LongAxisPoint2[0];
            longAxisPoint2[1] = _selectVesselAnalysisWapper.m_LongAxisPoint2[1];
            shortAxisPoint1[0] = _selectVesselAnalysisWapper.m_ShortAxisPoint1[0];
            shortAxisPoint1[1] = _selectVesselAnalysisWapper.m_ShortAxisPoint1[1];
            shortAxisPoint2[0] = _selectVesselAnalysisWapper.m_ShortAxisPoint2[0];
            shortAxisPoint2[1] = _selectVesselAnalysisWapper.m_ShortAxisPoint2[1];
            model = new SelectedSectionModel()
            {
                ConterPointNums = contourPointNums,
                LongAxisLength = longAxisLength,
                ShortAxisLength = shortAxisLength,
                LongAxisPoint1=new Point(longAxisPoint1[0], longAxisPoint1[1]),
                LongAxisPoint2 = new Point(longAxisPoint2[0], longAxisPoint2[1]),
                ShortAxisPoint1 = new Point(shortAxisPoint1[0], shortAxisPoint1[1]),
                ShortAxisPoint2 = new Point(shortAxisPoint2[0], shortAxisPoint2[1]),
            };
            if (contourPoints2D!=null)
            {
                model.ContourPoints=new float[contourPointNums * 2];
                for (int i = 0; i < contourPointNums*2; i++)
                {
                    model.ContourPoints[i] = contourPoints2D[i];
                }
            }
            return model;
        }

        /// <summary>
        /// Runs the per-section analysis for each layer in turn. The wrapper overwrites
        /// m_LongAxisLength2D on each call, so the value is read right after each call.
        /// </summary>
        public float[] GetAllLongAxis()
        {
            int layerNum = _selectVesselAnalysisWapper.m_LayersSection;
            float[] lengths = new float[layerNum];
            for (int layer = 0; layer < layerNum; layer++)
            {
                _selectVesselAnalysisWapper.GetVesselNarrowAnalysisEach(layer);
                lengths[layer] = _selectVesselAnalysisWapper.m_LongAxisLength2D;
            }
            return lengths;
        }
        /// <summary>
        /// Same per-layer loop as GetAllLongAxis, reading the short axis length left by each call.
        /// </summary>
        public float[] GetAllShortAxis()
        {
            int layerNum = _selectVesselAnalysisWapper.m_LayersSection;
            float[] lengths = new float[layerNum];
            for (int layer = 0; layer < layerNum; layer++)
            {
                _selectVesselAnalysisWapper.GetVesselNarrowAnalysisEach(layer);
                lengths[layer] = _selectVesselAnalysisWapper.m_ShortAxisLength2D;
            }
            return lengths;
        }
        /// <summary>
        /// Passes two reference section indices and the selected index to the wrapper unchanged.
        /// </summary>
        public float GetNarrowRateByTow(int referIndexFront, int referIndexBehid, int selectIndex)
        {
            return _selectVesselAnalysisWapper.GetNarrowRateByTwo(referIndexFront, referIndexBehid, selectIndex);
        }
        /// <summary>
        /// Variant with one reference section; the arguments are passed to the wrapper unchanged.
        /// </summary>
        public float GetNarrowRateBySingle(int referIndexFront,  int selectIndex)
        {
            return _selectVesselAnalysisWapper.GetNarrowBySingle(referIndexFront,  selectIndex);
        }
        /// <summary>
        /// Runs the whole-line calcification analysis. The 3D calcification mark read by
        /// CalcificationMarkSection3D comes from the wrapper's state after this call.
        /// </summary>
        public void VesselCalcificationAnalysis( )
        {
            _selectVesselAnalysisWapper.GetVesselCalcificationAnalysis();
        }
        /// <summary>
        /// Analyses calcification on one section and copies its 2D mark, one byte per pixel for
        /// columns*rows pixels, using the section size from the last section computation.
        /// </summary>
        public unsafe byte[] CalcificationMarkSection2D(int index)
        {
             _selectVesselAnalysisWapper.GetVesselCalcificationAnalysisEach(index);
            int columns = _selectVesselAnalysisWapper.m_ColumnsSection;
            int rows = _selectVesselAnalysisWapper.m_RowsSection;
            byte[] mask = new byte[columns * rows];

            Parallel.For(0, columns * rows, (i) =>
            {
                mask[i] = _selectVesselAnalysisWapper.m_CalcificationMarkSection2D[i];
            });
            return mask;
        }

        public void SetBSCTAAlgo(BSCTAProcessWapper bSCTAProcessWapper)
        {
            this._BSCTAProcessWapper = bSCTAProcessWapper;
        }
        /// <summary>
        /// Copies the 3D calcification mark into an unsigned-char image with unit spacing. Its size
        /// is taken from the current section dimensions, so GetVesselSectionInfo and
        /// VesselCalcificationAnalysis must have run first.
        /// </summary>
        public unsafe vtkImageData CalcificationMarkSection3D()
        {
            int num = _selectVesselAnalysisWapper.m_ColumnsSection * _selectVesselAnalysisWapper.m_RowsSection * _selectVesselAnalysisWapper.m_LayersSection;
            byte[] byteData = new byte[num];
            Parallel.For(0, num, (i) =>
            {
                byteData[i] = _selectVesselAnalysisWapper.m_CalcificationMarkSection3D[i];
            });
            int[] dims = new int[3] { _selectVesselAnalysisWapper.m_ColumnsSection, _selectVesselAnalysisWapper.m_RowsSection, _selectVesselAnalysisWapper.m_LayersSection };
            return ByteToImageData(byteData, dims, new float[] { 1,1,1});
        }
        /// <summary>
        /// Recomputes one section's calcification and returns its contour as x,y pairs. The point
        /// count is read from the same m_ConterPointNums2D field that the narrowing contour uses.
        /// </summary>
        public unsafe float[] CalcificationContourPoints2D(int index)
        {
            _selectVesselAnalysisWapper.GetVesselCalcificationAnalysisEach(index);
            int num = _selectVesselAnalysisWapper.m_ConterPointNums2D;
            float[] contourPoints=new float[num*2];
            for (int i = 0; i < num * 2; i++)
            {
                contourPoints[i] = _selectVesselAnalysisWapper.m_CalcificationContourPoints2D[i];
            }
            return contourPoints;
        }

        /// <summary>
        /// Byte counterpart of ShortToImageData. Here the copy length is img.Length, so the array
        /// must fit the allocated dims product.
        /// </summary>
        vtkImageData ByteToImageData(byte[] img, int[] dims, float[] spacings)
        {
            vtkInformation inf = vtkInformation.New();
            vtkImageData image = vtkImageData.New();
            image.SetDimensions(dims[0], dims[1], dims[2]);
            vtkImageData.SetScalarType(DataHelper.VtkUnsignedCharScalarType, inf);
            vtkImageData.SetNumberOfScalarComponents(1, inf);
            image.SetSpacing(spacings[0], spacings[1], spacings[2]);
            image.SetOrigin(0, 0, 0);
            image.AllocateScalars(inf);
            IntPtr ptr = image.GetScalarPointer();
            Marshal.Copy(img, 0, ptr, img.Length);
           
            return image;
        }
        #endregion


        /// <summary>
        /// Releases each wrapper this class created and then nulls it. The ?. operator skips
        /// wrappers that were never built, so repeated calls do nothing. The injected
        /// _BSCTAProcessWapper is not released here.
        /// </summary>
        public void Dispose()
        {
            _vesselAbdomenAnalysisWapper?.Release();
            _vesselHeadAnalysisWapper?.Release();
            _vesselLimbsAnalysisWapper?.Release();
            _selectVesselAnalysisWapper?.Release();
            _vesselAbdomenAnalysisWapper = null;
            _vesselHeadAnalysisWapper = null;
            _vesselLimbsAnalysisWapper = null;
            _selectVesselAnalysisWapper = null;
        }

    }
}
