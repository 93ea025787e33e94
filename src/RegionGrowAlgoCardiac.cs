/*
 * Runs region growing on cardiac volumes with a vascular wrapper and an organ wrapper that both
 * receive the same image. SetImageData feeds both wrappers and switches the vascular one to its
 * cardiac model. SetSeedPoint seeds the wrapper chosen by regionGrowMode. ComputeRegionGrow grows
 * from that wrapper and copies the points out, refusing to start while another computation is
 * flagged as running.
 */
namespace Melvevan.WS.Algorithm
{
    public class RegionGrowAlgoCardiac
    {
        VascularRegionGrowAlgoWrapper vesselRegionGrowWapper;
        OrganRegionGrowAlgoWrapper organRegionGrowWrapper;
        int regionGrowMode;
        public int[] Dims
        {
            get;
            set;
        }
        public bool IsVesselGrowInit
        {
            get;
            set;
        }
        public bool IsOrganGrowInit
        {
            get;
            set;
        }
        public bool IsBoneGrowInit
        {
            get;
            set;
        }
        public RegionGrowAlgoCardiac()
        {
            vesselRegionGrowWapper = new VascularRegionGrowAlgoWrapper();
            organRegionGrowWrapper = new OrganRegionGrowAlgoWrapper();
        }

        /// <summary>
        /// 设置区域生长模式 0:血管 1:器官  
        /// </summary>
        /// <param name="mode"></param>
        public void SetRegionGrowMode(int mode)
        {
            regionGrowMode = mode;
        }

        public unsafe void SetImageData(Kitware.VTK.vtkImageData imageData)
        {
            var dims = imageData.GetDimensions();
            this.Dims = dims;
            // The scalars are read as shorts, and the same pointer goes to both wrappers.
            // CardiacModelOn is called after the vascular wrapper's SetData.
            short* data = (short*)imageData.GetScalarPointer();

            vesselRegionGrowWapper.SetData(data, dims[0], dims[1], dims[2]);
            vesselRegionGrowWapper.CardiacModelOn();
            organRegionGrowWrapper.SetData(data, dims[0], dims[1], dims[2]);

            IsVesselGrowInit = true;
        }

        public void SetSeedPoint(int x, int y, int z)
        {
            // The index is x + y*Dims[0] + z*Dims[0]*Dims[1]. Modes other than 0 or 1 send no
            // seed.
            int seedPosition = z * Dims[0] * Dims[1] + y * Dims[0] + x;
            if (this.regionGrowMode == 0)
            {
                vesselRegionGrowWapper?.InitialSeedPosition(seedPosition);
            }
            else if (regionGrowMode == 1)
            {
                organRegionGrowWrapper?.InitialSeedPosition(seedPosition);
            }
        }

        public unsafe int[] ComputeRegionGrow()
        {
            // A call made while computing is true gets null rather than points, so callers must
            // handle null as well as an empty array.
            if (computing)
            {
                return null;
            }
            computing = true;
            int[] points = null;
            // Mode 1 uses the organ wrapper; every other mode uses the vascular one.
            if (regionGrowMode == 1)
            {
                organRegionGrowWrapper.ComputeRegionGrow();
                var count = organRegionGrowWrapper.m_RegionGrowPointsNumber;
                points = new int[count];
                for (int i = 0; i < count; i++)
                {
                    points[i] = organRegionGrowWrapper.m_RegionGrowPoints[i];
                }
            }
            else
            {
                vesselRegionGrowWapper.ComputeRegionGrow();
                var count = vesselRegionGrowWapper.m_RegionGrowPointsNumber;
                points = new int[count];
                for (int i = 0; i < count; i++)
                {
                    points[i] = vesselRegionGrowWapper.m_RegionGrowPoints[i];
                }
            }
            computing = false;
            return points;
        }
        /// <summary>
        /// True only between the start and end of ComputeRegionGrow.
        /// </summary>
        private bool computing = false;
        public void Dispose()
        {
            organRegionGrowWrapper?.Dispose();
            vesselRegionGrowWapper?.Dispose();
        }
    }
}
