/*
 * Grows a region from a clicked seed in a CT volume, using one of three native region growers
 * chosen by an integer mode of 0, 1 or 2, with 1 as the default. SetImageData stores the image and
 * discards any existing growers. SetSeedPoint creates the grower for the current mode on first use
 * and hands it the seed. ComputeRegionGrow runs that grower and copies its result indices into an
 * int array. Both the seed and the grown points are linear voxel indices with x varying fastest.
 */
using Kitware.VTK;
using System.Threading.Tasks;

namespace Melvevan.WS.Algorithm.RegionGrow {
    public class LiverRegionGrowAlgo {
        LiverNidusRegionGrowWapper nidusRegionGrowWapper;

        LiverSupplyRegionGrowWapper supplyRegionGrowWapper;

        LiverVesselRegionGrowWapper vesselRegionGrowWapper;

        vtkImageData image;

        /// <summary>
        /// The mode selects the grower in both SetSeedPoint and ComputeRegionGrow; values other
        /// than 0, 1 and 2 match no branch.
        /// </summary>
        int regionGrowMode = 1;

        /// <summary>
        /// 设置区域生长数据
        /// </summary>
        public void SetImageData(vtkImageData imageData) {
            this.image = imageData;
            nidusRegionGrowWapper = null;
            supplyRegionGrowWapper = null;
            vesselRegionGrowWapper = null;
        }

        /// <summary>
        /// Changing the mode keeps the existing growers, so switching back reuses a grower along
        /// with the image it was given.
        /// </summary>
        public void SetRegionGrowMode(int mode) {
            this.regionGrowMode = mode;

        }

        /// <summary>
        /// 设置感兴趣点
        /// </summary>
        unsafe public void SetSeedPoint(int x, int y, int z) {
            int[] dims = this.image.GetDimensions();

            if(this.regionGrowMode == 0) {
                if(nidusRegionGrowWapper == null) {
                    nidusRegionGrowWapper = new LiverNidusRegionGrowWapper();
                    // Each wrapper gets the image buffer once, when it is created; SetImageData
                    // drops the wrappers so that a new image reaches them.
                    nidusRegionGrowWapper.SetData((short*)this.image.GetScalarPointer(), dims[0], dims[1], dims[2]);
                }

                // This is a linear index with x varying fastest. For example, dims 512 × 512 × 100
                // and seed (10, 20, 3) give 3·262144 + 20·512 + 10 = 796682.
                nidusRegionGrowWapper.InitialSeedPosition(z * dims[0] * dims[1] + y * dims[0] + x);

            } else if(this.regionGrowMode == 1) {
                if(supplyRegionGrowWapper == null) {
                    supplyRegionGrowWapper = new LiverSupplyRegionGrowWapper();
                    supplyRegionGrowWapper.SetData((short*)this.image.GetScalarPointer(), dims[0], dims[1], dims[2]);
                }
                supplyRegionGrowWapper.InitialSeedPosition(z * dims[0] * dims[1] + y * dims[0] + x);

            } else if(this.regionGrowMode == 2) {
                if(vesselRegionGrowWapper == null) {
                    vesselRegionGrowWapper = new LiverVesselRegionGrowWapper();
                    vesselRegionGrowWapper.SetData((short*)this.image.GetScalarPointer(), dims[0], dims[1], dims[2]);
                }

                vesselRegionGrowWapper.InitialSeedPosition(z * dims[0] * dims[1] + y * dims[0] + x);
            }
        }

        /// <summary>
        /// 算法计算得到区域生长结果
        /// </summary>
        unsafe public int[] ComputeRegionGrow() {
            // This stays null when the mode matches no branch. Calling ComputeRegionGrow before
            // SetSeedPoint in the same mode, or right after SetImageData, leaves that grower null,
            // so the call throws NullReferenceException.
            int[] pointsIndex = null;
            if(this.regionGrowMode == 0) {
                nidusRegionGrowWapper.ComputeRegionGrow();

                pointsIndex = new int[nidusRegionGrowWapper.m_LiverNidusRegionPointsNum];

                // Each parallel iteration copies one index from the grower's result buffer, and
                // the count read from the grower sets the array length.
                Parallel.For(0, nidusRegionGrowWapper.m_LiverNidusRegionPointsNum, (int i) => {
                    pointsIndex[i] = nidusRegionGrowWapper.m_LiverNidusRegionPoints[i];
                });

            } else  if(this.regionGrowMode == 1) {
                supplyRegionGrowWapper.ComputeRegionGrow();

                pointsIndex = new int[supplyRegionGrowWapper.m_LiverSupplyRegionPointsNum];

                Parallel.For(0, supplyRegionGrowWapper.m_LiverSupplyRegionPointsNum, (int i) => {
                    pointsIndex[i] = supplyRegionGrowWapper.m_LiverSupplyRegionPoints[i];
                });

            }else if(this.regionGrowMode == 2) {
                vesselRegionGrowWapper.ComputeRegionGrow();

                pointsIndex = new int[vesselRegionGrowWapper.m_LiverVesselRegionPointsNum];

                Parallel.For(0, vesselRegionGrowWapper.m_LiverVesselRegionPointsNum, (int i) => {
                    pointsIndex[i] = vesselRegionGrowWapper.m_LiverVesselRegionPoints[i];
                });

            }

            return pointsIndex;
        }

        public void Release() {

        }
    }
}
