/*
 * Keeps a static map from implementation type to interface type. It fills the map by scanning an
 * assembly file, or every loaded assembly, for types that implement an interface, and creates
 * instances of a registered type by reflection. A static constructor hooks AssemblyResolve so that
 * dependencies the runtime cannot find are sought among loaded assemblies and then in
 * AssemblyPath. CreateInstance returns null until a registration has been made for its interface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ralvidor.CommonData.MEFPlugin
{
	/// <summary>
	/// Простая реализация MEF
	/// </summary>
	public class InstanceFactory
	{
		public static string AssemblyPath { get; set; } = "";

		/// <summary>
		/// Зарегистрированные типы: реализация -> интерфейс
		/// </summary>
		private static Dictionary<Type, Type> Dict = new Dictionary<Type, Type>();
		/// <summary>
		/// Runs once before the class is first used, so the resolve hook is in place before any
		/// RegisterType call loads an assembly.
		/// </summary>
		static InstanceFactory()
		{
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
		}
		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			Console.WriteLine("CurrentDomain_AssemblyResolve() " + args.RequestingAssembly?.ToString() + " " + args.Name);
			string asmName = args.Name;
			if (asmName.Contains(".resources"))
			{
				return null;  // ignore satelite assemblies.
			}

			// try loaded ones first:
			Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == asmName);
			if (asm != null)
			{
				return asm;
			}

			// now try loading the assembly from AssemblyPath
			string name = asmName.Split(',')[0];
			string path = Path.Combine(AssemblyPath, name + ".dll");
			if (!File.Exists(path))
			{
				path = Path.Combine(AssemblyPath, name + ".exe");
			}
			Assembly assembly = null;
			if (File.Exists(path))
			{
				try
				{
					assembly = Assembly.LoadFrom(path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
					assembly = null;
				}
			}
			else
			{
				Console.WriteLine("Assembly not found: " + path);
				return null;
			}

			return assembly;
		}
		public static bool RegisterType<T>(string AssemblyFileName, Version factoryVersion, bool ThrowEnabled, bool RemovePrevious) where T : class
		{
			bool res = false;
			// With ThrowEnabled false, any failure, such as a version mismatch or an unreadable
			// file, becomes a false result instead of an exception.
			if (!ThrowEnabled)
			{
				try
				{
					res = RegisterType<T>(AssemblyFileName, factoryVersion, RemovePrevious);
				}
				catch (Exception )
				{
					res = false;
				}
			}
			else
			{
				res = RegisterType<T>(AssemblyFileName, factoryVersion, RemovePrevious);
			}
			return res;
		}
		/// <summary>
		/// Регистрация типов из указанной сборки, реализующих интерфейс
		/// </summary>
		/// <typeparam name="T">Тип интерфейса, который реализуется дабы получить эксемпляр.</typeparam>
		/// <param name="assemblyFileName">Путь к файлу сборки</param>
		private static bool RegisterType<T>(string assemblyFileName, Version factoryVersion, bool RemovePrevious) where T : class
		{
			var InterfaceType = typeof(T);
			bool res = false;
			// Every implementation registered for T is removed, so the check below treats T as
			// not registered.
			if (RemovePrevious && Dict.ContainsValue(InterfaceType))
			{
				foreach (var prev in Dict.Where(i => i.Value == typeof(T)).Select(i => i.Key).ToList())
				{
					Dict.Remove(prev);
				}
			}
			// When T already has an entry, nothing is loaded and true is returned, even if
			// assemblyFileName names another file.
			if (!Dict.ContainsValue(InterfaceType))
			{
				// GetAssemblyName reads the file's identity without loading the assembly into the
				// domain.
				AssemblyName LinkedDllName = AssemblyName.GetAssemblyName(assemblyFileName);

				if (factoryVersion != null)
				{
					if (factoryVersion.Major != LinkedDllName.Version.Major || factoryVersion.Minor != LinkedDllName.Version.Minor || factoryVersion.Build != LinkedDllName.Version.Build)
					{
						throw new Exception("Different assembly versions " + factoryVersion.ToString() + " " + LinkedDllName.Version.ToString());
					}
				}

				Assembly a = AppDomain.CurrentDomain.GetAssemblies().Where(loaded => AssemblyName.ReferenceMatchesDefinition(LinkedDllName, loaded.GetName())).FirstOrDefault();
				if(a == null)
				{
					// The load goes by identity, not by path; if normal probing misses it, the
					// AssemblyResolve hook looks in AssemblyPath, not in the folder of
					// assemblyFileName.
					a = AppDomain.CurrentDomain.Load(LinkedDllName);
				}
				if (a != null)
				{
					foreach (Type t in a.GetTypes())
					{
						if (t.GetInterfaces().Contains(InterfaceType))
						{
							// Keys are implementation types, so a type can be registered under one
							// interface only; Add throws when it is already a key.
							Dict.Add(t, InterfaceType);
							res = true;
						}
					}
				}
			}
			else
			{
				res = true;
			}
			return res;
		}

		/// <summary>
		/// Регистрация типов из уже загруженных сборок, реализующих интерфейс
		/// </summary>
		/// <typeparam name="T">Тип интерфейса, который реализуется дабы получить эксемпляр.</typeparam>
		public static bool RegisterType<T>() where T : class
		{
			Type InterfaceType = typeof(T);
			bool res = false;

			try
			{
				if (!Dict.ContainsValue(InterfaceType))
				{
					Assembly[] vsAssemblies = AppDomain.CurrentDomain.GetAssemblies();
					foreach (Assembly a in vsAssemblies)
					{
						// GetTypes can throw for an assembly whose types cannot all load; the
						// catch then returns false, and the entries added so far stay.
						foreach (Type t in a.GetTypes())
						{
							if (t.GetInterfaces().Contains(InterfaceType))
							{
								Dict.Add(t, InterfaceType);
								res = true;
							}
						}
					}
				}
				else
				{
					res = true;
				}
			}
			catch (Exception)
			{
				res = false;
			}

			return res;
		}
		
		/// <summary>
		/// Получения экземпляра (объекта) зарегистрированного типа
		/// </summary>
		/// <typeparam name="T">Тип интерфейса, который реализуется дабы получить эксемпляр.</typeparam>
		public static T CreateInstance<T>(Object[] Args = null) where T : class
		{
			T result = null;
			if (Dict.ContainsValue(typeof(T)))
			{
				// The first match in the dictionary's enumeration is used; Args must fit one of
				// its constructors, or Activator throws.
				result = (T)Activator.CreateInstance(Dict.Where(i => i.Value == typeof(T)).Select(i => i.Key).FirstOrDefault(), Args);
			}
			return result;
		}

		public static T CreateInstance<T>(string InstanceName, Object[] Args = null) where T : class
		{
			T result = null;
			if (Dict.ContainsValue(typeof(T)))
			{
				// InstanceName is compared with Type.Name, which has no namespace; when no
				// registered type has that name, Activator.CreateInstance gets null and throws
				// ArgumentNullException.
				result = (T)Activator.CreateInstance(Dict.Where(i => i.Value == typeof(T)).Select(i => i.Key).FirstOrDefault(t => t.Name == InstanceName), Args); 
			}
			return result;
		}
	}
}
