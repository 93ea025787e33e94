/*
 * Runs region growing on a VTK volume through one of three native wrappers chosen by
 * regionGrowMode: 0 selects the vascular wrapper, 1 the organ wrapper and 2 the bone wrapper. The
 * mode must be set before SetImageData, which hands the image's scalar pointer to the matching
 * wrapper and records Dims. SetSeedPoint turns a voxel coordinate into a linear index from those
 * Dims, and ComputeRegionGrow copies the wrapper's grown points into a managed array.
 */
using System.Threading.Tasks;

namespace Melvevan.WS.Algorithm
{
    public class RegionGrowAlgo
    {
        VascularRegionGrowWrapper vesselRegionGrowWapper;
        OrganRegionGrowWrapper organRegionGrowWrapper;
        BoneDeleteWrapper boneDeleteWrapper;
        /// <summary>
        /// Defaults to 0. For values outside 0 to 2, SetImageData passes no data and SetSeedPoint
        /// sends no seed, while ComputeRegionGrow falls back to the vascular wrapper.
        /// </summary>
        int regionGrowMode;
        public int[] Dims
        {
            get ;
            set ;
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
        public RegionGrowAlgo()
        {
            vesselRegionGrowWapper = new VascularRegionGrowWrapper();
            organRegionGrowWrapper = new OrganRegionGrowWrapper();
            boneDeleteWrapper = new BoneDeleteWrapper();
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
            // The scalars are read as 16-bit values, so the image must hold shorts. The wrapper
            // gets this pointer, not a copy made here.
            short* data = (short*)imageData.GetScalarPointer();

            if(regionGrowMode==0)
            {
                vesselRegionGrowWapper.SetData(data, dims[0], dims[1], dims[2]);
                IsVesselGrowInit = true;
            }
            else if (regionGrowMode == 1)
            {
                organRegionGrowWrapper.SetData(data, dims[0], dims[1], dims[2]);
                IsOrganGrowInit = true;
            }
            else if(regionGrowMode==2)
            {
                boneDeleteWrapper.SetData(data, dims[0], dims[1], dims[2]);
                IsBoneGrowInit = true;
            }

           
            
        }

        public void SetSeedPoint(int x,int y,int z)
        {
            // x varies fastest, then y, then z. With Dims 512x512x300, voxel (10, 20, 3) gives
            // 3*262144 + 20*512 + 10 = 796682. Dims stays null until SetImageData runs.
            int seedPosition = z * Dims[0] * Dims[1] + y * Dims[0] + x;
            if(this.regionGrowMode==0)
            {
                vesselRegionGrowWapper?.InitialSeedPosition(seedPosition);
            }
            else if(regionGrowMode==1)
            {
                organRegionGrowWrapper?.InitialSeedPosition(seedPosition);
            }
            else if(regionGrowMode==2)
            {
                boneDeleteWrapper?.InitialSeedPosition(seedPosition);
            }
        }

        public unsafe int[] ComputeRegionGrow()
        {
            int[] points = null;
            if(regionGrowMode==1)
            {
                organRegionGrowWrapper.ComputeRegionGrow();
                // The count is read after ComputeRegionGrow, and that many values are copied from
                // the native buffer.
                var count = organRegionGrowWrapper.m_RegionGrowPointsNumber;
                points = new int[count];
                Parallel.For(0, count, i =>
                  {
                      points[i] = organRegionGrowWrapper.m_RegionGrowPoints[i];
                  });
            }
            else if(regionGrowMode==2)
            {
                boneDeleteWrapper.ComputeRegionGrow();
                var count = boneDeleteWrapper.m_RegionGrowPointsNumber;
                points = new int[count];
                Parallel.For(0, count, i =>
                {
                    points[i] = boneDeleteWrapper.m_RegionGrowPoints[i];
                });
            }
            else
            {
                vesselRegionGrowWapper.ComputeRegionGrow();
                var count = vesselRegionGrowWapper.m_RegionGrowPointsNumber;
                points = new int[count];
                Parallel.For(0, count, i =>
                  {
                      points[i] = vesselRegionGrowWapper.m_RegionGrowPoints[i];
                  });
            }
            return points;
        }

        /// <summary>
        /// Disposes all three wrappers, whatever the mode.
        /// </summary>
        public void Dispose()
        {
            boneDeleteWrapper?.Dispose();
            organRegionGrowWrapper?.Dispose();
            vesselRegionGrowWapper?.Dispose();
        }
    }
}
