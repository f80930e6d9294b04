using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonolithLib
{
    /// <summary>
    /// Builds one instance of every concrete class that derives from T (T itself included) and has
    /// a public parameterless constructor. The registries of prototypes (tools, filters, geometry
    /// objects, patterns) are filled this way, so a new class is listed without being named
    /// anywhere.
    /// </summary>
    public static class InstanceHelpers
    {
        /// <summary>
        /// Appends the instances to _list. With no assembly given, the assembly that declares T is
        /// searched.
        /// </summary>
        public static void GetInstances<T>(ICollection<T> _list, Assembly _assembly = null) where T : class
        {
            foreach (T t in CreateInstances<T>(_assembly))
                _list.Add(t);
        }

        /// <summary>
        /// Stores the instances under their class name, so an object saved under GetType().Name
        /// finds its prototype again.
        /// </summary>
        public static void GetInstances<T>(IDictionary<string, T> _dictionary, Assembly _assembly = null) where T : class
        {
            foreach (T t in CreateInstances<T>(_assembly))
                _dictionary[t.GetType().Name] = t;
        }

        static List<T> CreateInstances<T>(Assembly _assembly) where T : class
        {
            List<T> result = new List<T>();
            if (_assembly == null)
                _assembly = typeof(T).Assembly;

            // A runtime that lacks an assembly some classes stand on (WPF under Mono) returns the
            // classes it could load, and null for the others.
            Type[] types;
            try { types = _assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }

            foreach (Type t in types)
            {
                // Non-public classes are included; only a public parameterless constructor is
                // required.
                if (t == null || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters)
                    continue;
                try
                {
                    if (!typeof(T).IsAssignableFrom(t))
                        continue;
                    if (t.GetConstructor(Type.EmptyTypes) == null)
                        continue;
                }
                catch (TypeLoadException) { continue; }
                catch (System.IO.FileNotFoundException) { continue; }
                result.Add((T)Activator.CreateInstance(t));
            }
            return result;
        }
    }
}
