/*
 * Copies objects to and from a tree of chunk groups by reflection over members marked with this
 * attribute. AutoSerialize first lets the object write itself through Serialize, then adds each
 * marked member: a member whose declared type implements ICFileSerializable gets a child group
 * named after the member and is handled recursively, and any other non-null value becomes a token
 * under the member's name. AutoDeSerialize walks the same members the same way, reading tokens
 * back by name and recursing into child groups, and calls DeSerialize last. The collection
 * overloads store each element in a numbered child group and rebuild the collection from those
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;

namespace CSerializer
{
    /// <summary>
    /// Marks a property or field for the reflection passes below. Its two flags are read only when
    /// deserializing, and only for members whose type implements ICFileSerializable.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field)]
    public class CFileSerializableAttr : System.Attribute
    {
        /// <summary>
        /// On reading, stores the instance back into the member after filling it. This matters when
        /// GetValue hands back a boxed copy, as it does for a struct, because changes to that copy
        /// would otherwise be lost.
        /// </summary>
        public bool ShouldReAssign = false; // re assigns object to original variable
        /// <summary>
        /// On reading, builds a fresh instance of the member's declared type with
        /// Activator.CreateInstance, which needs a parameterless constructor, fills it and assigns
        /// it in place of the old value. It is assigned even when no group of that name exists, so
        /// the member then holds an unfilled instance.
        /// </summary>
        public bool ShouldCreateNew = false; // creates a new object for object type 

        public CFileSerializableAttr()
        {
        }

        /// <summary>
        /// Writes each element into its own child group named by its position, so a list of three
        /// gives groups 0, 1 and 2 under _listGroupName. A null element still gets its numbered
        /// group, left empty, because the nested call returns early on null. A new list group is
        /// added on every call, even if one of that name exists.
        /// </summary>
        static public void AutoSerialize<T>(List<T> _src, CRasterFileChunkGroup _parentGroup, string _listGroupName) where T : class, ICFileSerializable
        {
            if (_parentGroup == null || _src == null)
                return;
            CRasterFileChunkGroup grpchunk = _parentGroup.AddGroup(_listGroupName);

            ICFileSerializable iobj;
            int i = 0;
            foreach (T obj in _src)
            {
                iobj = obj as ICFileSerializable;
                CFileSerializableAttr.AutoSerialize(iobj, grpchunk.AddGroup(i.ToString()));
                i++;
            }
        }

        /// <summary>
        /// Rebuilds the list from the child groups of _listGroupName in their stored order, asking
        /// _constructor for each element so it can pick the concrete type from the group's
        /// contents. Results that are null or not a T are skipped. The list is cleared only once
        /// the group is found, so a missing group leaves it as it was, and tokens directly under
        /// the list group are ignored by the OfType filter.
        /// </summary>
        static public void AutoDeSerialize<T>(List<T> _src, CRasterFileChunkGroup _parentGroup, string _listGroupName, SerialConstructor _constructor) where T : class, ICFileSerializable
        {
            if (_parentGroup == null || _src == null || _constructor == null)
                return;

            CRasterFileChunkGroup grpchunk = _parentGroup.GetGroup(_listGroupName);
            if (grpchunk == null)
                return;

            _src.Clear();
            T obj;
            foreach (CRasterFileChunkGroup cg in grpchunk.Children.OfType<CRasterFileChunkGroup>())
            {
                obj = _constructor.Invoke(cg) as T;
                if (obj != null)
                {
                    AutoDeSerialize(obj, cg);
                    _src.Add(obj);
                }
            }
        }

        /// <summary>
        /// Same as the factory overload, but each element comes from T's parameterless constructor,
        /// so no group is skipped.
        /// </summary>
        static public void AutoDeSerialize<T>(List<T> _src, CRasterFileChunkGroup _parentGroup, string _listGroupName) where T : class, ICFileSerializable, new()
        {
            if (_parentGroup == null || _src == null)
                return;

            CRasterFileChunkGroup grpchunk = _parentGroup.GetGroup(_listGroupName);
            if (grpchunk == null)
                return;

            _src.Clear();
            T obj;
            foreach (CRasterFileChunkGroup cg in grpchunk.Children.OfType<CRasterFileChunkGroup>())
            {
                obj = new T();
                CFileSerializableAttr.AutoDeSerialize(obj, cg);
                _src.Add(obj);
            }
        }

        /// <summary>
        /// Uses the same layout as the List overload, so stored data reads back into either
        /// collection kind.
        /// </summary>
        static public void AutoSerialize<T>(ObservableCollection<T> _src, CRasterFileChunkGroup _parentGroup, string _listGroupName) where T : class, ICFileSerializable
        {
            if (_parentGroup == null || _src == null)
                return;
            CRasterFileChunkGroup grpchunk = _parentGroup.AddGroup(_listGroupName);

            ICFileSerializable iobj;
            int i = 0;
            foreach (T obj in _src)
            {
                iobj = obj as ICFileSerializable;
                CFileSerializableAttr.AutoSerialize(iobj, grpchunk.AddGroup(i.ToString()));
                i++;
            }
        }

        /// <summary>
        /// Same rules as the List factory overload; Clear raises a reset notification on the
        /// collection, then each Add raises its own.
        /// </summary>
        static public void AutoDeSerialize<T>(ObservableCollection<T> _src, CRasterFileChunkGroup _parentGroup, string _listGroupName, SerialConstructor _constructor) where T : class, ICFileSerializable
        {
            if (_parentGroup == null || _src == null || _constructor == null)
                return;

            CRasterFileChunkGroup grpchunk = _parentGroup.GetGroup(_listGroupName);
            if (grpchunk == null)
                return;

            _src.Clear();
            T obj;
            foreach (CRasterFileChunkGroup cg in grpchunk.Children.OfType<CRasterFileChunkGroup>())
            {
                obj = _constructor.Invoke(cg) as T;
                if (obj != null)
                {
                    AutoDeSerialize(obj, cg);
                    _src.Add(obj);
                }
            }
        }

        /// <summary>
        /// Same as the List overload with a parameterless constructor.
        /// </summary>
        static public void AutoDeSerialize<T>(ObservableCollection<T> _src, CRasterFileChunkGroup _parentGroup, string _listGroupName) where T : class, ICFileSerializable, new()
        {
            if (_parentGroup == null || _src == null)
                return;

            CRasterFileChunkGroup grpchunk = _parentGroup.GetGroup(_listGroupName);
            if (grpchunk == null)
                return;

            _src.Clear();
            T obj;
            foreach (CRasterFileChunkGroup cg in grpchunk.Children.OfType<CRasterFileChunkGroup>())
            {
                obj = new T();
                CFileSerializableAttr.AutoDeSerialize(obj, cg);
                _src.Add(obj);
            }
        }

        /// <summary>
        /// Serialize runs first, so anything it adds comes before the reflected members in the
        /// group's child order. A null member leaves no entry at all, and on reading that member
        /// then keeps its current value.
        /// </summary>
        static public void AutoSerialize(ICFileSerializable _src, CRasterFileChunkGroup _grpchunk)
        {
            if (_grpchunk == null)
                return;
            if (_src == null)
                return;

            _src.Serialize(_grpchunk);

            // Both public and non-public instance members are scanned, so a private field with the
            // attribute is saved too.
            PropertyInfo[] properties = _src.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            FieldInfo[] fields = _src.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

            object[] attributes;
            object value;

            foreach (PropertyInfo p in properties)
            {
                attributes = p.GetCustomAttributes(typeof(CFileSerializableAttr), false);
                if (attributes.Length > 0)
                {
                    value = p.GetValue(_src, null);
                    if (value != null)
                    {
                        // The test uses the declared type's interface list; a member declared as
                        // ICFileSerializable itself does not match, because GetInterfaces does not
                        // include the type it is called on, so its value takes the token path.
                        if (p.PropertyType.GetInterfaces().Contains(typeof(ICFileSerializable)))
                        {
                            CFileSerializableAttr.AutoSerialize(value as ICFileSerializable, _grpchunk.AddGroup(p.Name));
                        }
                        else
                            _grpchunk.AddToken(p.Name, value);
                    }
                }
            }

            object[] attributes2;
            object value2;
            foreach (FieldInfo p in fields)
            {
                attributes2 = p.GetCustomAttributes(typeof(CFileSerializableAttr), false);
                if (attributes2.Length > 0)
                {
                    value2 = p.GetValue(_src);
                    if (value2 != null)
                    {
                        if (p.FieldType.GetInterfaces().Contains(typeof(ICFileSerializable)))
                        {
                            CFileSerializableAttr.AutoSerialize(value2 as ICFileSerializable, _grpchunk.AddGroup(p.Name));
                        }
                        else
                            _grpchunk.AddToken(p.Name, value2);
                    }
                }
            }
        }

        /// <summary>
        /// Works in the reverse order to AutoSerialize: marked members are restored first and
        /// DeSerialize runs last, so that hook sees members already filled.
        /// </summary>
        static public void AutoDeSerialize(ICFileSerializable _src, CRasterFileChunkGroup _grpchunk)
        {
            if (_grpchunk == null)
                return;
            if (_src == null)
                return;

            PropertyInfo[] properties = _src.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            FieldInfo[] fields = _src.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            object[] attributes;

            CFileSerializableAttr attr;
            Type type;
            object value;
            object dvalue;

            foreach (PropertyInfo p in properties)
            {
                attributes = p.GetCustomAttributes(typeof(CFileSerializableAttr), false);
                if (attributes.Length > 0)
                {
                    // Only the first attribute instance is read; its flags decide how a nested
                    // object is obtained and whether it is written back.
                    attr = attributes[0] as CFileSerializableAttr;
                    type = p.PropertyType;
                    if (type.GetInterfaces().Contains(typeof(ICFileSerializable)))
                    {
                        if (attr.ShouldCreateNew)
                            value = Activator.CreateInstance(p.PropertyType);
                        else
                            value = p.GetValue(_src, null);
                        // Without ShouldCreateNew, an unset member stays null and nothing is read
                        // for it.
                        if (value != null)
                        {
                            // GetGroup returns null when no group has this name, and the nested
                            // call then returns without changes.
                            CFileSerializableAttr.AutoDeSerialize(value as ICFileSerializable, _grpchunk.GetGroup(p.Name));
                            if (attr.ShouldCreateNew || attr.ShouldReAssign)
                                p.SetValue(_src, value, null);
                        }
                    }
                    else
                    {
                        // A missing token, or one whose data is null, leaves the member unchanged;
                        // otherwise the stored object is set as is, so its type must suit the
                        // member or SetValue throws.
                        dvalue = _grpchunk.GetDataByName(p.Name);
                        if (dvalue != null)
                            p.SetValue(_src, dvalue, null);
                    }
                }
            }

            object[] attributes2;

            CFileSerializableAttr attr2;
            Type type2;
            object value2;
            object dvalue2;

            // Fields follow the same rules as the properties above.
            foreach (FieldInfo p in fields)
            {
                attributes2 = p.GetCustomAttributes(typeof(CFileSerializableAttr), false);
                if (attributes2.Length > 0)
                {
                    attr2 = attributes2[0] as CFileSerializableAttr;
                    type2 = p.FieldType;

                    if (type2.GetInterfaces().Contains(typeof(ICFileSerializable)))
                    {
                        if (attr2.ShouldCreateNew)
                            value2 = Activator.CreateInstance(p.FieldType);
                        else
                            value2 = p.GetValue(_src);
                        if (value2 != null)
                        {
                            CFileSerializableAttr.AutoDeSerialize(value2 as ICFileSerializable, _grpchunk.GetGroup(p.Name));
                            if (attr2.ShouldCreateNew || attr2.ShouldReAssign)
                                p.SetValue(_src, value2);
                        }
                    }
                    else
                    {
                        dvalue2 = _grpchunk.GetDataByName(p.Name);
                        if (dvalue2 != null)
                            p.SetValue(_src, dvalue2);
                    }
                }
            }

            _src.DeSerialize(_grpchunk);
        }

        /// <summary>
        /// Factory for the collection readers: it receives one element's group and returns the
        /// object to fill, or null to skip that group.
        /// </summary>
        public delegate ICFileSerializable SerialConstructor(CRasterFileChunkGroup chunkGroup);
    }
}
