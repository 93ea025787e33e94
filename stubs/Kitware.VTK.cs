// Stand-in for Kitware.VTK (ActiViz .NET), which is not served here: a small working replacement
// holding only the members that src/ calls. Image scalars live in zeroed unmanaged memory, freed when
// the image is disposed, and the pipeline is the plain pull of one output port into one filter.
using System;
using System.Runtime.InteropServices;

namespace Kitware.VTK
{
    /// <summary>Carries the scalar type and component count to vtkImageData.AllocateScalars.</summary>
    public class vtkInformation
    {
        internal int ScalarType = vtkImageData.VTK_SHORT;
        internal int Components = 1;

        public static vtkInformation New() { return new vtkInformation(); }
    }

    /// <summary>The output port of an algorithm: hands on its current output.</summary>
    public class vtkAlgorithmOutput
    {
        internal Func<vtkImageData> Output;
    }

    public class vtkImageData : IDisposable
    {
        internal const int VTK_UNSIGNED_CHAR = 3, VTK_SHORT = 4;
        int[] dims = { 0, 0, 0 };
        double[] spacing = { 1, 1, 1 };
        int scalarType = VTK_SHORT;
        IntPtr scalars;

        public static vtkImageData New() { return new vtkImageData(); }

        /// <summary>Frees the scalars.</summary>
        public void Dispose()
        {
            Marshal.FreeHGlobal(scalars);
            scalars = IntPtr.Zero;
        }

        public void SetDimensions(int x, int y, int z) { dims = new[] { x, y, z }; }
        public int[] GetDimensions() { return (int[])dims.Clone(); }
        public void SetSpacing(double x, double y, double z) { spacing = new[] { x, y, z }; }
        public double[] GetSpacing() { return (double[])spacing.Clone(); }
        /// <summary>Nothing reads the origin back, so it is not kept.</summary>
        public void SetOrigin(double x, double y, double z) { }

        public static void SetScalarType(int type, vtkInformation info) { info.ScalarType = type; }
        public static void SetNumberOfScalarComponents(int n, vtkInformation info) { info.Components = n; }

        /// <summary>Zeroed memory for dims x components scalars of the information's type.</summary>
        public void AllocateScalars(vtkInformation info)
        {
            if (info.ScalarType != VTK_UNSIGNED_CHAR && info.ScalarType != VTK_SHORT)
                throw new NotSupportedException("scalar type " + info.ScalarType);
            scalarType = info.ScalarType;
            int count = dims[0] * dims[1] * dims[2] * info.Components * (scalarType == VTK_SHORT ? 2 : 1);
            Dispose();
            scalars = Marshal.AllocHGlobal(Math.Max(count, 1));
            Marshal.Copy(new byte[count], 0, scalars, count);
        }

        public IntPtr GetScalarPointer() { return scalars; }
        public int GetScalarType() { return scalarType; }
    }

    public class vtkImageCast
    {
        vtkAlgorithmOutput input;
        vtkImageData output;

        public static vtkImageCast New() { return new vtkImageCast(); }
        public void SetInputConnection(vtkAlgorithmOutput port) { input = port; }
        /// <summary>Short is the one output type of this replacement.</summary>
        public void SetOutputScalarTypeToShort() { }

        /// <summary>Converts the input's scalars to short in a new image of the same geometry.</summary>
        public unsafe void Update()
        {
            vtkImageData source = input.Output();
            int[] d = source.GetDimensions();
            double[] s = source.GetSpacing();
            output = vtkImageData.New();
            output.SetDimensions(d[0], d[1], d[2]);
            output.SetSpacing(s[0], s[1], s[2]);
            output.AllocateScalars(vtkInformation.New());
            short* to = (short*)output.GetScalarPointer();
            byte* bytes = (byte*)source.GetScalarPointer();
            for (int i = 0; i < d[0] * d[1] * d[2]; i++)
                to[i] = source.GetScalarType() == vtkImageData.VTK_SHORT ? ((short*)bytes)[i] : bytes[i];
        }

        public vtkImageData GetOutput() { return output; }
    }
}
