/*
 * Converts between managed voxel arrays and one-component vtkImageData. ShortToImage and
 * ByteToImage both build the image through NewImage, then copy dims[0]*dims[1]*dims[2] values into
 * its scalar memory. GetShortArray copies the other way, sizing its array from the image's own
 * dimensions.
 */
using System;
using System.Runtime.InteropServices;
using Kitware.VTK;

namespace Melvevan.WS.Renderer
{
    /// <summary>
    /// Copies managed voxel arrays into one-component vtkImageData at origin 0, and short scalars
    /// back out.
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// These match VTK's VTK_SHORT and VTK_UNSIGNED_CHAR type codes.
        /// </summary>
        internal const int VtkShortScalarType = 4;
        internal const int VtkUnsignedCharScalarType = 3;

        public static vtkImageData ShortToImage(short[] imgArr, int[] dims, double[] spacing)
        {
            vtkImageData image = NewImage(VtkShortScalarType, dims, spacing);
            // The count comes from dims, not imgArr.Length, so the array must hold at least that
            // many values; for example, 16x16x8 copies 2048 shorts.
            Marshal.Copy(imgArr, 0, image.GetScalarPointer(), dims[0] * dims[1] * dims[2]);
            return image;
        }

        public static vtkImageData ByteToImage(ref byte[] img, int[] dims, double[] spacing)
        {
            vtkImageData image = NewImage(VtkUnsignedCharScalarType, dims, spacing);
            Marshal.Copy(img, 0, image.GetScalarPointer(), dims[0] * dims[1] * dims[2]);
            return image;
        }

        /// <summary>
        /// Copies the image's short scalars into a new array of one value per voxel.
        /// </summary>
        public static short[] GetShortArray(vtkImageData image)
        {
            int[] dims = image.GetDimensions();
            short[] data = new short[dims[0] * dims[1] * dims[2]];
            // The scalars are read as shorts, so the image must hold one-component short scalars.
            Marshal.Copy(image.GetScalarPointer(), data, 0, data.Length);
            return data;
        }

        private static vtkImageData NewImage(int scalarType, int[] dims, double[] spacing)
        {
            vtkInformation inf = vtkInformation.New();
            vtkImageData image = vtkImageData.New();
            image.SetDimensions(dims[0], dims[1], dims[2]);
            // The type and component count only reach the image through inf at AllocateScalars.
            // Allocation must come after SetDimensions, which fixes the buffer size.
            vtkImageData.SetScalarType(scalarType, inf);
            vtkImageData.SetNumberOfScalarComponents(1, inf);
            image.SetSpacing(spacing[0], spacing[1], spacing[2]);
            image.SetOrigin(0, 0, 0);
            image.AllocateScalars(inf);
            return image;
        }
    }
}
