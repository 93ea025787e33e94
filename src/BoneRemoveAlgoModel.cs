/*
 * Routes a short-valued volume to one of three native vessel-analysis wrappers, chosen by
 * ProtoIndex, and returns their bone and vessel marks as managed byte masks. The usual order is
 * SetImageData to store the voxels, Dims and Spacing, then SetProtoIndex, which creates or reuses
 * the matching wrapper and hands it the volume. The CanCompute methods and mask getters
 * dereference that wrapper, so they only work after this step. Every dispatch uses the same rule:
 * 0 or 1 picks the head wrapper, 3 the limbs wrapper, and any other value, including the default
 * 2, the abdomen wrapper. Dispose nulls all wrappers, so InitAlgo must run again before further
 * use.
 */
using System;
using System.Windows;
using Kitware.VTK;

namespace Melvevan.WS.Algorithm
{
    public class BoneRemoveAlgoModel
    {
        /// <summary>
        /// VTK scalar type codes, passed where VTK expects a type id: the short code matches the
        /// Int16 pointers handed to the wrappers, and the unsigned char code matches the byte
        /// masks.
        /// </summary>
        private const int VtkShortScalarType = 4;
        private const int VtkUnsignedCharScalarType = 3;

        public BoneRemoveAlgoModel()
        {
        }

        /// <summary>
        /// With the default 2 every dispatch falls through to the abdomen branch. Assigning it
        /// directly re-initialises nothing; only SetProtoIndex re-feeds the stored volume to a
        /// wrapper.
        /// </summary>
        public int ProtoIndex { get; internal set; } = 2;
        /// <summary>
        /// Voxel buffer kept from SetImageData and reused by SetProtoIndex; Clear drops the
        /// reference.
        /// </summary>
        private short[] _imgData;
        private vtkDICOMImageReader _imgReader;

        /// <summary>
        /// Only stores the references; no wrapper sees the data until InitAlgo runs. InitAlgo later
        /// reads dims and spacing as three-element x, y, z arrays.
        /// </summary>
        public void SetImageData(short[] imgData, int[] dims, float[] spacing)
        {
            this.Dims = dims;
            this.Spacing = spacing;
            this._imgData = imgData;
        }

        /// <summary>
        /// Switches the protocol and immediately re-initialises the matching wrapper with the
        /// stored volume. SetImageData must come first, otherwise Dims is still null and InitAlgo
        /// throws.
        /// </summary>
        public void SetProtoIndex(int index)
        {
            this.ProtoIndex = index;
            this.InitAlgo(this._imgData);
        }

        public int[] Dims { get; private set; }
        public float[] Spacing { get; private set; }

        public float[] SectionAreas { get; set; }

        private VesselAbdomenAnalysisWapper _vesselAbdomenAnalysisWapper;
        private SelectVesselAnalysisWapper _selectVesselAnalysisWapper;
        private VesselLimbsAnalysisWapper _vesselLimbsAnalysisWapper;
        private VesselHeadAnalysisWapper _vesselHeadAnalysisWapper;


        /// <summary>
        /// Asks the selected wrapper to compute its automatic bone mark and returns the wrapper's
        /// success flag. That wrapper must already exist from InitAlgo, or a NullReferenceException
        /// follows.
        /// </summary>
        public bool CanComputeBoneMarkAuto()
        {
            if (ProtoIndex == 0 || ProtoIndex == 1)
            {
                return _vesselHeadAnalysisWapper.ComputeBoneMarkAuto();
            }
            else if (ProtoIndex == 3)
            {
                return _vesselLimbsAnalysisWapper.ComputeBoneMarkAuto();
            }
            else
            {
                return _vesselAbdomenAnalysisWapper.ComputeBoneMarkAuto();
            }
        }

        public bool CanComputeVesselMarkAuto()
        {
            if (ProtoIndex == 0 || ProtoIndex == 1)
            {
                return _vesselHeadAnalysisWapper.ComputeVesselMarkAuto();
            }
            else if (ProtoIndex == 3)
            {
                return _vesselLimbsAnalysisWapper.ComputeVesselMarkAuto();
            }
            else
            {
                return _vesselAbdomenAnalysisWapper.ComputeVesselMarkAuto();
            }
        }

        public short[] GetImageData
        {
            get { return this._imgData; }
        }

