/*
 * Exposes a processing wrapper through managed arrays and vtkImageData. Input voxels are passed as
 * pinned or borrowed pointers, together with dimensions and float spacings. Results are copied out
 * of wrapper-owned pointers into new managed arrays. The CTA setters and both
 * ComputeCenterLineBoneRemove overloads record the dimensions behind DataLength, which sizes the
 * mask copies, so one of them must run before GetBoneMask or GetVesselMask. The CT setters leave
 * those dimensions untouched. Every call goes to the single wrapper created in the constructor
 * until Release is forwarded to it.
 */
using Kitware.VTK;
using System.Threading.Tasks;

namespace Melvevan.WS.Algorithm
{
    /// <summary>
    /// Thread unsafe!
    /// </summary>
    public class BSCTAAlgoModel
    {
        /// <summary>
        /// Created once per model and shared by every method; GetBSCTAProcessWapper hands out this
        /// same instance rather than a new one.
        /// </summary>
        private BSCTAProcessWapper _BSCTAProcessWapper;
        /// <summary>
        /// Voxel counts per axis as last recorded by a CTA setter or ComputeCenterLineBoneRemove;
        /// null until one of those runs.
        /// </summary>
        private int[] _dims;
        /// <summary>
        /// Kept as doubles and narrowed to float only at each wrapper call.
        /// </summary>
        private double[] _spacings;

        public BSCTAAlgoModel()
        {
            _BSCTAProcessWapper = new BSCTAProcessWapper();
        }

        public BSCTAProcessWapper GetBSCTAProcessWapper()
        {
            return _BSCTAProcessWapper;
        }

        public int DataLength
        {
            get
            {
                // The voxel count, for example 512 x 512 x 300 gives 78,643,200; it throws if no
                // dimension-recording call has run yet.
                return _dims[0] * _dims[1] * _dims[2];
            }
        }

        /// <summary>
        /// The array is pinned only while the wrapper call runs, so the pointer is not fixed once
        /// this method returns.
        /// </summary>
        public bool SetImageDataCTA(short[] imageDataCTA, int[] dims, double[] spacings)
        {
            // Stores the caller's arrays themselves, so later changes by the caller alter
            // DataLength.
            _dims = dims;
            _spacings = spacings;
            unsafe
            {
                fixed (short* ptrImageDataCTA = imageDataCTA)
                {
                    return _BSCTAProcessWapper.SetImageDataCTA(ptrImageDataCTA,
                        dims[0], dims[1], dims[2], (float)spacings[0],
                        (float)spacings[1], (float)spacings[2]);
                }
            }
        }

        /// <summary>
        /// Reads the image's scalars as 16-bit values through a raw pointer that the fixed
        /// statement does not pin.
        /// </summary>
        public bool SetImageDataCTA(vtkImageData imageData)
        {
            _dims = imageData.GetDimensions();
            _spacings = imageData.GetSpacing();
            unsafe
            {
                short* ptrImageDataCTA = (short*)imageData.GetScalarPointer();
                return _BSCTAProcessWapper.SetImageDataCTA(ptrImageDataCTA,
                    _dims[0], _dims[1], _dims[2], (float)_spacings[0], (float)_spacings[1], (float)_spacings[2]);
            }
        }

        /// <summary>
        /// Unlike the CTA setters, neither CT overload records dims, so DataLength keeps describing
        /// the last CTA or centre-line input.
        /// </summary>
        public bool SetImageDataCT(short[] imgDataCT, int[] dims, float[] spacings)
        {
            unsafe
            {
                fixed (short* ptrImageDataCT = imgDataCT)
                {
                    return _BSCTAProcessWapper.SetImageDataCT(ptrImageDataCT,
                        dims[0], dims[1], dims[2], spacings[0], spacings[1], spacings[2]);
                }
            }
        }

        public bool SetImageDataCT(vtkImageData imageData)
        {
            var dims = imageData.GetDimensions();
            var spacings = imageData.GetSpacing();
            unsafe
            {
                short* ptrImageDataCT = (short*)imageData.GetScalarPointer();
                return _BSCTAProcessWapper.SetImageDataCT(ptrImageDataCT,
                    dims[0], dims[1], dims[2], (float)spacings[0], (float)spacings[1], (float)spacings[2]);
            }
        }

        /// <summary>
        /// Returns the wrapper's result unchanged.
        /// </summary>
        public bool ComputeBoneMarkAuto()
        {
            return _BSCTAProcessWapper.ComputeBoneMarkAuto();
        }

