/*
 * Reflection and serialization helpers: deep copy and byte-level equality through BinaryFormatter
 * round-trips, the unmanaged size of value types, and a name-to-Type resolver. TryFindType keeps
 * typeCache keyed by the upper-cased name, seeded with six primitive aliases, and guards it with
 * typeLock so a miss holds an upgradeable read while it searches and takes the write lock only to
 * store a found type. Names that resolve to nothing are never cached, so asking again for a
 * missing name rescans the assemblies each time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace PRIRONOR.Util
{
	public static class ObjectUtil
	{
		/// <summary>
		/// Keys are upper-case because TryFindType upper-cases its input first, e.g. "int" becomes
		/// "INT" and maps to typeof(int).
		/// </summary>
		private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>()
		{
			{ "LONG", typeof(long) },
			{ "INT", typeof(int) },
			{ "STRING", typeof(string) },
			{ "DOUBLE", typeof(double) },
			{ "DECIMAL", typeof(decimal) },
			{ "FLOAT", typeof(float) }
		};
		/// <summary>
		/// Only one thread can hold a ReaderWriterLockSlim in upgradeable mode at a time, so
		/// concurrent TryFindType calls run one after another.
		/// </summary>
		private static ReaderWriterLockSlim typeLock = new ReaderWriterLockSlim();

		/// <summary>
		/// The check uses the static type T, not the runtime type of source; Serialize still throws
		/// if the object graph contains a non-serializable member.
		/// </summary>
		public static T DeepClone<T>(T source)
		{
			if (!typeof(T).IsSerializable)
				throw new ArgumentException("The type must be serializable.", "source");

			if (source == null)
				return default(T);

			IFormatter formatter = new BinaryFormatter();
			using (Stream stream = new MemoryStream())
			{
				formatter.Serialize(stream, source);
				// Rewinds so Deserialize reads from the first byte; after Serialize the position
				// is at the end.
				stream.Seek(0, SeekOrigin.Begin);
				return (T)formatter.Deserialize(stream);
			}
		}

		/// <summary>
		/// Two objects count as equal only when their binary serializations are byte-for-byte
		/// identical.
		/// </summary>
		public static bool DeepEquals<T>(T A, T B)
		{
			if (!typeof(T).IsSerializable)
				throw new ArgumentException("The type must be serializable.", "A and B");

			if (A == null && B == null)
				return true;
			if (A == null || B == null)
				return false;

			IFormatter formatter = new BinaryFormatter();
			using (Stream streamA = new MemoryStream())
			{
				using (Stream streamB = new MemoryStream())
				{
					formatter.Serialize(streamA, A);
					streamA.Seek(0, SeekOrigin.Begin);
					formatter.Serialize(streamB, B);
					streamB.Seek(0, SeekOrigin.Begin);

					// Comparing lengths first lets the loop assume both streams hold the same
					// number of bytes; it then reads both in step from position 0.
					if (streamA.Length != streamB.Length)
						return false;

					long length = streamA.Length;
					for (int i = 0; i < length; i++)
					{
						if (streamA.ReadByte() != streamB.ReadByte())
							return false;
					}
					return true;
				}
			}
		}

		/// <summary>
		/// Enums report the size of their underlying integral type, so an enum backed by byte gives
		/// 1; reference types give 0.
		/// </summary>
		public static int GetTypeSize(Type type)
		{
			if (type.IsEnum)
				return Marshal.SizeOf(Enum.GetUnderlyingType(type));
			if (type.IsValueType)
				return Marshal.SizeOf(type);
			return 0;
		}

		/// <summary>
		/// Lookup order is the cache, then DefaultAssembly by full name, then DefaultAssembly and
		/// every loaded assembly in turn. A name containing '.' is matched as a full name through
		/// case-insensitive GetType; otherwise it is compared with the simple Name of exported
		/// types, ignoring case.
		/// </summary>
		public static bool TryFindType(string typeName, out Type resultType, Assembly DefaultAssembly = null)
		{
			typeName = typeName.ToUpper();
			resultType = null;
			typeLock.EnterUpgradeableReadLock();
			try
			{
				if (!typeCache.TryGetValue(typeName, out resultType))
				{
					if (DefaultAssembly == null || null == (resultType = DefaultAssembly.GetType(typeName, false, true)))
					{
						List<Assembly> assemblies = new List<Assembly>();
						if (DefaultAssembly != null)
							assemblies.Add(DefaultAssembly);
						assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());

						if (typeName.Contains('.'))
						{
							foreach (Assembly assembly in assemblies)
							{
								resultType = assembly.GetType(typeName, false, true);
								if (resultType != null)
									break;
							}
						}
						else
						{
							foreach (Assembly assembly in assemblies)
							{
								try
								{
									// Dynamic assemblies are skipped because GetExportedTypes is
									// not supported on them.
									if (!assembly.IsDynamic)
										resultType = assembly.GetExportedTypes().FirstOrDefault(T => T.Name.Equals(typeName, StringComparison.InvariantCultureIgnoreCase));
									if (resultType != null)
										break;
								}
								catch (Exception ex)
								{
									// A failure in one assembly is logged and the search moves on
									// to the next.
									MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "typeName=" + typeName + ", a.FullName=" + assembly.FullName);
									MTError.AddError(err);
									Trace.WriteLine("ObjectUtil.TypeFindType ERROR Full Stack: " + MiscUtil.StackTrace);
								}
							}
						}
					}

					// The write lock is taken while the upgradeable lock is still held, which is
					// the permitted upgrade path; only a non-null result is stored.
					typeLock.EnterWriteLock();
					try
					{
						if (resultType != null)
							typeCache[typeName] = resultType;
					}
					finally
					{
						typeLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				typeLock.ExitUpgradeableReadLock();
			}
			return resultType != null;
		}
	}
}
