/*
 * Holds one chunk tree under a root group and moves it to and from disk in the binary chunk
 * format, optionally gzip-compressed through a temporary file, or writes it as XML. Group-building
 * calls are passed to the root, which tracks the currently open group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
                                                
namespace CSerializer
{
    public class CRasterFile
    {
        /// <summary>
        /// Replaced by the group read from a file, so after Read its name is whatever the file
        /// stored.
        /// </summary>
        CRasterFileChunkGroup root = new CRasterFileChunkGroup("ROOT");

        public CRasterFile()
        {
            this.Initialize();
        }

        public CRasterFileChunkGroup Root { get { return root; } }

        public void Initialize()
        {
            root.Clear();
        }

        public CRasterFileChunkGroup BeginGroup(string _name, bool _alwaysCreate = true)
        {
            return root.BeginGroup(_name, _alwaysCreate);
        }

        public void EndGroup()
        {
            root.EndGroup();
        }

        public CRasterFileChunkToken AddToken(string _name, object _data)
        {
            return root.AddToken(_name, _data);
        }

        /// <summary>
        /// Clears the tree first, so a missing file, or a file whose first chunk is not a group,
        /// leaves an empty root.
        /// </summary>
        public void Read(string fname)
        {
            Initialize();
            if (!File.Exists(fname))
                return;
            BinaryReader br = new BinaryReader(new FileStream(fname, FileMode.Open, FileAccess.Read));
            CRasterFileChunk chunk = CRasterFileChunk.ReadNext(br);
            if (chunk is CRasterFileChunkGroup)
                root = chunk as CRasterFileChunkGroup;
            br.Close();
        }

        public void ReadCompressed(string fname)
        {
            // The temporary file is the target name with .temp appended; File.Create replaces any
            // existing file of that name, and it is deleted after reading.
            string tempname = fname + ".temp";
            Decompress(fname, tempname);
            this.Read(tempname);
            File.Delete(tempname);
        }

        public void Write(string fname)
        {            
            // FileMode.Create truncates an existing file before writing.
            BinaryWriter bw = new BinaryWriter(new FileStream(fname, FileMode.Create, FileAccess.Write));
            this.Root.Write(bw);

            bw.Close();
        }

        public void WriteCompressed(string fname)
        {
            string tempname = fname + ".temp";
            Write(tempname);
            Compress(tempname, fname);
            File.Delete(tempname);
        }

        public void WriteXML(string fname)
        {
            XmlWriter writer = XmlWriter.Create(fname);
            writer.WriteStartDocument();
            this.Root.WriteXML(writer);
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
        }

        static public void Compress(string fileToCompress, string compressedFile)
        {
            using (FileStream originalStream = File.OpenRead(fileToCompress))
            {
                using (FileStream compressedFileStream = File.Create(compressedFile))
                {
                    // The nested using blocks dispose the GZipStream before the file stream, so
                    // the gzip trailer is written before the file closes.
                    using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                    {
                        originalStream.CopyTo(compressionStream);
                    }
                }
            }
        }

        static public void Decompress(string fileToDecompress, string decompressedFile)
        {
            using (FileStream originalFileStream = File.OpenRead(fileToDecompress))
            {
                using (FileStream decompressedFileStream = File.Create(decompressedFile))
                {
                    using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                    {
                        decompressionStream.CopyTo(decompressedFileStream);
                    }
                }
            }
        }
    }
}