        /// <summary>
        /// Records dims and spacings first, so the mask getters afterwards size their copies from
        /// this volume.
        /// </summary>
        public void ComputeCenterLineBoneRemove(short[] imageData, byte[] boneMark, byte[] VesselMark, int[] dims, double[] spacings)
        {
            _dims = dims;
            _spacings = spacings;
            unsafe
            {
                // Nested fixed blocks keep all three buffers pinned together for the single
                // wrapper call.
                fixed (short* ptrImageDataCTA = imageData)

                {
                    fixed (byte* ptrBoneMask = boneMark)
                    {
                        fixed (byte* ptrVesselMask = VesselMark)
                        {
                            _BSCTAProcessWapper.ComputeCenterLineBoneRemove(ptrImageDataCTA, ptrBoneMask,
                                ptrVesselMask, dims[0], dims[1],
                            dims[2], (float)spacings[0], (float)spacings[1], (float)spacings[2]);
                        }
                    }
                }
            }
        }

        public void ComputeCenterLineBoneRemove(vtkImageData imageData, byte[] boneMark, byte[] VesselMark)
        {
            _dims = imageData.GetDimensions();
            _spacings = imageData.GetSpacing();
            unsafe
            {
                // The image pointer comes straight from VTK, while only the two mask arrays need
                // pinning.
                short* ptrImageDataCTA = (short*)imageData.GetScalarPointer();
                fixed (byte* ptrBoneMask = boneMark)
                {
                    fixed (byte* ptrVesselMask = VesselMark)
                    {
                        _BSCTAProcessWapper.ComputeCenterLineBoneRemove(ptrImageDataCTA, ptrBoneMask,
                            ptrVesselMask, _dims[0], _dims[1],
                        _dims[2], (float)_spacings[0], (float)_spacings[1], (float)_spacings[2]);
                    }
                }
            }
        }

        public byte[] GetBoneMask()
        {
            // DataLength is read here and again as the loop bound, so both use the dimensions
            // current at the time of the call.
            var boneMask = new byte[DataLength];
            unsafe
            {
                byte* pBoneMask = _BSCTAProcessWapper.GetBoneMask();
                // Each index is written by exactly one iteration into its own slot, so the
                // parallel copy needs no locking.
                Parallel.For(0, DataLength, (i) =>
                {
                    boneMask[i] = pBoneMask[i];
                });
            }
            return boneMask;
        }

        public byte[] GetVesselMask()
        {
            var vesselMask = new byte[DataLength];
            unsafe
            {
                // Copies exactly DataLength bytes from the wrapper's buffer, matching the
                // dimensions last recorded here.
                byte* pVesselMask = _BSCTAProcessWapper.GetVesselMask();
                Parallel.For(0, DataLength, (i) =>
                {
                    vesselMask[i] = pVesselMask[i];
                });
            }
            return vesselMask;
        }

        /// <summary>
        /// Reports the wrapper's ComputeCenterLine result.
        /// </summary>
        public bool CanAutoComputeCenterLine()
        {
            return _BSCTAProcessWapper.ComputeCenterLine();
        }

        public float[] GetLeftCarotid()
        {
            // Receives the point count through its address; it stays 0 if the wrapper never writes
            // it.
            var length = 0;
            unsafe
            {
                float* line = _BSCTAProcessWapper.GetLeftCarotid(&length);
                if (line != null)
                {
                    // Three floats per point, so a length of 4 gives a 12-element array copied in
                    // order.
                    var leftCarotid = new float[length * 3];
                    for (var i = 0; i < length * 3; i++)
                    {
                        leftCarotid[i] = line[i];
                    }
                    return leftCarotid;
                }
                // A null pointer from the wrapper becomes a null array, not an empty one.
                return null;
            }

        }

        public float[] GetLeftVertebral()
        {
            var length = 0;
            unsafe
            {
                // Same copy pattern as GetLeftCarotid: length points times three floats, or null.
                float* line = _BSCTAProcessWapper.GetLeftVertebral(&length);
                if (line != null)
                {
                    var leftVertebral = new float[length * 3];
                    for (var i = 0; i < length * 3; i++)
                    {
                        leftVertebral[i] = line[i];
                    }
                    return leftVertebral;
                }
                return null;
            }

        }

        public float[] GetRightCarotid()
        {
            var length = 0;
            unsafe
            {
                // Same copy pattern as GetLeftCarotid: length points times three floats, or null.
                float* line = _BSCTAProcessWapper.GetRightCarotid(&length);
                if (line != null)
                {
                    var rightCarotid = new float[length * 3];
                    for (var i = 0; i < length * 3; i++)
                    {
                        rightCarotid[i] = line[i];
                    }
                    return rightCarotid;
                }
                return null;
            }

        }

        public float[] GetRightVertebral()
        {
            var length = 0;
            unsafe
            {
                // Same copy pattern as GetLeftCarotid: length points times three floats, or null.
                float* line = _BSCTAProcessWapper.GetRightVertebral(&length);
                if (line != null)
                {
                    var rightVertebral = new float[length * 3];
                    for (var i = 0; i < length * 3; i++)
                    {
                        rightVertebral[i] = line[i];
                    }
                    return rightVertebral;
                }
                return null;
            }

        }

        public void Release()
        {
            // Only forwards to the wrapper; the model keeps its reference and its recorded dims
            // and spacings.
            _BSCTAProcessWapper.Release();
        }
    }
}
