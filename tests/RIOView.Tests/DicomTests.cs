/*
 * Writes small DICOM Part 10 files byte by byte into a temporary folder for each test. It checks
 * that RayDicomFile loads their fields, saves changes and refuses files it cannot read. WriteFile
 * builds the preamble, the meta group and the data set using three helpers: Element writes
 * implicit or explicit VR headers, Text pads values to an even length, and Sequence produces an
 * undefined-length sequence. IndexOf then looks for expected byte runs in the saved files.
 */
using System;
using System.IO;
using System.Text;
using Ray.Aproject.DicomAdaptorModule.Data;
using Xunit;

namespace RIOView.Tests
{
    /// <summary>
    /// RayDicomFile on DICOM Part 10 files written byte by byte here.
    /// </summary>
    public class DicomTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "rioview-dicom-" + Guid.NewGuid().ToString("N"));

        public DicomTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ImplicitFileLoadedWindowChangedSavedAndReadBack()
        {
            // The data set is implicit VR with no sequence; the meta group is always written
            // explicit.
            string path = WriteFile("implicit.dcm", "1.2.840.10008.1.2", false, false);

            RayDicomFile file = RayDicomFile.CreateHandle();
            Assert.True(file.Load(path));
            Assert.Equal("P1", file.PatientID);
            Assert.Equal("Doe^John", file.PatientName);
            // The center was written as two values separated by a backslash, and the first one,
            // 2048, is what loads.
            Assert.Equal(2048, file.WindowCenter);
            Assert.Equal(4096, file.WindowWidth);
            Assert.Equal(2, file.Rows);

            file.WindowCenter = 700;
            file.WindowWidth = 1500.5;
            string copy = Path.Combine(_folder, "sub", "copy.dcm");
            // Saving into a subfolder that does not exist yet creates it.
            Assert.True(file.Save(copy));

            RayDicomFile read = RayDicomFile.CreateHandle();
            Assert.True(read.Load(copy));
            Assert.Equal(700, read.WindowCenter);
            Assert.Equal(1500.5, read.WindowWidth);
            Assert.Equal(RayDicomFile.ImplicitVRLittleEndian, read.TransferSyntaxUID);
            Assert.Equal("Doe^John", read.PatientName);
            Assert.Equal("1.2.3.4", read.SOPInstanceUID);
            Assert.Equal(file.PixelData, read.PixelData);

            // The meta group length points at the first data set element, and "700" is padded to an even length.
            byte[] saved = File.ReadAllBytes(copy);
            Assert.Equal("DICM", Encoding.ASCII.GetString(saved, 128, 4));
            // The group length value starts at offset 140, after the preamble, DICM and its own
            // 8-byte header, so the data set begins at 144 plus that value. The 17-character
            // syntax UID is padded to 18, which gives a length of 26, so the element at 170 must
            // be group 0008.
            Assert.Equal(0x0008, BitConverter.ToUInt16(saved, 144 + BitConverter.ToInt32(saved, 140)));
            // Tag (0028,1050) in little endian, then an implicit 4-byte length of 4, then 700
            // followed by a space.
            Assert.True(IndexOf(saved, new byte[] { 0x28, 0, 0x50, 0x10, 4, 0, 0, 0, (byte)'7', (byte)'0', (byte)'0', (byte)' ' }) > 0);
        }

        [Fact]
        public void ExplicitFileWithSequenceKeepsEverything()
        {
            string path = WriteFile("explicit.dcm", "1.2.840.10008.1.2.1", true, true);

            RayDicomFile file = RayDicomFile.CreateHandle();
            Assert.True(file.Load(path));
            // The element after the undefined-length sequence is read.
            Assert.Equal("IO", file.Modality);

            // A non-ASCII name must come through the save and load unchanged.
            file.PatientName = "홍^길동";
            string copy = Path.Combine(_folder, "copy.dcm");
            Assert.True(file.Save(copy));

            RayDicomFile read = RayDicomFile.CreateHandle();
            Assert.True(read.Load(copy));
            Assert.Equal("홍^길동", read.PatientName);
            Assert.Equal("IO", read.Modality);
            Assert.Equal(RayDicomFile.ExplicitVRLittleEndian, read.TransferSyntaxUID);
            Assert.Equal(file.PixelData, read.PixelData);
            Assert.True(IndexOf(File.ReadAllBytes(copy), Sequence()) > 0, "the sequence is written back as read");
        }

        [Fact]
        public void CompressedOrNonDicomFilesAreRefused()
        {
            RayDicomFile file = RayDicomFile.CreateHandle();
            // A compressed transfer syntax makes Load return false, and PatientID reads as empty
            // afterwards.
            Assert.False(file.Load(WriteFile("jpeg.dcm", "1.2.840.10008.1.2.4.50", true, false)));
            Assert.Equal(string.Empty, file.PatientID);

            string text = Path.Combine(_folder, "text.dcm");
            File.WriteAllText(text, "not a DICOM file");
            // Plain text without the DICM marker and a missing file are both refused with false
            // instead of an exception.
            Assert.False(file.Load(text));
            Assert.False(file.Load(Path.Combine(_folder, "missing.dcm")));
        }

        #region Writing test files

        private string WriteFile(string name, string syntax, bool isExplicit, bool withSequence)
        {
            string path = Path.Combine(_folder, name);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // 128 zero bytes of preamble come before the DICM marker.
                w.Write(new byte[128]);
                w.Write(Encoding.ASCII.GetBytes("DICM"));
                byte[] uid = Text(syntax, true);
                // The group length counts the bytes after it: the 8-byte explicit header of the
                // transfer syntax element plus its padded value.
                Element(w, true, 0x0002, 0x0000, "UL", BitConverter.GetBytes((uint)(8 + uid.Length)));
                Element(w, true, 0x0002, 0x0010, "UI", uid);

                Element(w, isExplicit, 0x0008, 0x0018, "UI", Text("1.2.3.4", true));
                if (withSequence)
                {
                    w.Write(Sequence());
                }
                Element(w, isExplicit, 0x0008, 0x0060, "CS", Text("IO", false));
                Element(w, isExplicit, 0x0010, 0x0010, "PN", Text("Doe^John", false));
                Element(w, isExplicit, 0x0010, 0x0020, "LO", Text("P1", false));
                Element(w, isExplicit, 0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)2));
                Element(w, isExplicit, 0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)2));
                Element(w, isExplicit, 0x0028, 0x1050, "DS", Text("2048\\1024", false));
                Element(w, isExplicit, 0x0028, 0x1051, "DS", Text("4096", false));
                // 8 bytes of pixel data, 2 rows by 2 columns of 16-bit values.
                Element(w, isExplicit, 0x7FE0, 0x0010, "OW", new byte[] { 0, 0, 100, 0, 255, 15, 35, 241 });
            }
            return path;
        }

        // (0008,1140) of undefined length in explicit VR: one item of undefined length holding (0008,1150).
        private static byte[] Sequence()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(stream))
            {
                // The sequence header is explicit VR SQ, two reserved zero bytes, then FFFFFFFF as
                // the length, meaning undefined.
                w.Write((ushort)0x0008); w.Write((ushort)0x1140); w.Write(Encoding.ASCII.GetBytes("SQ")); w.Write((ushort)0); w.Write(0xFFFFFFFF);
                // Starts an item of undefined length. The item delimiter closes it and the
                // sequence delimiter then closes the sequence, both with zero length.
                w.Write((ushort)0xFFFE); w.Write((ushort)0xE000); w.Write(0xFFFFFFFF);
                Element(w, true, 0x0008, 0x1150, "UI", Text("1.2.9", true));
                w.Write((ushort)0xFFFE); w.Write((ushort)0xE00D); w.Write(0u);
                w.Write((ushort)0xFFFE); w.Write((ushort)0xE0DD); w.Write(0u);
                w.Flush();
                return stream.ToArray();
            }
        }

        private static void Element(BinaryWriter w, bool isExplicit, ushort group, ushort element, string vr, byte[] value)
        {
            w.Write(group);
            w.Write(element);
            if (!isExplicit)
            {
                // Implicit VR writes no VR, only a 4-byte length.
                w.Write((uint)value.Length);
            }
            else if (vr == "OW" || vr == "OB" || vr == "SQ")
            {
                // In explicit VR, OW, OB and SQ take two reserved zero bytes and a 4-byte length,
                // while other VRs take a 2-byte length.
                w.Write(Encoding.ASCII.GetBytes(vr));
                w.Write((ushort)0);
                w.Write((uint)value.Length);
            }
            else
            {
                w.Write(Encoding.ASCII.GetBytes(vr));
                w.Write((ushort)value.Length);
            }
            w.Write(value);
        }

        private static byte[] Text(string text, bool isUid)
        {
            if (text.Length % 2 == 1)
            {
                text += isUid ? "\0" : " ";
            }
            return Encoding.ASCII.GetBytes(text);
        }

        private static int IndexOf(byte[] data, byte[] part)
        {
            // Tries each start position in turn and returns the index of the first match, or -1 if
            // there is none.
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j])
                {
                    j++;
                }
                if (j == part.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion
    }
}
