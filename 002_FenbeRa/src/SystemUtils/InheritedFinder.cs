/*
 * Finds types in one assembly, or in every assembly loaded in the current domain, that derive from
 * a class or implement an interface, and can build instances of them through their public
 * parameterless constructors. The search helpers feed the construct helpers.
 * ConstructInheritedInstance picks the interface search or the assignability search by the kind of
 * parent type. It then selects one candidate either by its simple type name or by the string a
 * public property returns on a fresh instance. Misses end in a false return or a skipped type,
 * some with an EZLogger message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections;

namespace FenbeRa.SystemUtils
{
    public class InheritedFinder
    {
        public static Assembly ApplicationAssembly;

        public InheritedFinder()
        {
        }

        /// <summary>
        /// Searches only the assembly that contains InheritedFinder itself, not the caller's
        /// assembly.
        /// </summary>
        public static Type[] FindInheritedTypes(Type parentType)
        {
            return FindInheritedTypes(parentType, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Keeps every type assignable to parentType except parentType itself, so interfaces,
        /// abstract classes and, for an interface parent, its implementers and sub-interfaces are
        /// all included, in GetTypes order.
        /// </summary>
        public static Type[] FindInheritedTypes(Type parentType, Assembly assembly)
        {
            var allTypes = assembly.GetTypes();

            return allTypes.Where(
                p => parentType.IsAssignableFrom(p) 
                && p != parentType
            ).ToArray();
        }

        /// <summary>
        /// Types that cannot be built, such as abstract classes, interfaces or classes needing
        /// constructor arguments, are logged at Info level and left out, so the list can be shorter
        /// than the type search.
        /// </summary>
        public static List<T> GetAllChildrenInstances<T>(Assembly assembly)
        {
            var ret = new List<T>();
            foreach(Type type in FindInheritedTypes(typeof(T), assembly))
            {
                try
                {
                    var instance = (T)Activator.CreateInstance(type);
                    ret.Add(instance);
                }
                catch (Exception ex)
                {
                    EZLogger.Info("Could not create instance of type: " + type.ToString()
                        + ":"+ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Unlike FindInheritedTypes, this drops interfaces and abstract types as well as
        /// requiredType itself, leaving only concrete types assignable to requiredType.
        /// </summary>
        public static Type[] FindInheritedFrom(Type requiredType, Assembly assembly)
        {
            Type[] allTypes = assembly.GetTypes();
            List<Type> returnList = new List<Type>();


            // go thru list
            for (int i = 0; i < allTypes.Length; i++)
            {
                Type type = allTypes[i];
                if (type == null || type == requiredType
                    || type.IsInterface == true || type.IsAbstract == true)
                {
                    continue;
                }

                if (requiredType.IsAssignableFrom(type))
                {
                    returnList.Add(type);
                }
            }
            return returnList.ToArray();
        }

        /// <summary>
        /// Concatenates the per-assembly results across all loaded assemblies; for example, 2
        /// matches in the first assembly and 3 in the second give a 5-element array with the second
        /// assembly's types at indices 2 to 4.
        /// </summary>
        public static Type[] FindInheritedFromInterface(Type requiredInterface)
        {
            Type[] types = null;
            foreach (Assembly assy in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (types == null)
                {
                    types = FindInheritedFromInterface(requiredInterface, assy);
                }
                else
                {
                    Type [] tmp = FindInheritedFromInterface(requiredInterface, assy);
                    int oldTypesLen = types.Length;
                    Array.Resize(ref types, oldTypesLen + tmp.Length);
                    Array.Copy(tmp, 0, types, oldTypesLen, tmp.Length);
                }
            }
            return types;
        }

        /// <summary>
        /// Matches by exact equality against GetInterfaces, which also lists interfaces inherited
        /// through base types; unlike FindInheritedFrom, abstract classes and interfaces extending
        /// requiredInterface are kept.
        /// </summary>
        public static Type[] FindInheritedFromInterface(Type requiredInterface,
                                                        Assembly assembly)
        {
            int i, j;
            var types = assembly.GetTypes();
            ArrayList al = new ArrayList();

            for (i = 0; i < types.Length; i++)
            {
                foreach (var interf in types[i].GetInterfaces())
                {
                    if (interf == requiredInterface)
                    {
                        al.Add(types[i]);
                    }
                }
            }

            Type[] returnVal = new Type[al.Count];
            for (j = 0; j < al.Count; j++)
            {
                returnVal[j] = (Type)al[j];
            }

            return returnVal;
        }

        // creates an instance of the in-assembly type with the specified name
        // that inherits from the required type
        public static bool ConstructInheritedInstance(
            Type parentType,
            Assembly assembly, 
            string typeName,
            out object instance)
        {
            Type[] types;
            if (parentType.IsInterface)
            {
                types = FindInheritedFromInterface(parentType, assembly);
            }
            else
            {
                types = FindInheritedTypes(parentType, assembly);
            }

            // The first candidate whose simple Name, without namespace, equals typeName is
            // created; exceptions from CreateInstance are not caught here and reach the caller.
            foreach (Type type in types)
            {
                if (type.Name == typeName)
                {
                    instance = Activator.CreateInstance(type);
                    return true;
                }
            }

            instance = null;
            return false;
        }

        // creates an instance of the in-assembly type that
        // inherits the specified parentType
        // and checks if it has a public string property with the named propertyName
        // whose value corresponds to the one conveyed in typeName
        public static bool ConstructInheritedInstance(
            Type parentType,
            Assembly assembly, 
            string typeName, 
            string propertyName,
            out object instance)
        {
            Type[] types;
            if (parentType.IsInterface)
            {
                types = FindInheritedFromInterface(parentType, assembly);
            }
            else
            {
                types = FindInheritedTypes(parentType, assembly);
            }

            // Matching is done by the private overload, which instantiates candidates in turn
            // instead of comparing type names.
            return ConstructInheritedInstance(
                types, typeName, propertyName, out instance);
        }

        [Obsolete("Not used anymore, ConstructInheritedInstance works for both interfaces and classes")]
        public static bool ConstructInheritedFromInterface(
            Type parentType,
            Assembly assembly,
            string typeName,
            out object instance)
        {
            // Always uses the interface search, so with a class as parentType no type matches and
            // false is returned.
            Type[] types = FindInheritedFromInterface(parentType, assembly);

            foreach (Type type in types)
            {
                if (type.Name == typeName)
                {
                    instance = Activator.CreateInstance(type);
                    return true;
                }
            }

            instance = null;
            return false;
        }

        [Obsolete("Not used anymore, ConstructInheritedInstance works for both interfaces and classes")]
        public static bool ConstructInheritedFromInterface(
            Type parentType,
            Assembly assembly, 
            string typeName, 
            string propertyName, 
            out object instance)
        {
            Type[] types = FindInheritedFromInterface(parentType, assembly);
            return ConstructInheritedInstance(
                types, typeName, propertyName, out instance);
        }

        /// <summary>
        /// Reads the named public property of each new instance as a string; for example, with
        /// typeName "Foo", a type whose property yields "Bar" is built and discarded, then one
        /// yielding "Foo" ends the search with that instance.
        /// </summary>
        static bool ConstructInheritedInstance(Type[] types,
            string typeName,
            string propertyName,
            out object instance)
        {
            // An empty candidate list fails without logging, unlike a non-empty list with no
            // match.
            if (types.Length == 0)
            {
                instance = null;
                return false;
            }

            string t;
            foreach (Type type in types)
            {
                try
                {
                    // Only MissingMethodException skips a type; any other exception from a
                    // constructor propagates to the caller.
                    instance = Activator.CreateInstance(type);
                }
                catch(System.MissingMethodException)
                {
                    // some classes may have ctors with signatures*, from derived classes
                    // they should not be scanned here however
                    // * for ex. 1 ctor requiring an output parameter amd another requiring an input
                    continue;
                }
 

                // check the type reg field
                PropertyInfo propInfo = instance.GetType().GetProperty(propertyName);

                // A missing property is logged, and the loop goes on with the remaining
                // candidates.
                if (propInfo == null)
                {
                    EZLogger.Error("Field named " + propertyName 
                        + " was not found in " + type.Name
                        + ". Please, make sure the field exists and has a public getter!");
                    continue;
                }


                 t = (string) propInfo.GetValue(instance, null);
                // The == comparison is ordinal and case-sensitive.
                if (t == typeName)
                {
                    // match, return
                    return true;
                }
            }

            // The out parameter is reset here because it may still hold the last non-matching
            // instance.
            EZLogger.Error("Instance type named "+ typeName + " was not found! Ensure field '" +  propertyName + "' exists, has a public getter and  has a unique string value per class.");
            instance = null;
            return false;
        }
    }
}
