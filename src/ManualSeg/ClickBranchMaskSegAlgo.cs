/*
 * Thin managed facade over a native branch-click segmenter. A tubular mask with its size and
 * spacing is loaded, and the whole mask is supplied as a pointer. Clicked points are then added as
 * integer positions, and the centerline and the labelled whole mask are read back as native byte
 * pointers.
 */
namespace Melvevan.WS.Algorithm.ManualSeg {
    public class ClickBranchMaskSegAlgo {
        private ClickBranchMaskSegWapper clickBranchMaskSegWapper;

        public ClickBranchMaskSegAlgo() {
            clickBranchMaskSegWapper = new ClickBranchMaskSegWapper();
        }

        unsafe public bool SetTubularMask(byte[] mask, int[] dims, double[] spacings) {
            // The byte array is pinned only for this call, and the spacings are narrowed to float.
            fixed (byte* maskPtr = mask) {
                return clickBranchMaskSegWapper.SetTubularMask(maskPtr, dims[0], dims[1], dims[2], (float)spacings[0], (float)spacings[1], (float)spacings[2]);
            }
        }

        unsafe public byte* GetCenterLine() {
            return clickBranchMaskSegWapper.GetCenterLine();
        }

        unsafe public void SetWholeMsk(byte * maskPtr) {
            clickBranchMaskSegWapper.SetWholeMask(maskPtr);
        }

        public void AddPoint(int p) {
            clickBranchMaskSegWapper.AddPoint(p);
        }

        unsafe public byte* GetWholeMaskLabel() {
            return clickBranchMaskSegWapper.GetWholeMaskLabel();
        }

        public void Release() {
            clickBranchMaskSegWapper.Release();
        }
    }
}
