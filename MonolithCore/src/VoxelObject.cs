using System;
using System.Collections.Generic;
using System.IO;

using CSerializer;

namespace MonolithLib
{
    /// <summary>
    /// Base of the program's typed objects (layers, filters, kernels, visualizers). Every class
    /// has a fixed type GUID, and one prototype of each class is registered under it, so an
    /// object saved with its GUID is created again from that GUID. Every instance also has its
    /// own instance GUID, by which other objects find it again after loading.
    /// </summary>
    public class VoxelObject : VObject3dBase
    {
        private static Dictionary<Guid, VoxelObject> guidPrototypes = null;

        protected Guid instanceGUID = Guid.NewGuid();

        public VoxelObject()
        {
        }

        /// <summary>
        /// One instance of every concrete VoxelObject class, by type GUID. Built on first use, so
        /// the prototypes are made once the program's rendering context exists.
        /// </summary>
        public static Dictionary<Guid, VoxelObject> GUIDPrototypes
        {
            get
            {
                if (guidPrototypes == null)
                {
                    guidPrototypes = new Dictionary<Guid, VoxelObject>();
                    List<VoxelObject> protos = new List<VoxelObject>();
                    InstanceHelpers.GetInstances<VoxelObject>(protos, null);
                    foreach (VoxelObject o in protos)
                        guidPrototypes[o.GUID] = o;
                }
                return guidPrototypes;
            }
        }

        /// <summary>
        /// A new object of the class registered under _guid, or null when no class of type T is
        /// registered under it.
        /// </summary>
        public static T Instantiate<T>(Guid _guid) where T : VoxelObject
        {
            VoxelObject proto;
            if (!GUIDPrototypes.TryGetValue(_guid, out proto))
                return null;
            if (!(proto is T))
                return null;
            return Activator.CreateInstance(proto.GetType()) as T;
        }

        public static T Instantiate<T>(string _guid) where T : VoxelObject
        {
            Guid g;
            if (!Guid.TryParse(_guid, out g))
                return null;
            return Instantiate<T>(g);
        }

        /// <summary>
        /// Writes _object into the group _name of _parent; its type GUID is written with it.
        /// </summary>
        public static void AutoSerialize(CRasterFileChunkGroup _parent, VoxelObject _object, string _name)
        {
            if (_parent == null || _object == null)
                return;
            _object.AutoSerialize(_parent.AddGroup(_name));
        }

        /// <summary>
        /// Creates the object stored in the group _name of _parent from its type GUID and reads it
        /// back; null when the group is missing or its type is unknown.
        /// </summary>
        public static T AutoDeSerialize<T>(CRasterFileChunkGroup _parent, string _name) where T : VoxelObject
        {
            if (_parent == null)
                return null;
            CRasterFileChunkGroup g = _parent.GetGroup(_name);
            if (g == null)
                return null;
            T o = Instantiate<T>(g.GetDataByName<string>("GUID"));
            if (o != null)
                o.AutoDeSerialize(g);
            return o;
        }

        /// <summary>
        /// Copies the file _filename into _folder and returns the copy's path relative to
        /// _rootfolder, so a project saved in _rootfolder finds it again from there. A missing
        /// file keeps its name.
        /// </summary>
        public static string GatherFile(string _rootfolder, string _folder, string _filename)
        {
            if (string.IsNullOrEmpty(_filename) || !File.Exists(_filename))
                return _filename;

            string dst = Path.Combine(_folder, Path.GetFileName(_filename));
            if (Path.GetFullPath(dst) != Path.GetFullPath(_filename))
                File.Copy(_filename, dst, true);

            string root = Path.GetFullPath(_rootfolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(dst);
            if (full.StartsWith(root + Path.DirectorySeparatorChar))
                return full.Substring(root.Length + 1);
            return full;
        }

        /// <summary>
        /// A new object of this object's class, with the settings its constructor gives.
        /// </summary>
        public T Create<T>() where T : VoxelObject
        {
            return Activator.CreateInstance(GetType()) as T;
        }

        /// <summary>
        /// The type GUID and the instance GUID are written as text.
        /// </summary>
        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
            _parent.AddToken("GUID", GUID.ToString());
            _parent.AddToken("InstanceGUID", instanceGUID.ToString());
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            Guid g;
            if (Guid.TryParse(_parent.GetDataByName<string>("InstanceGUID"), out g))
                instanceGUID = g;
        }

        public Guid InstanceGUID
        {
            get { return instanceGUID; }
        }

        public virtual Guid GUID
        {
            get { return new Guid("{0C6B8E52-5D0F-4E8B-9C47-2A51D6F3B8E1}"); }
        }

        public virtual string TypeName
        {
            get { return "Object"; }
        }

        public virtual string Description
        {
            get { return ""; }
        }

        public virtual bool AppearsInUI
        {
            get { return false; }
        }

        public virtual bool HasUI
        {
            get { return false; }
        }

        /// <summary>
        /// Copies the files the object refers to into _folder; the base refers to none.
        /// </summary>
        public virtual void GatherResources(string _rootfolder, string _folder)
        {
        }

        public virtual void Clear()
        {
        }
    }
}
