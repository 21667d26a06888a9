using System;
using System.Xml;
using FenbeRa.Xml;

namespace FenbeRa.SystemUtils
{
	[Obsolete("Use FenbeRa.SystemUtils.Plugins namespace instead")]
	public class InheritedClassLoader
	{
		public InheritedClassLoader()
		{
		}

		public static void Save(ISerializedParent obj, XmlSaveFile saveFile, XmlElement parent)
		{
			XmlUtils.AppendAttribute(saveFile.XmlDoc, parent, "TypeName", obj.TypeName);
		}

		/// <summary>
		/// The lookup order is: assemblyToUse, then InheritedFinder.ApplicationAssembly, then a
		/// plain new T() whose TypeName matches. The fallback instance is returned without calling
		/// Load on it.
		/// </summary>
		public static bool Load<T>(out T loadedObject, XmlLoadFile loadFile, XmlNode parent, System.Reflection.Assembly assemblyToUse) where T : class, ISerializedParent, new()
		{
			if (assemblyToUse == null)
			{
				loadedObject = null;
				return false;
			}

			// 1. Sprawdzam czy te same typy
			if (!XmlUtils.GetNodeAttribute(parent, "TypeName", out string typeName))
			{
				loadedObject = null;
				return false;
			}

			// Tworzymy obiekt w zależności od typu ( gdyby zapisane były inne typy niż utworzone konstruktorem, mogłyby nad tym zapanować próbujemy złapać TypeName w InheritedClassFinder.AssemblyUtils )
			// 2. Czytamy w assembly statycznym
			object tmpObj;
			if (!InheritedFinder.ConstructInheritedInstance(typeof(ISerializedParent), assemblyToUse, typeName, "AcquioutlineCore.SystemUtils.InheritedClassLoader", out tmpObj))
			{
				// 3. Sprawdzam w bieżącym assembly w którym pracuję
				if (InheritedFinder.ApplicationAssembly == null || !InheritedFinder.ConstructInheritedInstance(typeof(ISerializedParent), InheritedFinder.ApplicationAssembly, typeName, "AcquioutlineCore.SystemUtils.InheritedClassLoader", out tmpObj))
				{
					// 4. Próbuję załadować obiekt typu bazowego
					T tmpParent = new T();
					if (tmpParent.TypeName == typeName)
					{
						loadedObject = tmpParent;
						return true;
					}

					loadedObject = null;
					EZLogger.Error("InheritedClassLoader.Load - Nie zaladowano obiektu o TypeName: " + typeName);
					return false;
				}
			}

			// The cast throws if the constructed type is not T.
			loadedObject = (T)tmpObj;

			if (!loadedObject.Load(loadFile, parent))
			{
				// On failure, loadedObject still holds the partly loaded instance even though
				// false is returned.
				EZLogger.Error("InheritedClassLoader.Load - Nie zaladowano obiektu o TypeName: " + typeName);
				return false;
			}

			return true;
		}
	}
}
