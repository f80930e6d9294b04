/*
 * Keeps members of different objects in step through reflection. CreatePointer wraps a named
 * property, field or method of an object in a COPointer that holds the object only by a weak
 * reference, and registers it by member name in the static COPointers dictionary and in
 * COPointerSet. ConnectPointers links two pointers in both directions. A Set on one pointer then
 * writes its member, tells an ICOListener owner which member changed, and passes the same value to
 * every partner. The static EventStack and Visited counter are shared by all pointers and stop
 * linked pointers from echoing a value back forever. Pointers whose objects were collected are
 * queued in Garbage and destroyed when the outermost Set ends or when CleanUp is called.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace WinFormControlExtensions
    {
    // COPointer Subclasses

    // COPointerProp -- Access via properties



    //--------------------------------------------------------------
    // Controller-Object Pointers -- Powerful Bindings, Easy
    //--------------------------------------------------------------

    public class COPointer
    {
        //--------------------------------------------------------------
        // Class methods and vars
        //--------------------------------------------------------------

        // A Dictionary of my Pointers
        // Key (String) -- This is CO_View.MEMBER
        // Value -- A list of my pointers addressing the CO_View.MEMBER
        public static Dictionary<String, List<COPointer>> COPointers = new Dictionary<string, List<COPointer>>();

        // Needed for clean up
        public static HashSet<COPointer> COPointerSet = new HashSet<COPointer>();
        /// <summary>
        /// Filled by IsALive whenever it sees a dead pointer, so the same pointer can appear more
        /// than once; CleanUp empties it after destroying each entry.
        /// </summary>
        public static List<COPointer> Garbage = new List<COPointer>();

        // Pointers visited during the current set pass; stops endless recursion.
        public static HashSet<COPointer> EventStack = new HashSet<COPointer>();

        /// <summary>
        /// Depth of the nested Set calls now running: StartSet raises it and EndSet lowers it.
        /// EventStack is reset only at zero, so a whole chain of propagated sets counts as one
        /// pass.
        /// </summary>
        public static int Visited = 0;

        /// <summary>
        /// True only for boxed values of the eleven built-in numeric types; null, char, bool and
        /// enum values give false.
        /// </summary>
        public static bool IsNumber(Object value)
            {
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
            }

        /// <summary>
        /// Exact type comparison, so a nullable numeric type such as int? or an enum type gives
        /// false.
        /// </summary>
        public static bool IsNumber(Type value)
            {
            return value == typeof(sbyte)
                    || value == typeof(byte)
                    || value == typeof(short)
                    || value == typeof(ushort)
                    || value == typeof(int)
                    || value == typeof(uint)
                    || value == typeof(long)
                    || value == typeof(ulong)
                    || value == typeof(float)
                    || value == typeof(double)
                    || value == typeof(decimal);
            }

        // Useful. Especially in data binding, use this method.
        public static COPointer SetValue(Object _object, String _property, Object _value)
            {
            // Only looks up an existing live pointer and never creates one, so null means this
            // object's member was never bound through CreatePointer.
            COPointer pt = FindPointer(_object, _property);
            if (pt == null)
                return null;

            pt.Set(_value);
            return pt;
            }



        /// <summary>
        /// Dead pointers are gathered first and destroyed in a second loop, because Destroy removes
        /// entries from COPointerSet, which must not change while the first loop enumerates it.
        /// </summary>
        public static void CleanUp()
            {
            foreach (COPointer pt in COPointerSet)
                if (!pt.IsALive)
                    Garbage.Add(pt);

            foreach (COPointer pt in Garbage) pt.Destroy();
            Garbage.Clear();
            }

        public static COPointer FindPointer(Object _object, String _name)
            {
            List<COPointer> list;
            // Only pointers registered under the same member name are scanned, and the object is
            // matched by reference, so two equal but distinct objects get separate pointers.
            if (COPointers.TryGetValue(_name, out list))
                foreach (COPointer item in list)
                    if (item.IsALive && item.Target==_object)
                        return item;

            return null;
            }

        public static void ConnectPointers(Object _o0, String _p0, Object _o1, String _p1)
            {
            ConnectPointers(CreatePointer(_o0, _p0), CreatePointer(_o1, _p1));
            }

        // This is the routine that establishes references
        public static void ConnectPointers(COPointer _p0, COPointer _p1)
            {
            // Null or identical pointers are ignored, so a CreatePointer that failed leaves
            // nothing linked.
            if (_p0 == null || _p1 == null || _p0==_p1)
                return;

            // AddTarget skips a partner it already holds, so connecting the same pair twice adds
            // no duplicate link.
            _p0.AddTarget(_p1);
            _p1.AddTarget(_p0);

            // The second pointer's current value wins. Trace: p0.Set(v) puts p0 in EventStack with
            // Visited 1, writes, then sets p1 (Visited 2), which tries p0 again; StartSet refuses
            // it, so the chain stops and Visited falls back to 0.
            _p0.Set(_p1.Get());
            }

        public static COPointer CreatePointer(Object _obj, String _memberName)
            {
            // Value-type objects are refused, since the pointer has to hold the very object whose
            // member it changes.
            if (_obj == null || !_obj.GetType().IsClass)
                return null;

            // Check to see if the field already exists
            COPointer ptr = FindPointer(_obj, _memberName);
            if (ptr != null)
                return ptr;

            System.Type t = _obj.GetType();
            // GetMember finds public members only, and with overloads only the first entry
            // returned is used; a name matching an event or nested type yields no pointer.
            MemberInfo[] infos = t.GetMember(_memberName);

            if (infos == null || infos.Length == 0)
                return null;
 
            // Create the pointer
            if (infos[0] as PropertyInfo != null)
                ptr = new COPointerProperty(_obj, _memberName, infos[0]);

            if (infos[0] as MethodInfo != null)
                ptr = new COPointerMethod(_obj, _memberName, infos[0]);

            if (infos[0] as FieldInfo != null)
                ptr = new COPointerField(_obj, _memberName, infos[0]);

            // The pointer goes into both the name list and COPointerSet, and Destroy removes it
            // from both, keeping the two registries consistent.
            if (ptr != null)
                {
                List<COPointer> list;
                if (!COPointers.TryGetValue(_memberName, out list))
                    {
                    list = new List<COPointer>();
                    COPointers[_memberName] = list;
                    }

                list.Add(ptr);
                COPointerSet.Add(ptr);
                }

            return ptr;
            }



        /// <summary>
        /// Partners that receive every value this pointer is set to; ConnectPointers and Destroy
        /// keep these links symmetric.
        /// </summary>
        public List<COPointer> Targets = new List<COPointer>();

        //--------------------------------------------------------------
        // Constructors

        public COPointer(Object _object, String _memberName, MemberInfo _memberInfo)
            {
            // Only a weak reference is held, so a binding does not keep its object alive;
            // TargetType and TargetMemberInfo remain usable after the object is collected.
            WeakTarget = new WeakReference(_object);
            MemberName = _memberName;
            TargetType = _object.GetType();
            TargetMemberInfo = _memberInfo;
            }

        // Call this to remove the COPointer from all registries and its partners
        public void Destroy()
            {
            // Unlinks this pointer from each partner's list first, so no partner forwards values
            // to it afterwards.
            foreach (COPointer p in Targets)
                p.Targets.Remove(this);

            Targets.Clear();
            COPointerSet.Remove(this);

            // Remove it from COPointers too
            List<COPointer> list;
            if (COPointers.TryGetValue(MemberName, out list))
                {
                list.Remove(this);
                if (list.Count == 0)
                    COPointers.Remove(MemberName);
                }
            }




        /// <summary>
        /// Null once the object has been collected.
        /// </summary>
        public Object Target
            {
            get { return WeakTarget.Target; }
            }


        //--------------------------------------------------------------
        // Methods

        public void AddTarget(COPointer _p)
            {
            // if I am alread registered, skip this part. 
            if (Targets.Contains(_p))
                return;

            Targets.Add(_p);
            }

        public void NotifyParent()
            {
            // Is this object still alive?
            if (!IsALive)
                return;

            // Only owners that implement ICOListener hear about changes, and they receive the
            // member name, not the value.
            if (!(Target is ICOListener))
                return;

            (Target as ICOListener).COValueChanged(MemberName);
            }

        public bool IsALive
            {
            get
                {
                if (WeakTarget != null && WeakTarget.IsAlive)
                    return true;

                // Reading this property has a side effect: a dead pointer is queued for removal at
                // the end of the current pass or at the next CleanUp.
                Garbage.Add(this);
                return false;
                }
            }

        public bool StartSet(Object Value)
            {
            // At the start of an outermost set, any leftover entries are cleared.
            if (Visited == 0)
                EventStack.Clear();

            // A pointer already written in this pass is refused, and the caller then does nothing
            // else, not even notify its owner.
            if (EventStack.Contains(this))
                return false;

            EventStack.Add(this);
            Visited++;
            return true;
            }

        public void SetTargets(Object _value)
            {
            foreach (COPointer p in Targets)
                p.Set(_value);
            }

        /// <summary>
        /// Partners are set before Visited drops, so their sets nest inside this pass and share its
        /// EventStack.
        /// </summary>
        public void EndSet(Object _value)
            {
            SetTargets(_value);
            Visited--;
            // Only the outermost set clears the stack and destroys dead pointers, so no Targets
            // list is changed by Destroy while SetTargets is enumerating it.
            if (Visited == 0)
                {
                EventStack.Clear();
                if(Garbage.Count!=0)
                    CleanUp();
                }
            }

        /// <summary>
        /// Base step used by the subclasses after they write the member: it only notifies the
        /// owner, with no write, recursion guard or propagation of its own.
        /// </summary>
        public virtual void Set(Object _value)
            {
            // Early exit
            if (!IsALive)
                return;

            NotifyParent();
            }

        /// <summary>
        /// A base pointer has no readable value.
        /// </summary>
        public virtual Object Get()
            { return null; }




        //--------------------------------------------------------------
        // Properties: You'll notice some code replication
        //              This is because each COPointer is a special case
        //--------------------------------------------------------------


        public WeakReference WeakTarget;
        public String MemberName;
        public Type TargetType;
        public MemberInfo TargetMemberInfo;




        }




    /// <summary>
    /// Binds a property; values are read and written through PropertyInfo with no index arguments.
    /// </summary>
    public class COPointerProperty : COPointer
        {
        public PropertyInfo TargetPropertyInfo;

        public COPointerProperty(Object _object, String _memberName, MemberInfo _memberInfo)
            : base(_object, _memberName, _memberInfo)
            { TargetPropertyInfo = _memberInfo as PropertyInfo; }

        public override void Set(Object _value)
            {
            if (!IsALive)
                return;

            // Each subclass Set follows the same order: liveness check, StartSet, write, base.Set
            // to notify, then EndSet to propagate.
            if (!StartSet(_value))
                return;

            // A value already of the property's type is written as is. Any other value, including null, goes through
            // Convert.ChangeType; for example an int 5 becomes 5.0 for a double property. If
            // conversion fails, the message is printed and the member keeps its old value, but
            // partners are still set and the owner is still notified.
            if (_value != null && TargetPropertyInfo.PropertyType.IsInstanceOfType(_value))
                {
                try
                    { TargetPropertyInfo.SetValue(Target, _value, null); }
                catch (Exception e)
                    { Console.WriteLine(e.Message); }
                }
            else
                {
                try
                    {
                    TargetPropertyInfo.SetValue(Target,
                            Convert.ChangeType(_value, TargetPropertyInfo.PropertyType), null);
                    }
                catch (Exception e)
                    { Console.WriteLine(e.Message); }
                }

            base.Set(_value);
            EndSet(_value);
            }

        public override Object Get()
            {
            if (!IsALive)
                return null;

            // The value is read through reflection on every call; nothing is cached.
            return TargetPropertyInfo.GetValue(Target, null);
            }
        }

    /// <summary>
    /// Binds a field, using the same Set order as COPointerProperty.
    /// </summary>
    public class COPointerField : COPointer
        {
        public FieldInfo TargetFieldInfo;
        public COPointerField(Object _object, String _memberName, MemberInfo _memberInfo)
            : base(_object, _memberName, _memberInfo)
            {
            TargetFieldInfo = _memberInfo as FieldInfo;
            }

        public override void Set(Object _value)
            {
            if (!IsALive)
                return;

            if (!StartSet(_value))
                return;

            // An exception from this direct write is not caught here, unlike one from the
            // conversion branch.
            if (_value != null && TargetFieldInfo.FieldType.IsInstanceOfType(_value))
                {
                TargetFieldInfo.SetValue(Target, _value);
                }
            else
                {
                try
                    {
                    // Converting null for a value-type field throws, so the message is printed and
                    // the field keeps its old value.
                    TargetFieldInfo.SetValue(Target,
                        Convert.ChangeType(_value, TargetFieldInfo.FieldType));
                    }
                catch (Exception e)
                    { Console.WriteLine(e.Message); }
                }

            base.Set(_value);
            EndSet(_value);
            }

        public override Object Get()
            {
            if (!IsALive)
                return null;

            return TargetFieldInfo.GetValue(Target);
            }
        }

    /// <summary>
    /// Binds a method: Set invokes it, and Get calls it only if it takes no parameters and returns
    /// a value.
    /// </summary>
    public class COPointerMethod : COPointer
        {
        public MethodInfo TargetMethodInfo;
        public int NumberOfParameters;
        public Type ReturnType;
        public ParameterInfo P0;
        /// <summary>
        /// One reused argument array, overwritten on each call with the value for the single
        /// parameter.
        /// </summary>
        public Object[] PArray = new Object[1];

        public COPointerMethod(Object _object, String _memberName, MemberInfo _memberInfo)
            : base(_object, _memberName, _memberInfo)
            {
            TargetMethodInfo = _memberInfo as MethodInfo;

            NumberOfParameters = TargetMethodInfo.GetParameters().Length;
            // P0 stays null for methods with two or more parameters, so Set then invokes nothing
            // but still notifies the owner and propagates.
            if (NumberOfParameters == 1)
                P0 = TargetMethodInfo.GetParameters()[0];
            }

        public override void Set(Object _value)
            {
            if (!IsALive)
                return;

            if (!StartSet(_value))
                return;

            // NO PARAMETERS
            // ##################

            if (NumberOfParameters == 0)
                {
                // The value is ignored, so setting acts as a trigger for a parameterless method.
                TargetMethodInfo.Invoke(Target, null);
                }


            // ONE PARAMETER
            // ##################

            if (P0 != null)
                {
                if (_value != null && P0.ParameterType.IsInstanceOfType(_value))
                    {
                    PArray[0] = _value;
                    try
                        { TargetMethodInfo.Invoke(Target, PArray); }
                    catch (Exception e)
                        { Console.WriteLine(e.Message); }
                    }
                else
                    {
                    try
                        {
                        // Conversion happens before the call, so a failed conversion skips the
                        // invocation.
                        PArray[0] = Convert.ChangeType(_value, P0.ParameterType);
                        TargetMethodInfo.Invoke(Target, PArray);
                        }
                    catch (Exception e)
                        { Console.WriteLine(e.Message); }
                    }
                }

            base.Set(_value);
            EndSet(_value);
            }

        public override Object Get()
            {
            if (!IsALive)
                return null;

            // Get invokes the method, so its side effects run on every read, including the read
            // that ConnectPointers does.
            if (NumberOfParameters == 0 && TargetMethodInfo.ReturnType != typeof(void))
                return TargetMethodInfo.Invoke(Target, null);

            return null;
            }
        }
    }
