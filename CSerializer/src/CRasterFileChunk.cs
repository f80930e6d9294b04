/*
 * Defines the chunk tree and its binary form. A group is written as the start code, a flags byte,
 * its name, an Int32 child count, each child and the end code; a token is a zero code, a flags
 * byte, its name and a typed value written by CRasterFileChunkType. ReadNext reads one code byte
 * and picks the chunk kind, and that chunk's Read, run from the base constructor, consumes the
 * rest of its record, recursing through ReadNext for group children. Groups answer lookups by name
 * and dotted path and keep a cursor of open groups for BeginGroup, EndGroup and the Add methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

namespace CSerializer
{
    /// <summary>
    /// Leading code bytes of group records; a token's code is 0, which this enum does not name.
    /// </summary>
    public enum CRASTERFILECHUNKCODE : ushort
    {
        GROUPSTART = 1,
        GROUPEND = 2,
    }
    public class CRasterFileChunk
    {
        public String Name;

        public CRasterFileChunk(string _name)
        {
            this.Name = _name;
        }

        /// <summary>
        /// Read is virtual and runs here, before the derived constructor body; Children is already
        /// set because C# runs derived field initializers before the base constructor.
        /// </summary>
        public CRasterFileChunk(BinaryReader r)
        {
            Read(r);
        }

        /// <summary>
        /// only used when saving chunk to disk.
        /// </summary>
        public virtual CRASTERFILEFLAGS DataFlags
        {
            get
            {
                return CRASTERFILEFLAGS.REGULAR;
            }
        }
        public virtual void Write(BinaryWriter w)
        {

        }

        public virtual void WriteXML(XmlWriter w)
        {

        }

        public virtual void Read(BinaryReader r)
        {

        }

        /// <summary>
        /// Returns null at end of stream, on the group end code and on any unknown code; a group's
        /// Read treats each of these as the end of its children.
        /// </summary>
        static public CRasterFileChunk ReadNext(BinaryReader r)
        {
            int b = r.BaseStream.ReadByte();
            if (b < 0)
                return null;
            CRASTERFILECHUNKCODE code = (CRASTERFILECHUNKCODE)((byte)b);
            if (code == CRASTERFILECHUNKCODE.GROUPEND)
            {
                return null;
            }
            else if (code == CRASTERFILECHUNKCODE.GROUPSTART)
            {
                // Deep nesting throws InsufficientExecutionStackException here instead of
                // overflowing the stack during the recursive read.
                RuntimeHelpers.EnsureSufficientExecutionStack();
                return new CRasterFileChunkGroup(r);
            }
            else if ((byte)code == 0)
                return new CRasterFileChunkToken(r);

            return null;
        }

        public virtual CRasterFileChunk GetChunkByName(string _name)
        {
            return null;
        }

        /// <summary>
        /// Walks dot-separated names from this chunk, so "A.B.x" finds token x in group B inside
        /// group A; a name that contains a dot cannot be reached this way.
        /// </summary>
        public virtual CRasterFileChunk GetChunkByPath(string _path)
        {
            string[] names = _path.Split('.');
            if (names == null || names.Length == 0)
                return null;
            CRasterFileChunk chunk = this;
            for (int i = 0; i < names.Length; i++)
            {
                chunk = chunk.GetChunkByName(names[i]);
                if (chunk == null)
                    return null;
            }
            return chunk;
        }

        /// <summary>
        /// Returns true whenever the chunk exists, even if its data is null and _data becomes
        /// default.
        /// </summary>
        public virtual bool GetDataByPath<T>(string _path, ref T _data)
        {
            CRasterFileChunk chunk = GetChunkByPath(_path);
            if (chunk == null)
                return false;
            _data = chunk.GetData<T>();
            return true;
        }

        public virtual T GetDataByPath<T>(string _path)
        {
            CRasterFileChunk chunk = GetChunkByPath(_path);
            if (chunk == null)
                return default(T);
            return chunk.GetData<T>();
        }

        public virtual bool GetDataByName<T>(string _name, ref T _data)
        {
            CRasterFileChunk chunk = GetChunkByName(_name);
            if (chunk == null)
                return false;
            _data = chunk.GetData<T>();
            return true;
        }

        public virtual T GetDataByName<T>(string _name)
        {
            CRasterFileChunk chunk = GetChunkByName(_name);
            if (chunk == null)
                return default(T);
            return chunk.GetData<T>();
        }

        public virtual object GetDataByName(string _name)
        {
            CRasterFileChunk chunk = GetChunkByName(_name);
            if (chunk == null)
                return null;
            return chunk.GetData();
        }

        /// <summary>
        /// Plain chunks hold no data; tokens override these.
        /// </summary>
        public virtual T GetData<T>()
        {
            return default(T);
        }

        public virtual object GetData()
        {
            return null;
        }
    }

    public class CRasterFileChunkToken : CRasterFileChunk
    {
        public object Data;

        public CRasterFileChunkToken(string _name, object _data)
            : base(_name)
        {
            this.Data = _data;
        }

        public CRasterFileChunkToken(BinaryReader r) : base(r)
        {

        }

        public override void Write(BinaryWriter w)
        {
            // A token with null data writes nothing, although its parent's child count still
            // includes it.
            if (Data == null)
                return;
            w.Write((byte)0);
            w.Write((byte)this.DataFlags);
            w.Write(Name);
            CRasterFileChunkType.Write(w, Data);
        }

        public override void WriteXML(XmlWriter w)
        {
            w.WriteStartElement("T");
            w.WriteAttributeString("Name", this.Name);
            // The XML form keeps only the ToString text of the value and no type code.
            w.WriteString(this.Data == null ? "" : this.Data.ToString());
            w.WriteEndElement();
        }

        public override void Read(BinaryReader r)
        {
            // The flags byte is read to keep the stream aligned; its value is not used.
            Byte flags = r.ReadByte();
            Name = r.ReadString();
            Data = CRasterFileChunkType.ReadChunk(r);
        }

        /// <summary>
        /// A token has no children, so every lookup on it fails.
        /// </summary>
        public override CRasterFileChunk GetChunkByName(string _name)
        {
            return null;
        }

        public override CRasterFileChunk GetChunkByPath(string _path)
        {
            return null;
        }
        public override bool GetDataByPath<T>(string _path, ref T _data)
        {
            return false;
        }

        public override bool GetDataByName<T>(string _name, ref T _data)
        {
            return false;
        }

        public override T GetDataByName<T>(string _name)
        {
            return default(T);
        }

        public override object GetDataByName(string _name)
        {
            return null;
        }

        /// <summary>
        /// A direct cast: a boxed value unboxes only to its exact type, so an Int32 token read as
        /// long throws InvalidCastException.
        /// </summary>
        public override T GetData<T>()
        {
            if (Data == null)
                return default(T);
            return (T)Data;
        }

        public override object GetData()
        {
            return Data;
        }
    }

    public class CRasterFileChunkGroup : CRasterFileChunk
    {
        /// <summary>
        /// Building cursor: each group points at its open child, or at itself when none is open, so
        /// following the chain from the root reaches the innermost open group.
        /// </summary>
        public CRasterFileChunkGroup CurrentGroup;
        public List<CRasterFileChunk> Children = new List<CRasterFileChunk>();

        public CRasterFileChunkGroup(string _name)
            : base(_name)
        {
            CurrentGroup = this;
        }

        public CRasterFileChunkGroup(BinaryReader r) : base(r)
        {
            CurrentGroup = this; 
        }

        public override void Write(BinaryWriter w)
        {
            w.Write((Byte)CRASTERFILECHUNKCODE.GROUPSTART);
            w.Write((Byte)this.DataFlags);
            w.Write(Name);
            w.Write(Children.Count);
            foreach (CRasterFileChunk child in Children)
                child.Write(w);
            w.Write((Byte)CRASTERFILECHUNKCODE.GROUPEND);
        }

        public override void WriteXML(XmlWriter w)
        {
            w.WriteStartElement("G");
            w.WriteAttributeString("Name", this.Name);
            foreach (CRasterFileChunk child in Children)
                child.WriteXML(w);
            w.WriteEndElement();
        }

        public override void Read(BinaryReader r)
        {
            byte flags = r.ReadByte();
            Name = r.ReadString();
            // N is an upper bound: a null-data token is counted but not written, and the loop also
            // stops early when ReadNext returns null.
            int N = r.ReadInt32();

            Children.Clear();
            int i = 0;
            CRasterFileChunk t;
            // ReadNext runs before the count check, so after N children the next call consumes the
            // end code. With N = 2, two children are added, then ReadNext reads the end code and
            // returns null, leaving the stream at the next record.
            while (((t = CRasterFileChunk.ReadNext(r)) != null) && i < N)
            {
                Children.Add(t);
                i++;
            }
        }

        public void Clear()
        {
            Children.Clear();
        }

        public CRasterFileChunkGroup GetGroup(string _name)
        {
            // Returns null when the named child is a token rather than a group.
            CRasterFileChunk grp = GetChunkByName(_name);
            if (grp == null)
                return null;
            if (grp is CRasterFileChunkGroup)
                return grp as CRasterFileChunkGroup;
            return null;
        }

        /// <summary>
        /// Opens a child group under the innermost open group and makes it current. With
        /// _alwaysCreate false, an existing child group of that name is reused instead of adding a
        /// second one.
        /// </summary>
        public CRasterFileChunkGroup BeginGroup(string _name, bool _alwaysCreate = true)
        {
            if (CurrentGroup == this)
            {
                CRasterFileChunkGroup grp = null;
                if (!_alwaysCreate)
                    grp = GetGroup(_name);

                if (grp == null)
                {
                    grp = new CRasterFileChunkGroup(_name);
                    Children.Add(grp);
                }
                CurrentGroup = grp;
                return grp;
            }
            return CurrentGroup.BeginGroup(_name, _alwaysCreate);
        }

        /// <summary>
        /// Closes the innermost open group and returns its parent, or null when none is open. After
        /// opening A then B from the root: root asks A, A asks B, B returns null, so A makes itself
        /// current and returns A; a second call makes the root current and returns the root.
        /// </summary>
        public CRasterFileChunkGroup EndGroup()
        {
            if (CurrentGroup == this)
                return null;
            CRasterFileChunkGroup grp = CurrentGroup.EndGroup();
            if (grp == null)
            {
                CurrentGroup = this;
                return CurrentGroup;
            }
            return grp;
        }

        /// <summary>
        /// Adds the group under the innermost open group without opening it, unlike BeginGroup.
        /// </summary>
        public CRasterFileChunkGroup AddGroup(string _name)
        {
            CRasterFileChunkGroup grp = new CRasterFileChunkGroup(_name);
            AddGroup(grp);
            return grp;
        }

        public CRasterFileChunkToken AddToken(string _name, object _object)
        {
            CRasterFileChunkToken tok = new CRasterFileChunkToken(_name, _object);
            AddToken(tok);
            return tok;
        }

        void AddToken(CRasterFileChunkToken _token)
        {
            if (_token == null)
                return;
            if (CurrentGroup == this)
            {
                Children.Add(_token);
            }
            else
            {
                CurrentGroup.AddToken(_token);                
            }
        }

        void AddGroup(CRasterFileChunkGroup _group)
        {
            if (_group == null)
                return;
            if (CurrentGroup == this)
            {
                Children.Add(_group);
            }
            else
            {
                CurrentGroup.AddGroup(_group);
            }
        }

        /// <summary>
        /// Returns the first child with that name, so a later child with the same name is never
        /// found.
        /// </summary>
        public override CRasterFileChunk GetChunkByName(string _name)
        {
            foreach (CRasterFileChunk v in Children)
            {
                if (v.Name == _name)
                    return v;
            }
            return null;
        }
    }
}