        /// <summary>
        /// Feeds a wrapper from _imgReader's output instead of from a managed array, taking dims
        /// and spacing from the reader. When the scalar type is not short, the volume is first cast
        /// to short through vtkImageCast, so the Int16 pointer matches the buffer's layout. Unlike
        /// the public overload, it always creates a new wrapper.
        /// </summary>
        private unsafe bool InitAlgo()
        {
            bool initFlag = false;
            this.Dims = this._imgReader.GetOutput().GetDimensions();
            double[] tempSpacing = this._imgReader.GetOutput().GetSpacing();
            this.Spacing = new float[] { (float)tempSpacing[0], (float)tempSpacing[1], (float)tempSpacing[2] };
            if (this._imgReader.GetOutput().GetScalarType() != VtkShortScalarType)
            {
                vtkImageCast imgCaster = vtkImageCast.New();
                imgCaster.SetInputConnection(this._imgReader.GetOutputPort());
                imgCaster.SetOutputScalarTypeToShort();
                imgCaster.Update();
                IntPtr imgDataPtr = imgCaster.GetOutput().GetScalarPointer();
                if (ProtoIndex == 0 || ProtoIndex == 1)
                {
                    _vesselHeadAnalysisWapper = new VesselHeadAnalysisWapper();
                    initFlag = _vesselHeadAnalysisWapper.SetImageData((Int16*)imgDataPtr.ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)tempSpacing[0], (float)tempSpacing[1], (float)tempSpacing[2]);
                }else if (ProtoIndex == 3)
                {
                    _vesselLimbsAnalysisWapper = new VesselLimbsAnalysisWapper();
                    initFlag = _vesselLimbsAnalysisWapper.SetImageData((Int16*)imgDataPtr.ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)tempSpacing[0], (float)tempSpacing[1], (float)tempSpacing[2]);
                }
                else
                {
                    _vesselAbdomenAnalysisWapper = new VesselAbdomenAnalysisWapper();
                    initFlag = _vesselAbdomenAnalysisWapper.SetImageData((Int16*)imgDataPtr.ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)tempSpacing[0], (float)tempSpacing[1], (float)tempSpacing[2]);
                }
            }
            else
            {
                if(ProtoIndex == 0 || ProtoIndex == 1)
                {
                    _vesselHeadAnalysisWapper = new VesselHeadAnalysisWapper();
                    initFlag = _vesselHeadAnalysisWapper.SetImageData((Int16*)this._imgReader.GetOutput().GetScalarPointer().ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)tempSpacing[0], (float)tempSpacing[1], (float)tempSpacing[2]);
                }else if (ProtoIndex == 3)
                {
                  _vesselLimbsAnalysisWapper   = new VesselLimbsAnalysisWapper();
                    initFlag = _vesselLimbsAnalysisWapper.SetImageData((Int16*) this._imgReader.GetOutput().GetScalarPointer().ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float) tempSpacing[0], (float) tempSpacing[1], (float) tempSpacing[2]);
                }
                else
                {
                    _vesselAbdomenAnalysisWapper = new VesselAbdomenAnalysisWapper();
                    initFlag = _vesselAbdomenAnalysisWapper.SetImageData((Int16*)this._imgReader.GetOutput().GetScalarPointer().ToPointer(), this.Dims[0], this.Dims[1], this.Dims[2], (float)tempSpacing[0], (float)tempSpacing[1], (float)tempSpacing[2]);
                }
            }
            return initFlag;
        }

        /// <summary>
        /// Pins the managed array for the native call and passes its pointer with the stored Dims
        /// and Spacing. An existing wrapper for the branch is reused and only re-fed data. A new
        /// wrapper is created only when the field is null, for example after Dispose. Returns the
        /// wrapper's success flag.
        /// </summary>
        public unsafe bool InitAlgo(short[] imageData)
        {
            fixed (short* imagePt = imageData)
            {
                bool initFlag = false;

                if (ProtoIndex == 0 || ProtoIndex == 1)
                {
                    if (_vesselHeadAnalysisWapper == null)
                    {
                        _vesselHeadAnalysisWapper = new VesselHeadAnalysisWapper();
                    }

                    initFlag = _vesselHeadAnalysisWapper.SetImageData(imagePt, this.Dims[0], this.Dims[1], this.Dims[2], this.Spacing[0], this.Spacing[1], this.Spacing[2]);
                }else if (ProtoIndex == 3)
                {
                    if (_vesselLimbsAnalysisWapper == null)
                    {
                        _vesselLimbsAnalysisWapper = new VesselLimbsAnalysisWapper();
                    }
                    initFlag = _vesselLimbsAnalysisWapper.SetImageData(imagePt, this.Dims[0], this.Dims[1], this.Dims[2], this.Spacing[0], this.Spacing[1], this.Spacing[2]);
                }
                else
                {
                    if (_vesselAbdomenAnalysisWapper == null)
                    {
                        _vesselAbdomenAnalysisWapper = new VesselAbdomenAnalysisWapper();
                    }
                    initFlag = _vesselAbdomenAnalysisWapper.SetImageData(imagePt, this.Dims[0], this.Dims[1], this.Dims[2], this.Spacing[0], this.Spacing[1], this.Spacing[2]);
                }

                return initFlag;
            }
        }

        /// <summary>
        /// Copies the selected wrapper's native bone mark into a new array of
        /// Dims[0]*Dims[1]*Dims[2] bytes, reading that many bytes from the native buffer. For
        /// example, a 512×512×300 volume gives 78,643,200 entries.
        /// </summary>
        public unsafe byte[] GetBoneMask()
        {
            byte[] mask = new byte[this.Dims[0] * this.Dims[1] * this.Dims[2]];
            byte* boneMark;
            if(ProtoIndex == 0 || ProtoIndex == 1)
            {
                boneMark = _vesselHeadAnalysisWapper.GetBoneMark();
            }else if(ProtoIndex == 3)
            {
                boneMark = _vesselLimbsAnalysisWapper.GetBoneMark();
            }
            else
            {
                boneMark = _vesselAbdomenAnalysisWapper.GetBoneMark();
            }

            
            // Each index is written by exactly one iteration, so the parallel copy needs no
            // locking.
            System.Threading.Tasks.Parallel.For(0, this.Dims[0] * this.Dims[1] * this.Dims[2], i =>
            {
                mask[i] = boneMark[i];
            });
            return mask;
        }

        /// <summary>
        /// Releases only the abdomen wrapper, when one was created.
        /// </summary>
        public void Clear()
        {
            this._vesselAbdomenAnalysisWapper?.Release();
            this._imgData = null;
        }

        /// <summary>
        /// Same sizing and parallel copy as GetBoneMask, but the source is the selected wrapper's
        /// vessel mark.
        /// </summary>
        public unsafe byte[] GetVesselMaskAuto()
        {
            byte[] mask = new byte[this.Dims[0] * this.Dims[1] * this.Dims[2]];
            byte* vesselMark;
            if (ProtoIndex == 0 || ProtoIndex == 1)
            {
                vesselMark = _vesselHeadAnalysisWapper.GetVesselMark();
            }
            else if (ProtoIndex == 3)
            {
                vesselMark = _vesselLimbsAnalysisWapper.GetVesselMark();
            }
            else
            {
                vesselMark = _vesselAbdomenAnalysisWapper.GetVesselMark();
            }

           
            System.Threading.Tasks.Parallel.For(0, this.Dims[0] * this.Dims[1] * this.Dims[2], i =>
            {
                mask[i] = vesselMark[i];
            });
            vesselMark = null;
            return mask;
        }

        /// <summary>
        /// Wraps a short array as a single-component vtkImageData at origin 0,0,0. The type and
        /// component count are recorded in a vtkInformation, AllocateScalars sizes the buffer from
        /// that record and the dimensions, and Marshal.Copy fills it with dims[0]*dims[1]*dims[2]
        /// values.
        /// </summary>
        private vtkImageData ShortToImageData(short[] imgArr, int[] dims, float[] spacing)
        {
            vtkInformation inInfor = vtkInformation.New();
            vtkImageData imgData = vtkImageData.New();
            imgData.SetDimensions(dims[0], dims[1], dims[2]);
            vtkImageData.SetScalarType(VtkShortScalarType, inInfor);
            vtkImageData.SetNumberOfScalarComponents(1, inInfor);
            imgData.SetSpacing(spacing[0], spacing[1], spacing[2]);
            imgData.SetOrigin(0, 0, 0);
            imgData.AllocateScalars(inInfor);
            IntPtr volumePtr = imgData.GetScalarPointer();
            System.Runtime.InteropServices.Marshal.Copy(imgArr, 0, volumePtr, dims[0] * dims[1] * dims[2]);
            return imgData;
        }

        /// <summary>
        /// Byte counterpart of ShortToImageData. It copies img.Length bytes rather than the dims
        /// product, so the array must not be longer than the allocated voxel count.
        /// </summary>
        private vtkImageData ByteToImageData(byte[] img, int[] dims, float[] spacings)
        {
            vtkInformation inInfor = vtkInformation.New();
            vtkImageData imgData = vtkImageData.New();
            imgData.SetDimensions(dims[0], dims[1], dims[2]);
            vtkImageData.SetScalarType(VtkUnsignedCharScalarType, inInfor);
            vtkImageData.SetNumberOfScalarComponents(1, inInfor);
            imgData.SetSpacing(spacings[0], spacings[1], spacings[2]);
            imgData.SetOrigin(0, 0, 0);
            imgData.AllocateScalars(inInfor);
            IntPtr VolumePtr = imgData.GetScalarPointer();
            System.Runtime.InteropServices.Marshal.Copy(img, 0, VolumePtr, img.Length);
            return imgData;
        }

        /// <summary>
        /// Disposes every wrapper, including the selection wrapper, then nulls the fields. A later
        /// InitAlgo therefore creates fresh wrappers instead of reusing disposed ones.
        /// </summary>
        public void Dispose()
        {
            _vesselAbdomenAnalysisWapper?.Dispose();
            _vesselHeadAnalysisWapper?.Dispose();
            _vesselLimbsAnalysisWapper?.Dispose();
            _selectVesselAnalysisWapper?.Dispose();

            _vesselAbdomenAnalysisWapper = null;
            _vesselHeadAnalysisWapper = null;
            _vesselLimbsAnalysisWapper = null;
            _selectVesselAnalysisWapper = null;
        }
    }
}
