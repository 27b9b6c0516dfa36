/*
 * Parses a DICOM Part 10 byte stream into two tag-sorted maps, the file meta group and the data
 * set, and writes them back. Load checks the preamble marker and reads group 0002 as explicit VR.
 * It then picks explicit or implicit parsing from the transfer syntax element and reads the rest
 * through ReadElement, which hands undefined-length sequences to SkipSequence and keeps their raw
 * bytes. Properties read and write single elements through the text, unsigned-short and decimal
 * helpers, which share the character-set rule in TextEncoding. Save rebuilds the meta group from
 * the data set and writes everything with WriteElement in ascending tag order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.DicomAdaptorModule.Data
{
    /// <summary>
    /// Reads and writes uncompressed DICOM Part 10 files (explicit or implicit VR little endian). Every element
    /// is kept as read and written back in the file's own transfer syntax; the tags the program uses have
    /// properties. A new handle writes explicit VR little endian.
    /// </summary>
    public class RayDicomFile
    {
        #region Constants

        /// <summary>
        /// Transfer syntax UIDs the reader accepts. Load rejects any other value of (0002,0010),
        /// and TransferSyntaxUID returns one of these two depending on _isExplicit.
        /// </summary>
        public const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        public const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";

        // Implementation class UID of this program, under the UUID root 2.25.
        private const string ImplementationClassUID = "2.25.205896135498764223591283660129754118531";
        /// <summary>
        /// Tags are packed as group &lt;&lt; 16 | element, so (7FE0,0010) becomes this key; every
        /// dictionary lookup in the class uses the same packing.
        /// </summary>
        private const uint PixelDataTag = 0x7FE00010;

        /// <summary>
        /// VRs for the tags the program touches. Implicit VR files carry no VR on disk, so
        /// ReadElement takes it from here (UN when the tag is absent). SetString also uses this
        /// table to choose the VR of a newly created element.
        /// </summary>
        private static readonly Dictionary<uint, string> KnownVR = new Dictionary<uint, string>
        {
            { 0x00020002, "UI" }, { 0x00020003, "UI" }, { 0x00020010, "UI" }, { 0x00020012, "UI" },
            { 0x00080005, "CS" }, { 0x00080016, "UI" }, { 0x00080018, "UI" }, { 0x00080020, "DA" }, { 0x00080021, "DA" }, { 0x00080030, "TM" },
            { 0x00080050, "SH" }, { 0x00080060, "CS" }, { 0x00081030, "LO" }, { 0x0008103E, "LO" },
            { 0x00100010, "PN" }, { 0x00100020, "LO" }, { 0x00100030, "DA" }, { 0x00100040, "CS" }, { 0x00180015, "CS" },
            { 0x0020000D, "UI" }, { 0x0020000E, "UI" }, { 0x00200010, "SH" }, { 0x00200011, "IS" }, { 0x00200013, "IS" },
            { 0x00280004, "CS" }, { 0x00281050, "DS" }, { 0x00281051, "DS" }
        };

        // Text VRs are padded to an even length with a space; UIDs and binary values with a zero byte.
        private const string TextVRs = "AE AS CS DA DS DT IS LO LT PN SH ST TM UC UR UT";

        #endregion

        #region Fields

        /// <summary>
        /// One element as held in memory: the two-letter VR, the value bytes without the tag and
        /// length header, and whether the length was undefined. When UndefinedLength is set, Value
        /// holds the raw item bytes up to and including the sequence delimiter, because
        /// WriteElement writes them back as they are after an undefined length and adds no
        /// delimiter of its own.
        /// </summary>
        private class DicomElement
        {
            public string VR;
            public byte[] Value;
            public bool UndefinedLength;
        }

        /// <summary>
        /// Both maps are keyed by packed tag and sorted, so Save writes elements in ascending tag
        /// order without a separate sort. _meta holds the group 0002 elements, which are always
        /// read and written as explicit VR; _dataset holds everything after them.
        /// </summary>
        private readonly SortedDictionary<uint, DicomElement> _meta = new SortedDictionary<uint, DicomElement>();
        private readonly SortedDictionary<uint, DicomElement> _dataset = new SortedDictionary<uint, DicomElement>();
        /// <summary>
        /// Selects the encoding used to read and write the data set: true for a new handle, and set
        /// by Load from the transfer syntax.
        /// </summary>
        private bool _isExplicit = true;

        #endregion

        #region Constructor

        /// <summary>
        /// Returns an empty handle with no elements, set to explicit VR little endian; Load or the
        /// property setters fill it.
        /// </summary>
        public static RayDicomFile CreateHandle()
        {
            return new RayDicomFile();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Derived, not stored. Save writes this into (0002,0010), so an implicit file that is
        /// loaded and saved stays implicit.
        /// </summary>
        public string TransferSyntaxUID { get { return _isExplicit ? ExplicitVRLittleEndian : ImplicitVRLittleEndian; } }

        /// <summary>
        /// Each text property maps to one data-set element through the packed tag; for example,
        /// group 0x0010 and element 0x0020 give 0x00100020. Getters return an empty string for a
        /// missing element, and setters remove the element when given null.
        /// </summary>
        public string PatientID { get { return GetTagValue(0x0010, 0x0020); } set { SetTagValue(0x0010, 0x0020, value); } }
        public string PatientName { get { return GetTagValue(0x0010, 0x0010); } set { SetTagValue(0x0010, 0x0010, value); } }
        public string PatientSex { get { return GetTagValue(0x0010, 0x0040); } set { SetTagValue(0x0010, 0x0040, value); } }
        public string PatientBirthDate { get { return GetTagValue(0x0010, 0x0030); } set { SetTagValue(0x0010, 0x0030, value); } }
        public string StudyInstanceUID { get { return GetTagValue(0x0020, 0x000D); } set { SetTagValue(0x0020, 0x000D, value); } }
        public string StudyDate { get { return GetTagValue(0x0008, 0x0020); } set { SetTagValue(0x0008, 0x0020, value); } }
        public string StudyTime { get { return GetTagValue(0x0008, 0x0030); } set { SetTagValue(0x0008, 0x0030, value); } }
        public string StudyID { get { return GetTagValue(0x0020, 0x0010); } set { SetTagValue(0x0020, 0x0010, value); } }
        public string AccessionNumber { get { return GetTagValue(0x0008, 0x0050); } set { SetTagValue(0x0008, 0x0050, value); } }
        public string StudyDescription { get { return GetTagValue(0x0008, 0x1030); } set { SetTagValue(0x0008, 0x1030, value); } }
        public string SeriesInstanceUID { get { return GetTagValue(0x0020, 0x000E); } set { SetTagValue(0x0020, 0x000E, value); } }
        public string SeriesNumber { get { return GetTagValue(0x0020, 0x0011); } set { SetTagValue(0x0020, 0x0011, value); } }
        public string SeriesDate { get { return GetTagValue(0x0008, 0x0021); } set { SetTagValue(0x0008, 0x0021, value); } }
        public string SeriesDescription { get { return GetTagValue(0x0008, 0x103E); } set { SetTagValue(0x0008, 0x103E, value); } }
        public string Modality { get { return GetTagValue(0x0008, 0x0060); } set { SetTagValue(0x0008, 0x0060, value); } }
        public string SOPClassUID { get { return GetTagValue(0x0008, 0x0016); } set { SetTagValue(0x0008, 0x0016, value); } }
        public string SOPInstanceUID { get { return GetTagValue(0x0008, 0x0018); } set { SetTagValue(0x0008, 0x0018, value); } }
        public string InstanceNumber { get { return GetTagValue(0x0020, 0x0013); } set { SetTagValue(0x0020, 0x0013, value); } }
        public string BodyPartExamined { get { return GetTagValue(0x0018, 0x0015); } set { SetTagValue(0x0018, 0x0015, value); } }
        public string PhotometricInterpretation { get { return GetTagValue(0x0028, 0x0004); } set { SetTagValue(0x0028, 0x0004, value); } }

        /// <summary>
        /// Binary US values. The getter reads the first two bytes little endian and gives 0 when
        /// the element is missing or shorter than two bytes; the setter always replaces the element
        /// with VR US.
        /// </summary>
        public int Rows { get { return GetUShort(0x00280010); } set { SetUShort(0x00280010, value); } }
        public int Columns { get { return GetUShort(0x00280011); } set { SetUShort(0x00280011, value); } }
        /// <summary>
        /// A missing (0028,0002) yields 0 from GetUShort, which Math.Max turns into 1.
        /// </summary>
        public int SamplesPerPixel { get { return Math.Max(1, GetUShort(0x00280002)); } set { SetUShort(0x00280002, value); } }
        public int BitsAllocated { get { return GetUShort(0x00280100); } set { SetUShort(0x00280100, value); } }

        /// <summary>
        /// Bits stored; setting it also sets the high bit to one less.
        /// </summary>
        public int BitsStored
        {
            get { return GetUShort(0x00280101); }
            set
            {
                SetUShort(0x00280101, value);
                // Example: setting BitsStored to 12 writes 12 to (0028,0101) and 11 to
                // (0028,0102); 0 gives a high bit of 0, not -1.
                SetUShort(0x00280102, Math.Max(0, value - 1));
            }
        }

        /// <summary>
        /// 0 for unsigned, 1 for signed (two's complement) pixel values.
        /// </summary>
        public int PixelRepresentation { get { return GetUShort(0x00280103); } set { SetUShort(0x00280103, value); } }

        /// <summary>
        /// Window center (0028,1050); the first value when several are stored, 0 when none.
        /// </summary>
        public double WindowCenter { get { return GetDecimal(0x0028, 0x1050); } set { SetDecimal(0x0028, 0x1050, value); } }

        /// <summary>
        /// Window width (0028,1051); the first value when several are stored, 0 when none.
        /// </summary>
        public double WindowWidth { get { return GetDecimal(0x0028, 0x1051); } set { SetDecimal(0x0028, 0x1051, value); } }

        /// <summary>
        /// The raw pixel data (little endian samples), null when the file has none.
        /// </summary>
        public byte[] PixelData
        {
            // Returns the stored array itself, so changes to it alter what Save writes.
            get
            {
                DicomElement element;
                return _dataset.TryGetValue(PixelDataTag, out element) ? element.Value : null;
            }
            set
            {
                if (value == null)
                {
                    _dataset.Remove(PixelDataTag);
                    return;
                }
                // The VR follows BitsAllocated at the moment of the set, so set BitsAllocated
                // first. With 16 it becomes OW; with 8, or with an unset value (0), it becomes OB.
                // The given array is stored without a copy.
                _dataset[PixelDataTag] = new DicomElement { VR = BitsAllocated > 8 ? "OW" : "OB", Value = value };
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads a DICOM Part 10 file. False (and the handle left empty) when the file is missing, is not DICOM
        /// or uses a transfer syntax other than explicit or implicit VR little endian.
        /// </summary>
        public bool Load(string path)
        {
            // The handle is emptied and reset to explicit before any check, so no false return
            // below leaves elements from an earlier load.
            _meta.Clear();
            _dataset.Clear();
            _isExplicit = true;

            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return false;
                }

                byte[] bytes = File.ReadAllBytes(path);
                // A Part 10 file starts with a 128-byte preamble followed by the four ASCII bytes
                // DICM, so it needs at least 132 bytes.
                if (bytes.Length < 132 || Encoding.ASCII.GetString(bytes, 128, 4) != "DICM")
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("Not a DICOM file - {0}", path));
                    return false;
                }

                int pos = 132;
                // Reads meta elements while the next group number is 0002. The meta group is
                // always parsed as explicit VR little endian, whatever the data set uses. Its
                // (0002,0000) group length is kept here but rebuilt by Save.
                while (pos + 4 <= bytes.Length && BitConverter.ToUInt16(bytes, pos) == 0x0002)
                {
                    uint tag;
                    DicomElement element = ReadElement(bytes, ref pos, true, out tag);
                    _meta[tag] = element;
                }

                // At this point _dataset is empty, so GetString decodes with Latin-1 and trims the
                // zero padding. For example, the 17-character implicit UID stored with one NUL pad
                // byte compares equal to ImplicitVRLittleEndian. A missing element gives an empty
                // string and is rejected as unsupported.
                string syntax = GetString(_meta, 0x00020010);
                if (syntax == ImplicitVRLittleEndian)
                {
                    _isExplicit = false;
                }
                else if (syntax != ExplicitVRLittleEndian)
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("Transfer syntax {0} is not supported - {1}", syntax, path));
                    _meta.Clear();
                    return false;
                }

                // At least eight bytes are needed, the size of the smallest element header; a
                // shorter tail is ignored. ReadElement throws on an element that runs past the
                // end, and the catch turns that into a false return with both maps cleared.
                while (pos + 8 <= bytes.Length)
                {
                    uint tag;
                    DicomElement element = ReadElement(bytes, ref pos, _isExplicit, out tag);
                    // Group lengths outside the meta group are retired and would be wrong after an edit.
                    if ((tag & 0xFFFF) != 0)
                    {
                        _dataset[tag] = element;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Catches the truncated elements, unterminated sequences and encapsulated pixel
                // data that ReadElement and SkipSequence throw on.
                LogWriter.WriteException(ex);
                _meta.Clear();
                _dataset.Clear();
                return false;
            }
        }

        /// <summary>
        /// Writes the file (preamble, file meta group, data set) in the handle's transfer syntax, creating the folder.
        /// </summary>
        public bool Save(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                // GetFullPath resolves a relative path against the current directory, so
                // GetDirectoryName yields a folder that can be created.
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // (0002,0001) is filled with the bytes 00 01 only when the handle has none, so a
                // loaded file keeps its own value.
                if (!_meta.ContainsKey(0x00020001))
                {
                    _meta[0x00020001] = new DicomElement { VR = "OB", Value = new byte[] { 0, 1 } };
                }
                // The meta SOP class, SOP instance and transfer syntax are refreshed from the data
                // set and the handle on every save, so edits through the data-set properties carry
                // into the meta group.
                SetString(_meta, 0x00020002, SOPClassUID);
                SetString(_meta, 0x00020003, SOPInstanceUID);
                SetString(_meta, 0x00020010, TransferSyntaxUID);
                // An implementation class UID read from a loaded file is kept; only a handle
                // without one gets this program's.
                if (!_meta.ContainsKey(0x00020012))
                {
                    SetString(_meta, 0x00020012, ImplementationClassUID);
                }
                // The group length is removed so that the meta bytes serialised below exclude it;
                // its value must be the byte count of the meta elements that follow it.
                _meta.Remove(0x00020000);

                byte[] metaBytes;
                using (MemoryStream stream = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    foreach (KeyValuePair<uint, DicomElement> item in _meta)
                    {
                        WriteElement(writer, item.Key, item.Value, true);
                    }
                    writer.Flush();
                    // Example: if the other meta elements serialise to 190 bytes, (0002,0000) gets
                    // the value 190 and is itself written first, ahead of those 190 bytes.
                    metaBytes = stream.ToArray();
                }
                // Stays in _meta after the save; the next Save removes and recomputes it.
                _meta[0x00020000] = new DicomElement { VR = "UL", Value = BitConverter.GetBytes((uint)metaBytes.Length) };

                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // 128 zero bytes of preamble, then the marker that Load checks.
                    writer.Write(new byte[128]);
                    writer.Write(Encoding.ASCII.GetBytes("DICM"));
                    WriteElement(writer, 0x00020000, _meta[0x00020000], true);
                    writer.Write(metaBytes);
                    foreach (KeyValuePair<uint, DicomElement> item in _dataset)
                    {
                        // Data-set elements use the handle's own transfer syntax, matching the
                        // (0002,0010) written above.
                        WriteElement(writer, item.Key, item.Value, _isExplicit);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// The text of a data set element, without padding; empty when the element is missing.
        /// </summary>
        public string GetTagValue(ushort group, ushort element)
        {
            try
            {
                // Packs group and element into the dictionary key; for example, (0008,0060)
                // becomes 0x00080060.
                return GetString(_dataset, ((uint)group << 16) | element);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets the text of a data set element (null removes it). Text outside ASCII switches the file to UTF-8
        /// (ISO_IR 192).
        /// </summary>
        private void SetTagValue(ushort group, ushort element, string value)
        {
            try
            {
                uint tag = ((uint)group << 16) | element;
                if (value == null)
                {
                    _dataset.Remove(tag);
                    return;
                }

                // The character set must be set before the value is encoded, because SetString
                // encodes with TextEncoding, which reads (0008,0005) at that moment. Example: a
                // name containing 'ü' first writes ISO_IR 192, replacing any earlier character
                // set, and 'ü' is then stored as two UTF-8 bytes. Pure ASCII text leaves
                // (0008,0005) as it is.
                foreach (char c in value)
                {
                    if (c > 127)
                    {
                        SetString(_dataset, 0x00080005, "ISO_IR 192");
                        break;
                    }
                }
                SetString(_dataset, tag, value);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion

        #region Internal

        private Encoding TextEncoding
        {
            get
            {
                DicomElement element;
                // Only the UTF-8 term is recognised; any other or missing character set decodes
                // and encodes as code page 28591 (ISO-8859-1).
                if (_dataset.TryGetValue(0x00080005, out element) && Encoding.ASCII.GetString(element.Value).Contains("ISO_IR 192"))
                {
                    return Encoding.UTF8;
                }
                return Encoding.GetEncoding(28591);
            }
        }

        /// <summary>
        /// VRs whose explicit encoding has two reserved bytes and a four-byte length; every other
        /// VR uses a two-byte length. ReadElement and WriteElement both rely on this list, so
        /// reading and writing stay symmetric.
        /// </summary>
        private static bool IsLongVR(string vr)
        {
            return vr == "OB" || vr == "OW" || vr == "OF" || vr == "OD" || vr == "OL" || vr == "OV" || vr == "SQ" || vr == "UT" || vr == "UN" || vr == "UC" || vr == "UR" || vr == "SV" || vr == "UV";
        }

        /// <summary>
        /// Unknown tags get UN; SetString replaces UN with LO when it creates a text element.
        /// </summary>
        private static string LookupVR(uint tag)
        {
            string vr;
            return KnownVR.TryGetValue(tag, out vr) ? vr : "UN";
        }

        private DicomElement ReadElement(byte[] bytes, ref int pos, bool isExplicit, out uint tag)
        {
            // Group and element are each little-endian 16-bit values; for example, the bytes 10 00
            // 20 00 give the key 0x00100020.
            tag = ((uint)BitConverter.ToUInt16(bytes, pos) << 16) | BitConverter.ToUInt16(bytes, pos + 2);
            pos += 4;

            DicomElement element = new DicomElement();
            uint length;
            if (isExplicit)
            {
                element.VR = Encoding.ASCII.GetString(bytes, pos, 2);
                pos += 2;
                if (IsLongVR(element.VR))
                {
                    // Long form: the two VR bytes are already consumed, the two reserved bytes are
                    // skipped by reading at pos + 2, and a four-byte length follows, six bytes in
                    // all after the VR.
                    length = BitConverter.ToUInt32(bytes, pos + 2);
                    pos += 6;
                }
                else
                {
                    length = BitConverter.ToUInt16(bytes, pos);
                    pos += 2;
                }
            }
            else
            {
                // Implicit VR has no VR on disk, so the tag table supplies it, and the length is
                // always four bytes.
                element.VR = LookupVR(tag);
                length = BitConverter.ToUInt32(bytes, pos);
                pos += 4;
            }

            // An undefined length is 0xFFFFFFFF. It is handled only for sequences, because pixel
            // data with this length is encapsulated and throws.
            if (length == 0xFFFFFFFF)
            {
                if (tag == PixelDataTag)
                {
                    throw new NotSupportedException("Encapsulated (compressed) pixel data is not supported.");
                }
                // A sequence of undefined length: kept as its raw bytes up to and including the delimiter.
                int start = pos;
                // A UN element of undefined length holds implicit VR content, so its items are
                // parsed as implicit even in an explicit file.
                pos = SkipSequence(bytes, pos, isExplicit && element.VR != "UN");
                element.UndefinedLength = true;
                if (!isExplicit)
                {
                    // With no VR on disk, an undefined-length element of an implicit file is
                    // recorded as SQ.
                    element.VR = "SQ";
                }
                // Copies the bytes from after the header to the end of the sequence delimiter, so
                // WriteElement can reproduce the sequence exactly without parsing its items again.
                element.Value = new byte[pos - start];
                Array.Copy(bytes, start, element.Value, 0, element.Value.Length);
                return element;
            }

            // The sum is computed as long (int plus uint), so a huge length cannot wrap around and
            // pass this check.
            if (pos + length > bytes.Length)
            {
                throw new InvalidDataException(string.Format("Element ({0:X8}) runs past the end of the file.", tag));
            }
            element.Value = new byte[length];
            Array.Copy(bytes, pos, element.Value, 0, (int)length);
            pos += (int)length;
            return element;
        }

        // Moves past the items of an undefined-length sequence and its delimiter; returns the position after it.
        private int SkipSequence(byte[] bytes, int pos, bool isExplicit)
        {
            // Only item headers (FFFE,E000) and the sequence delimiter (FFFE,E0DD) are accepted at
            // this level; anything else throws. These headers carry no VR in either transfer
            // syntax, so a fixed eight-byte header is read.
            while (pos + 8 <= bytes.Length)
            {
                ushort group = BitConverter.ToUInt16(bytes, pos);
                ushort element = BitConverter.ToUInt16(bytes, pos + 2);
                uint length = BitConverter.ToUInt32(bytes, pos + 4);
                pos += 8;

                if (group == 0xFFFE && element == 0xE0DD)
                {
                    return pos;
                }
                if (group != 0xFFFE || element != 0xE000)
                {
                    throw new InvalidDataException("Sequence item expected.");
                }

                // A defined-length item is skipped by its length without looking inside.
                if (length != 0xFFFFFFFF)
                {
                    pos += (int)length;
                    continue;
                }

                // An item of undefined length: its elements are read until the item delimiter.
                while (pos + 8 <= bytes.Length)
                {
                    // The item delimiter (FFFE,E00D) ends the item. Other elements are read with
                    // ReadElement, which recurses into nested undefined-length sequences through
                    // this method.
                    if (BitConverter.ToUInt16(bytes, pos) == 0xFFFE && BitConverter.ToUInt16(bytes, pos + 2) == 0xE00D)
                    {
                        pos += 8;
                        break;
                    }
                    uint tag;
                    ReadElement(bytes, ref pos, isExplicit, out tag);
                }
            }
            // Reached when the data ends before (FFFE,E0DD); the catch in Load turns this into a
            // false return.
            throw new InvalidDataException("Sequence without delimiter.");
        }

        private static void WriteElement(BinaryWriter writer, uint tag, DicomElement element, bool isExplicit)
        {
            writer.Write((ushort)(tag >> 16));
            writer.Write((ushort)(tag & 0xFFFF));
            string vr = element.VR;
            byte[] value = element.Value;
            // Odd values are padded to an even length in a local copy; Array.Resize allocates a
            // new array, so element.Value is unchanged. Example: the CS value "ABC" (3 bytes) is
            // written as "ABC " with length 4. A UI value of odd length gets a trailing zero byte,
            // because UI is not in TextVRs. Undefined-length values are written as stored.
            if (!element.UndefinedLength && value.Length % 2 == 1)
            {
                Array.Resize(ref value, value.Length + 1);
                value[value.Length - 1] = TextVRs.Contains(vr) ? (byte)' ' : (byte)0;
            }
            // 0xFFFFFFFF marks an undefined length; the stored raw bytes already end with the
            // sequence delimiter.
            uint length = element.UndefinedLength ? 0xFFFFFFFF : (uint)value.Length;

            if (isExplicit)
            {
                writer.Write(Encoding.ASCII.GetBytes(vr));
                if (IsLongVR(vr))
                {
                    // Two reserved zero bytes, then the four-byte length, mirroring ReadElement.
                    writer.Write((ushort)0);
                    writer.Write(length);
                }
                else
                {
                    writer.Write((ushort)length);
                }
            }
            else
            {
                writer.Write(length);
            }
            writer.Write(value);
        }

        private string GetString(SortedDictionary<uint, DicomElement> elements, uint tag)
        {
            DicomElement element;
            if (!elements.TryGetValue(tag, out element) || element.Value == null)
            {
                return string.Empty;
            }
            // Removes trailing NUL and space padding and leading spaces. Backslash-separated
            // multiple values come back as one string. Example: the bytes "M " give "M".
            return TextEncoding.GetString(element.Value).TrimEnd('\0', ' ').TrimStart(' ');
        }

        private void SetString(SortedDictionary<uint, DicomElement> elements, uint tag, string value)
        {
            DicomElement old;
            // An existing element keeps its VR unless that VR is UN; otherwise the tag table
            // decides, and a tag unknown there becomes LO.
            string vr = elements.TryGetValue(tag, out old) && old.VR != "UN" ? old.VR : LookupVR(tag);
            if (vr == "UN")
            {
                vr = "LO";
            }

            // UIDs are always encoded as ASCII. Other text follows the current character set, so
            // the bytes depend on (0008,0005) at call time.
            byte[] bytes = (vr == "UI" ? Encoding.ASCII : TextEncoding).GetBytes(value ?? string.Empty);
            elements[tag] = new DicomElement { VR = vr, Value = bytes };
        }

        private int GetUShort(uint tag)
        {
            DicomElement element;
            if (_dataset.TryGetValue(tag, out element) && element.Value != null && element.Value.Length >= 2)
            {
                return BitConverter.ToUInt16(element.Value, 0);
            }
            return 0;
        }

        private void SetUShort(uint tag, int value)
        {
            // The int is cast to ushort and stored as two little-endian bytes.
            _dataset[tag] = new DicomElement { VR = "US", Value = BitConverter.GetBytes((ushort)value) };
        }

        private double GetDecimal(ushort group, ushort element)
        {
            // Only the first of the backslash-separated values is parsed, with the invariant
            // culture; for example, "40\80" gives 40. Missing or unparsable text gives 0.
            string text = GetTagValue(group, element).Split('\\')[0].Trim();
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private void SetDecimal(ushort group, ushort element, double value)
        {
            // Formats with at most six decimals, trailing zeros dropped, in the invariant culture
            // (40.25 gives "40.25"). Text over 16 characters is cut to its first 16, so an
            // 18-character result loses its last two characters.
            string text = value.ToString("0.######", CultureInfo.InvariantCulture);
            SetTagValue(group, element, text.Length > 16 ? text.Substring(0, 16) : text);
        }

        #endregion
    }
}
