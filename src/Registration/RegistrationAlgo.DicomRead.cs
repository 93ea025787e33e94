using Kitware.VTK;
using Melvevan.WS.Renderer;

namespace Melvevan.WS.Algorithm.Registration {
    public partial class RegistrationAlgo {
        /// <summary>
        /// Reads the DICOM series in the folder `series` and hands back its voxels, its size and its
        /// spacing through the ref parameters.
        /// </summary>
        private void DicomRead(ref short[] data, ref int width, ref int height, ref int layer, ref float spaceX, ref float spaceY, ref float spaceZ, ref string series) {
            vtkDICOMImageReader reader = vtkDICOMImageReader.New();
            reader.SetDirectoryName(series);
            reader.Update();
            vtkImageData image = reader.GetOutput();
            int[] dims = image.GetDimensions();
            double[] spacing = image.GetSpacing();
            width = dims[0];
            height = dims[1];
            layer = dims[2];
            spaceX = (float)spacing[0];
            spaceY = (float)spacing[1];
            spaceZ = (float)spacing[2];
            data = DataHelper.GetShortArray(image);
            image.Dispose();
        }
    }
}
