// Stand-in for Kitware.VTK's vtkDICOMImageReader (ActiViz is not served here): part of the working
// replacement. Reads the DICOM Part-10 files of one folder (uncompressed, explicit or implicit VR
// little endian, 16-bit pixels) into a short vtkImageData.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Kitware.VTK
{
    public class vtkDICOMImageReader
    {
        string directory;
        vtkImageData output;

        public static vtkDICOMImageReader New() { return new vtkDICOMImageReader(); }
        public void SetDirectoryName(string name) { directory = name; }
        public vtkImageData GetOutput() { return output; }
        public vtkAlgorithmOutput GetOutputPort() { return new vtkAlgorithmOutput { Output = () => output }; }

        /// <summary>
        /// Reads every Part-10 file of the folder, orders the slices by the z of Image Position
        /// (Patient), else by Instance Number, applies Rescale Slope and Intercept and takes the
        /// spacing from Pixel Spacing and the distance between slice positions (Slice Thickness for
        /// one slice).
        /// </summary>
        public unsafe void Update()
        {
            var slices = Directory.GetFiles(directory).Select(Slice.Read).Where(s => s != null).ToList();
            if (slices.Count == 0) throw new InvalidDataException("no DICOM file in " + directory);
            slices = slices.All(s => s.Position != null)
                ? slices.OrderBy(s => s.Position[2]).ToList()
                : slices.OrderBy(s => s.Instance).ToList();
            Slice first = slices[0];
            double dz = slices.Count > 1 && first.Position != null
                ? Math.Abs(slices[1].Position[2] - first.Position[2])
                : first.Thickness;
            output = vtkImageData.New();
            output.SetDimensions(first.Columns, first.Rows, slices.Count);
            output.SetSpacing(first.PixelSpacing[1], first.PixelSpacing[0], dz > 0 ? dz : 1);
            output.AllocateScalars(vtkInformation.New());
            short* voxels = (short*)output.GetScalarPointer();
            int area = first.Columns * first.Rows;
            for (int z = 0; z < slices.Count; z++)
            {
                Slice s = slices[z];
                for (int i = 0; i < area; i++)
                {
                    int raw = s.Signed ? BitConverter.ToInt16(s.Pixels, 2 * i) : BitConverter.ToUInt16(s.Pixels, 2 * i);
                    voxels[z * area + i] = (short)Math.Round(raw * s.Slope + s.Intercept);
                }
            }
        }

        /// <summary>The elements of one file that the reader uses.</summary>
        class Slice
        {
            public int Rows, Columns, Instance;
            public bool Signed;
            public double[] Position;
            public double[] PixelSpacing = { 1, 1 };
            public double Thickness, Slope = 1, Intercept;
            public byte[] Pixels;

            public static Slice Read(string path)
            {
                byte[] b = File.ReadAllBytes(path);
                if (b.Length < 132 || Encoding.ASCII.GetString(b, 128, 4) != "DICM") return null;
                var s = new Slice();
                int pos = 132;
                bool explicitVr = true;
                while (pos + 8 <= b.Length)
                {
                    uint length = Header(b, ref pos, explicitVr, out uint tag);
                    if (length == 0xFFFFFFFF) { pos = SkipUndefined(b, pos, explicitVr); continue; }
                    int start = pos;
                    pos += (int)length;
                    if (length == 0) continue; // an empty value counts as absent
                    string Text() => Encoding.ASCII.GetString(b, start, (int)length).Trim(' ', '\0');
                    double[] Numbers() => Text().Split('\\').Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
                    ushort U16() => BitConverter.ToUInt16(b, start);
                    switch (tag)
                    {
                        case 0x00020010: explicitVr = Text() != "1.2.840.10008.1.2"; break;
                        case 0x00180050: s.Thickness = Numbers()[0]; break;
                        case 0x00200013: s.Instance = (int)Numbers()[0]; break;
                        case 0x00200032: s.Position = Numbers(); break;
                        case 0x00280010: s.Rows = U16(); break;
                        case 0x00280011: s.Columns = U16(); break;
                        case 0x00280030: s.PixelSpacing = Numbers(); break;
                        case 0x00280100: if (U16() != 16) throw new NotSupportedException("only 16-bit pixels"); break;
                        case 0x00280103: s.Signed = U16() == 1; break;
                        case 0x00281052: s.Intercept = Numbers()[0]; break;
                        case 0x00281053: s.Slope = Numbers()[0]; break;
                        case 0x7FE00010: s.Pixels = b.Skip(start).Take((int)length).ToArray(); break;
                    }
                }
                return s.Pixels == null ? null : s;
            }

            /// <summary>
            /// Reads one element header at pos and moves past it; returns the value length. The file
            /// meta group (0002) and the item tags (FFFE) have no VR field in implicit files.
            /// </summary>
            static uint Header(byte[] b, ref int pos, bool explicitVr, out uint tag)
            {
                tag = ((uint)BitConverter.ToUInt16(b, pos) << 16) | BitConverter.ToUInt16(b, pos + 2);
                string vr = Encoding.ASCII.GetString(b, pos + 4, 2);
                bool ex = (explicitVr || tag >> 16 == 2) && tag >> 16 != 0xFFFE;
                if (ex && new[] { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" }.Contains(vr))
                {
                    pos += 12;
                    return BitConverter.ToUInt32(b, pos - 4);
                }
                pos += 8;
                return ex ? BitConverter.ToUInt16(b, pos - 2) : BitConverter.ToUInt32(b, pos - 4);
            }

            /// <summary>Skips a sequence or item of undefined length up to its delimiter.</summary>
            static int SkipUndefined(byte[] b, int pos, bool explicitVr)
            {
                int depth = 1;
                while (depth > 0 && pos + 8 <= b.Length)
                {
                    uint length = Header(b, ref pos, explicitVr, out uint tag);
                    if (tag == 0xFFFEE00D || tag == 0xFFFEE0DD) depth--;
                    else if (length == 0xFFFFFFFF) depth++;
                    else pos += (int)length;
                }
                return pos;
            }
        }
    }
}
