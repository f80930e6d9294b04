/*
 * Maps value types to one-byte type codes and to functions that write and read them. The static
 * constructor registers twelve primitive and string types, filling a lookup by type for writing
 * and one by code for reading. Write finds the entry by the value's runtime type, or by its
 * element type for an array, and writes either the code and value or an array header and its
 * elements; ReadChunk reads the code back and dispatches through the code table. Values whose type
 * has no entry are written as code 0 and read back as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CSerializer
{
    public class CRasterFileChunkType
    {

        /// <summary>
        /// Keyed by exact runtime type, so an enum or a derived type does not match another type's
        /// entry.
        /// </summary>
        static public Dictionary<Type, CRasterFileChunkType> TYPELOOKUP = new Dictionary<Type, CRasterFileChunkType>(); 
        /// <summary>
        /// Indexed by code byte; code 0 and any unregistered code stay null.
        /// </summary>
        static CRasterFileChunkType[] BYTELOOKUP = new CRasterFileChunkType[256];

        public DWrite WriterFunction;
        public DRead ReadFunction;

        public Type Type;
        public Byte Code;

        /// <summary>
        /// True only for a constructed List&lt;T&gt;; arrays and other collections give false.
        /// </summary>
        static public bool IsList(object o)
        {
            if (o == null)
                return false;
            Type type = o.GetType();
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>
        /// For an array the element type decides the entry, so int[,] maps to Int32 while a jagged
        /// int[][] maps to nothing.
        /// </summary>
        static public CRasterFileChunkType GetChunkType(object o)
        {
            if (o == null)
                return null;
            Type type = o.GetType();
            if (type.IsArray)
                type = type.GetElementType();
            CRasterFileChunkType crft;
            if (TYPELOOKUP.TryGetValue(type, out crft))
                return crft;
            return null;
        }

        static public object ReadChunk(BinaryReader r)
        {
            Byte code = r.ReadByte();
            CRASTERFILETYPES ftype = (CRASTERFILETYPES)code;

            // Array layout: element code, Int32 rank, one Int32 length per dimension, then the
            // elements with the last index changing fastest.
            if (ftype == CRASTERFILETYPES.ARRAY)
            {
                Byte type = r.ReadByte();
                ftype = (CRASTERFILETYPES)type;
                int rank = r.ReadInt32();
                // Rejects ranks below 1 and any rank whose list of lengths could not fit in the
                // bytes left.
                if (rank < 1 || (long)rank * sizeof(int) > RemainingBytes(r))
                    throw new InvalidDataException("Invalid array rank in file.");
                int[] lengths = new int[rank];
                int[] index = new int[rank];
                long total = 1;
                long remaining = RemainingBytes(r);
                for (int i = 0; i < rank; i++)
                {
                    index[i] = 0;
                    lengths[i] = r.ReadInt32();
                    if (lengths[i] < 0)
                        throw new InvalidDataException("Invalid array length in file.");
                    // Capping at remaining + 1 keeps the product from overflowing while still
                    // exceeding the limit. With 5000 bytes left before two lengths of 1000, total
                    // becomes 1000, then min(1000000, 5001) = 5001, which is more than the 4992
                    // bytes left after the lengths, so the read throws.
                    total = Math.Min(total * lengths[i], remaining + 1);
                }
                // every element occupies at least one byte in the file
                if (total > RemainingBytes(r))
                    throw new InvalidDataException("Array size exceeds file data.");
                // An unknown element code returns null after the array header has been consumed.
                CRasterFileChunkType crft = BYTELOOKUP[(int)type];
                if (crft == null)
                    return null;
                // Ranks 1 to 3 are filled by their own loops below. A higher rank is filled by a
                // general loop over all indices in the same order.
                Array arr = Array.CreateInstance(crft.Type, lengths);

                if (rank == 1)
                {
                    index[0] = 0;
                    while (index[0] < lengths[0])
                    {
                        arr.SetValue(crft.ReadFunction(r), index);
                        index[0]++;
                    }
                }
                else if(rank == 2)
                {
                    index[0] = 0;
                    while(index[0] < lengths[0])
                    {
                        index[1] = 0;
                        while(index[1] < lengths[1])
                        {
                            arr.SetValue(crft.ReadFunction(r), index);
                            index[1]++;
                        }
                        index[0]++;
                    }
                }
                else if (rank == 3)
                {
                    index[0] = 0;
                    while (index[0] < lengths[0])
                    {
                        index[1] = 0;
                        while (index[1] < lengths[1])
                        {
                            index[2] = 0;
                            while (index[2] < lengths[2])
                            {
                                arr.SetValue(crft.ReadFunction(r), index);
                                index[2]++;
                            }
                            index[1]++;
                        }
                        index[0]++;
                    }
                }
                else if (total > 0)
                {
                    while (true)
                    {
                        arr.SetValue(crft.ReadFunction(r), index);
                        int d = rank - 1;
                        // Steps the index like an odometer: bump the last dimension, and on
                        // reaching its length reset it and carry into the one before. With lengths
                        // {2,1,1,2}, index {0,0,0,1} becomes {1,0,0,0}; after {1,0,0,1} the carry
                        // runs past dimension 0, d becomes -1 and the loop ends.
                        while (d >= 0 && ++index[d] == lengths[d])
                        {
                            index[d] = 0;
                            d--;
                        }
                        if (d < 0)
                            break;
                    }
                }

                return arr;
            }
            else
            {
                CRasterFileChunkType crft = BYTELOOKUP[(int)code];
                if (crft == null)
                    return null;
                return crft.ReadFunction(r);
            }
        }
        static long RemainingBytes(BinaryReader r)
        {
            Stream s = r.BaseStream;
            // For a stream without a length the limit is long.MaxValue - 1, so adding 1 to it, as
            // the length check does, cannot overflow.
            if (!s.CanSeek)
                return long.MaxValue - 1;
            return Math.Max(0L, s.Length - s.Position);
        }

        static public void Write(BinaryWriter w, object _data)
        {
            CRasterFileChunkType cft = CRasterFileChunkType.GetChunkType(_data);
            if (cft == null)
            {
                // Null and unregistered types write only code 0, which reads back as null.
                w.Write((Byte)0);
                return;
            }
            cft.WriteChunk(w, _data);
        }

        /// <summary>
        /// Each writer unboxes with a cast, which succeeds because the entry was found by the
        /// value's exact type.
        /// </summary>
        static DWrite WBYTE = (BinaryWriter b, object o) => b.Write((sbyte)o);
        static DRead RBYTE = (BinaryReader r) => r.ReadSByte();

        static DWrite WSHORT = (BinaryWriter b, object o) => b.Write((Int16)o);
        static DRead RSHORT = (BinaryReader r) => r.ReadInt16();

        static DWrite WINT = (BinaryWriter b, object o) => b.Write((Int32)o);
        static DRead RINT = (BinaryReader r) => r.ReadInt32();

        static DWrite WLONG = (BinaryWriter b, object o) => b.Write((Int64)o);
        static DRead RLONG = (BinaryReader r) => r.ReadInt64();

        static DWrite WUBYTE = (BinaryWriter b, object o) => b.Write((Byte)o);
        static DRead RUBYTE = (BinaryReader r) => r.ReadByte();

        static DWrite WUSHORT = (BinaryWriter b, object o) => b.Write((UInt16)o);
        static DRead RUSHORT = (BinaryReader r) => r.ReadUInt16();

        static DWrite WUINT = (BinaryWriter b, object o) => b.Write((UInt32)o);
        static DRead RUINT = (BinaryReader r) => r.ReadUInt32();

        static DWrite WULONG = (BinaryWriter b, object o) => b.Write((UInt64)o);
        static DRead RULONG = (BinaryReader r) => r.ReadUInt64();

        /// <summary>
        /// A null string inside a string array is written as empty, so it reads back as an empty
        /// string.
        /// </summary>
        static DWrite WSTRING = (BinaryWriter b, object o) => b.Write((String)o ?? String.Empty);
        static DRead RSTRING = (BinaryReader r) => r.ReadString();

        static DWrite WDOUBLE = (BinaryWriter b, object o) => b.Write((Double)o);
        static DRead RDOUBLE = (BinaryReader r) => r.ReadDouble();

        static DWrite WFLOAT = (BinaryWriter b, object o) => b.Write((Single)o);
        static DRead RFLOAT = (BinaryReader r) => r.ReadSingle();

        static DWrite WBOOL = (BinaryWriter b, object o) => b.Write((bool)o);
        static DRead RBOOL = (BinaryReader r) => r.ReadBoolean();

        public delegate object DRead(BinaryReader r);
        public delegate void DWrite(BinaryWriter w, object o);

        public CRasterFileChunkType(Type _type, Byte _code, DWrite _w, DRead _r)
        {
            this.Type = _type;
            this.Code = _code;

            this.WriterFunction = _w;
            this.ReadFunction = _r;

            // Registers itself in both tables; a later registration with the same type or code
            // replaces the earlier one.
            TYPELOOKUP[this.Type] = this;
            BYTELOOKUP[_code] = this;
        }

        /// <summary>
        /// Static field initializers, the delegates included, run before this body, so every
        /// delegate passed here is already set.
        /// </summary>
        static CRasterFileChunkType()
        {            
            new CRasterFileChunkType(typeof(SByte), (Byte)2, WBYTE, RBYTE);
            new CRasterFileChunkType(typeof(Int16), (Byte)3, WSHORT, RSHORT);
            new CRasterFileChunkType(typeof(Int32), (Byte)4, WINT, RINT);
            new CRasterFileChunkType(typeof(Int64), (Byte)5, WLONG, RLONG);
            new CRasterFileChunkType(typeof(Byte), (Byte)6, WUBYTE, RUBYTE);
            new CRasterFileChunkType(typeof(UInt16), (Byte)7, WUSHORT, RUSHORT);
            new CRasterFileChunkType(typeof(UInt32), (Byte)8, WUINT, RUINT);
            new CRasterFileChunkType(typeof(UInt64), (Byte)9, WULONG, RULONG);
            new CRasterFileChunkType(typeof(string), (Byte)10, WSTRING, RSTRING);
            new CRasterFileChunkType(typeof(Double), (Byte)11, WDOUBLE, RDOUBLE);
            new CRasterFileChunkType(typeof(Single), (Byte)12, WFLOAT, RFLOAT);
            new CRasterFileChunkType(typeof(bool), (Byte)13, WBOOL, RBOOL);
        }

        public virtual void WriteChunk(BinaryWriter w, object o)
        {
            if (o == null)
            {
                w.Write((byte)0);
                return;
            }
            Type type = o.GetType();
            if (type.IsArray)
            {
                w.Write((byte)CRASTERFILETYPES.ARRAY);
                w.Write(Code);

                int rank = type.GetArrayRank();
                w.Write(rank);

                Array arr = o as Array;
                int length;
                for (int i = 0; i < rank; i++)
                {
                    length = arr.GetLength(i);
                    w.Write(length);
                }
                // foreach over a multidimensional array yields elements with the last index
                // fastest, the same order ReadChunk fills them.
                foreach (object item in arr)
                {
                    WriterFunction(w, item);
                }
            }
            else
            {
                // A non-array value is the code byte followed by the value alone.
                w.Write(Code);

                WriterFunction(w, o);
            }
        }

        public virtual void WriteXML(XmlWriter w)
        {

        }
    }
}
