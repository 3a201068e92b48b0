/*
 * Builds one table of file entries from every .db archive in a game folder and its patches
 * subfolder, then reads single files back on demand. The constructor reads archives in sorted name
 * order, the folder itself first. ReadArchive finds each archive's header chunk, decodes it with
 * Decrypt and LzHuf when it is marked as coded, and parses it into entries keyed by name without
 * regard to case. OpenRead reopens the entry's own archive, reads its bytes at the stored offset,
 * and returns them either as they are or after LZO decompression through the native liblzo2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Stalker_Mod_Manager
{
    /// <summary>
    /// The files of a game folder's .db archives. Archives in the patches folder come after the
    /// folder's own ones, and an entry in a later archive stands in for one of the same name.
    /// </summary>
    public class StalkerDB
    {
        /// <summary>
        /// The order must match the edition combo in StalkerExtractor2, which casts its index.
        /// </summary>
        public enum Type { CS, SoC_en, SoC_ru }

        /// <summary>
        /// Where one file's data lies: its archive, its offset, the stored size and the size once
        /// decompressed. Equal sizes mean the data is stored as is.
        /// </summary>
        private struct Entry
        {
            public string Archive;
            public uint SizeReal, SizeCompressed, Offset;
        }

        /// <summary>
        /// Keys compare without regard to case, so a patch entry written in another case still
        /// replaces the base one, and OpenRead lookups ignore case too.
        /// </summary>
        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds each name once, in the order it was first seen, while entries always ends up with
        /// the last archive's data.
        /// </summary>
        private readonly List<string> names = new List<string>();

        public StalkerDB(string folder, Type type)
        {
            var archives = new List<string>();
            foreach (var dir in new[] { folder, Path.Combine(folder, "patches") })
            {
                // GetFiles throws DirectoryNotFoundException when the patches subfolder does not
                // exist. The pattern also matches names with text after .db.
                var files = Directory.GetFiles(dir, "*.db*");
                // Ordinal sorting fixes the load order, and so which archive's entry wins.
                Array.Sort(files, StringComparer.Ordinal);
                archives.AddRange(files);
            }
            foreach (var archive in archives)
                ReadArchive(archive, type);
        }

        public IEnumerable<string> GetFiles()
        {
            return names;
        }

        public Stream OpenRead(string name)
        {
            Entry entry;
            if (!entries.TryGetValue(name, out entry))
                throw new FileNotFoundException("The archives hold no file '" + name + "'.", name);
            byte[] data;
            using (var reader = new BinaryReader(File.OpenRead(entry.Archive)))
            {
                reader.BaseStream.Position = entry.Offset;
                // ReadBytes returns a shorter array when the file ends early, and the check below
                // turns that into an error.
                data = reader.ReadBytes((int)entry.SizeCompressed);
            }
            if (data.Length != entry.SizeCompressed)
                throw new EndOfStreamException("The data of '" + name + "' is cut short.");
            if (entry.SizeReal == entry.SizeCompressed)
                return new MemoryStream(data, false);
            var real = new byte[entry.SizeReal];
            var size = new UIntPtr(entry.SizeReal);
            // The call returns 0 on success and writes the length it produced back through size.
            // That length must also equal SizeReal.
            if (lzo1x_decompress_safe(data, new UIntPtr(entry.SizeCompressed), real, ref size, IntPtr.Zero) != 0 || size.ToUInt64() != entry.SizeReal)
                throw new InvalidDataException("The data of '" + name + "' is not valid LZO.");
            return new MemoryStream(real, false);
        }

        [DllImport("liblzo2.so.2")]
        private static extern int lzo1x_decompress_safe(byte[] src, UIntPtr srcLength, byte[] dst, ref UIntPtr dstLength, IntPtr workMemory);

        private void ReadArchive(string archive, Type type)
        {
            byte[] header = null;
            using (var reader = new BinaryReader(File.OpenRead(archive)))
            {
                // The archive is a run of chunks, each an 8-byte id and size followed by size
                // bytes. Reading stops at the first header chunk or when fewer than 8 bytes
                // remain.
                while (header == null && reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    uint id = reader.ReadUInt32();
                    uint size = reader.ReadUInt32();
                    // The low 31 bits of id name the chunk type, 1 being the header. The high bit
                    // marks a header that must go through Decrypt and LzHuf, with the archive
                    // length as the bound on its decoded size.
                    if ((id & 0x7FFFFFFF) != 1)
                        reader.BaseStream.Seek(size, SeekOrigin.Current);
                    else if ((id & 0x80000000) == 0)
                        header = reader.ReadBytes((int)size);
                    else
                        header = LzHuf.Decode(Decrypt(reader.ReadBytes((int)size), type), reader.BaseStream.Length);
                }
            }
            if (header == null)
                throw new InvalidDataException("The archive '" + archive + "' has no header.");

            // Names are stored in the Windows Cyrillic code page 1251.
            var encoding = Encoding.GetEncoding(1251);
            for (int pos = 0; pos < header.Length; )
            {
                // A record is a 2-byte length L counting the bytes after it, the real size at +2,
                // the compressed size at +6, four unused bytes, the name from +14, and the offset
                // in the last four bytes. A 5-byte name gives L = 21, the offset at +19 and the
                // next record at +23.
                int length = BitConverter.ToUInt16(header, pos);
                var entry = new Entry {
                    Archive = archive,
                    SizeReal = BitConverter.ToUInt32(header, pos + 2),
                    SizeCompressed = BitConverter.ToUInt32(header, pos + 6),
                    Offset = BitConverter.ToUInt32(header, pos + length - 2)
                };
                string name = encoding.GetString(header, pos + 14, length - 16);
                pos += length + 2;
                // Names ending in a backslash are folders and get no entry.
                if (name.EndsWith("\\"))
                    continue;
                if (!entries.ContainsKey(name))
                    names.Add(name);
                entries[name] = entry;
            }
        }

        /// <summary>
        /// The SoC editions encrypt the compressed header: a byte substitution keyed by a table
        /// seed and rounds, then a stream of draws from a stream seed.
        /// </summary>
        private static byte[] Decrypt(byte[] data, Type type)
        {
            // CS headers pass through unchanged.
            if (type == Type.CS)
                return data;
            int rounds = type == Type.SoC_en ? 1024 : 2048;
            uint seed = type == Type.SoC_en ? 6011979u : 20091958u;
            // draw advances seed by one linear congruential step and returns its top byte. The
            // closure captures seed, so the reassignment below restarts the same generator.
            Func<byte> draw = () => (byte)((seed = seed * 0x08088405 + 1) >> 24);

            var table = new byte[256];
            for (int i = 0; i < 256; i++)
                table[i] = (byte)i;
            // Each round swaps two different slots picked by draws, which builds a byte
            // permutation.
            for (int i = 0; i < rounds; i++)
            {
                byte j = draw(), k = draw();
                while (k == j)
                    k = draw();
                byte t = table[j]; table[j] = table[k]; table[k] = t;
            }
            // The inverse maps each substituted byte back to its original value.
            var inverse = new byte[256];
            for (int i = 0; i < 256; i++)
                inverse[table[i]] = (byte)i;

            // The generator restarts from a second seed for the XOR stream. Each data byte is
            // XORed with the next draw and then mapped through the inverse.
            seed = type == Type.SoC_en ? 24031979u : 20031955u;
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                result[i] = inverse[data[i] ^ draw()];
            return result;
        }
    }
}
