/*
 * Writes small synthetic DICOM series into a per-test temporary folder and checks that
 * RegistrationAlgo resamples the CT series onto the CTA grid. Series encodes one slice per file
 * with a chosen transfer syntax and spacing. Ramp gives every voxel a distinct value so a
 * misplaced voxel shows, and Read copies a native result out for comparison. ComputerRegist takes
 * the folders, and its results are read through pointer properties before Release.
 */
using System;
using System.IO;
using System.Text;
using Melvevan.WS.Algorithm.Registration;
using Xunit;

public class RegistrationAlgoTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so each test gets,
    /// and removes, its own random folder.
    /// </summary>
    public void Dispose() { Directory.Delete(root, true); }

    /// <summary>
    /// Writes one Part-10 file a slice (Rescale Intercept -1024, files named in reverse slice
    /// order) and returns the folder.
    /// </summary>
    string Series(string name, short[] v, int w, int h, int d, double sx, double sy, double sz, bool implicitVr = false)
    {
        string dir = Path.Combine(root, name);
        Directory.CreateDirectory(dir);
        for (int z = 0; z < d; z++)
        {
            // BinaryWriter writes little-endian, the byte order both transfer syntaxes used here
            // require.
            var o = new BinaryWriter(new MemoryStream());
            void Element(ushort group, ushort element, string vr, byte[] value)
            {
                o.Write(group); o.Write(element);
                // File meta group 2 is always explicit VR. Implicit VR writes a 4-byte length
                // straight after the tag; explicit OW takes two reserved bytes and a 4-byte
                // length, and other VRs a 2-byte length.
                if (implicitVr && group != 2) o.Write((uint)value.Length);
                else if (vr == "OW") { o.Write(Encoding.ASCII.GetBytes("OW\0\0")); o.Write((uint)value.Length); }
                else { o.Write(Encoding.ASCII.GetBytes(vr)); o.Write((ushort)value.Length); }
                o.Write(value);
            }
            byte[] Text(FormattableString s)
            {
                string t = FormattableString.Invariant(s);
                // Invariant formatting keeps '.' as the decimal mark for spacings such as 0.5.
                // Odd-length text is padded with a space because DICOM values have even length.
                return Encoding.ASCII.GetBytes(t.Length % 2 == 1 ? t + " " : t);
            }
            byte[] U16(int x) => BitConverter.GetBytes((ushort)x);
            o.Write(new byte[128]); o.Write(Encoding.ASCII.GetBytes("DICM"));
            // 1.2.840.10008.1.2 is implicit VR little endian; with .1 appended it is explicit VR
            // little endian.
            Element(2, 0x10, "UI", Text($"1.2.840.10008.1.2{(implicitVr ? "" : ".1")}"));
            Element(0x20, 0x13, "IS", Text($"{z + 1}"));
            // Image Position puts slice z at z·sz mm. Pixel Spacing below lists row spacing before
            // column spacing, hence sy before sx.
            Element(0x20, 0x32, "DS", Text($"0\\0\\{z * sz}"));
            Element(0x28, 0x10, "US", U16(h));
            Element(0x28, 0x11, "US", U16(w));
            Element(0x28, 0x30, "DS", Text($"{sy}\\{sx}"));
            // 16 bits allocated, and pixel representation 1 marks the values as signed.
            Element(0x28, 0x100, "US", U16(16));
            Element(0x28, 0x103, "US", U16(1));
            Element(0x28, 0x1052, "DS", Text($"-1024"));
            var pixels = new byte[2 * w * h];
            // The stored value is HU + 1024, so the -1024 rescale intercept restores v; the CTA's
            // first voxel, -500, is stored as 524.
            for (int i = 0; i < w * h; i++) BitConverter.GetBytes((short)(v[z * w * h + i] + 1024)).CopyTo(pixels, 2 * i);
            Element(0x7FE0, 0x10, "OW", pixels);
            // Slice 0 goes to 3.dcm and slice 2 to 1.dcm, so sorting by file name would reverse
            // the slices.
            File.WriteAllBytes(Path.Combine(dir, (d - z) + ".dcm"), ((MemoryStream)o.BaseStream).ToArray());
        }
        return dir;
    }

    static short[] Ramp(int n, int offset)
    {
        var v = new short[n];
        for (int i = 0; i < n; i++) v[i] = (short)(offset + 7 * i);
        return v;
    }

    static unsafe short[] Read(short* p, int n)
    {
        var v = new short[n];
        for (int i = 0; i < n; i++) v[i] = p[i];
        return v;
    }

    // CTA: 4 x 4 x 3 voxels of 1 x 1 x 2 mm, written as implicit VR.
    string Cta() { return Series("cta", Ramp(48, -500), 4, 4, 3, 1, 1, 2, implicitVr: true); }

    [Fact]
    public unsafe void ThreeSeriesOnOtherGridsRegisterOneAtATime()
    {
        // A step of 7 between voxels keeps values distinct within a series, and the offsets keep
        // the series apart.
        short[] ct1 = Ramp(48, 40), ct3 = Ramp(8 * 4 * 2, 900);
        var algo = new RegistrationAlgo();
        // CT3: 8 x 4 x 2 voxels of 0.5 x 1 x 2 mm, so CTA voxel (x, y, z) lies on CT3 voxel
        // (2x, y, z) and the third CTA slice lies outside CT3.
        algo.ComputerRegist(Series("ct1", ct1, 4, 4, 3, 1, 1, 2), Cta(), Series("ct3", ct3, 8, 4, 2, 0.5, 1, 2));
        // CT1 shares the CTA grid, so it comes back unchanged.
        Assert.Equal(ct1, Read(algo.GetImageDataCT1, 48));
        short[] registered = Read(algo.GetImageDataCT3, 48);
        for (int z = 0; z < 3; z++)
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++)
                    Assert.Equal(z < 2 ? ct3[(z * 4 + y) * 8 + 2 * x] : -1024, registered[(z * 4 + y) * 4 + x]);
        algo.Release();
    }

    [Fact]
    public unsafe void ThreeSeriesOnOneGridRegisterTogether()
    {
        short[] ct1 = Ramp(48, 40), ct3 = Ramp(48, 900);
        var algo = new RegistrationAlgo();
        algo.ComputerRegist(Series("ct1", ct1, 4, 4, 3, 1, 1, 2), Cta(), Series("ct3", ct3, 4, 4, 3, 1, 1, 2));
        Assert.Equal(ct1, Read(algo.GetImageDataCT1, 48));
        Assert.Equal(ct3, Read(algo.GetImageDataCT3, 48));
        algo.Release();
    }

    [Fact]
    public unsafe void TwoSeriesTakeTheSecondAsCT1()
    {
        short[] ct = Ramp(48, 40);
        var algo = new RegistrationAlgo();
        // With two folders the first is the CTA, and the second comes back as CT1.
        algo.ComputerRegist(Cta(), Series("ct", ct, 4, 4, 3, 1, 1, 2));
        Assert.Equal(ct, Read(algo.GetImageDataCT1, 48));
        algo.Release();
    }
}
