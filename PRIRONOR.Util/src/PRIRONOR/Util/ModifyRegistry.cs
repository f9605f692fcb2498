/*
 * Reads and writes values under one registry path: SubKey beneath BaseRegistryKey, which by
 * default is the local-machine hive with a SOFTWARE path built from the application's company and
 * product names. Readers take the stored text and convert it to the requested type, falling back
 * to a default when the value or key is missing; some overloads take a child path appended to
 * SubKey. Errors inside the registry calls go through ProcessException. By default it rethrows;
 * otherwise it can show a message box, and the method then returns null, false or 0.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PRIRONOR.Util
{
	public class ModifyRegistry
	{
		public bool ShowError
		{
			get { return _showError; }
			set { _showError = value; }
		}

		public bool ThrowExceptionOnError
		{
			get { return _throwExceptionOnError; }
			set { _throwExceptionOnError = value; }
		}

		public string SubKey
		{
			get { return subKey; }
			set { subKey = value; }
		}

		public RegistryKey BaseRegistryKey
		{
			get { return baseRegistryKey; }
			set { baseRegistryKey = value; }
		}

		//*****************************************
		// To read a registry key.
		// input:KeyName (string)
		// output:value (string)
		//*****************************************
		/// <summary>
		/// A value of any type kept as text (as its type converter writes it); DefaultValue when the
		/// value is missing or does not convert.
		/// </summary>
		public T GetValue<T>(string KeyName, T DefaultValue)
		{
			string value = ReadFromSubKey(subKey, KeyName);
			if (string.IsNullOrEmpty(value)) return DefaultValue;
			try
			{
				// Conversion uses the invariant culture, so a stored "1.5" reads as the double 1.5
				// whatever the machine's locale.
				return (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
			}
			catch (Exception)
			{
				return DefaultValue;
			}
		}

		public string ReadString(string KeyName)
		{
			return ReadFromSubKey(subKey, KeyName);
		}

		public string ReadString(string KeyName, string DefaultValue)
		{
			string value = ReadFromSubKey(subKey, KeyName);
			// An empty stored string counts as missing and is replaced by the default.
			if (string.IsNullOrEmpty(value)) value = DefaultValue;
			return value;
		}

		public string ReadString(string passedSubKey, string KeyName, string DefaultValue)
		{
			if (string.IsNullOrEmpty(passedSubKey))
				return ReadString(KeyName, DefaultValue);
			// The child path is appended below SubKey; with SubKey "SOFTWARE\A\B" and child "X",
			// the read goes to "SOFTWARE\A\B\X".
			string value = ReadFromSubKey($"{subKey}\\{passedSubKey}", KeyName);
			if (string.IsNullOrEmpty(value)) value = DefaultValue;
			return value;
		}

		public long ReadLong(string KeyName)
		{
			return ReadLong(KeyName, 0L);
		}

		public long ReadLong(string KeyName, long DefaultValue)
		{
			long retval = DefaultValue;
			string value = ReadFromSubKey(subKey, KeyName);
			if (!string.IsNullOrEmpty(value))
			{
				StringExtensions.TryParse(value, out retval);
			}
			return retval;
		}

		public double ReadDouble(string KeyName, double DefaultValue)
		{
			double retval = DefaultValue;
			string value = ReadFromSubKey(subKey, KeyName);
			if (!string.IsNullOrEmpty(value))
			{
				StringExtensions.TryParse(value, out retval);
			}
			return retval;
		}

		public long ReadLong(string passedSubKey, string KeyName, long DefaultValue)
		{
			if (string.IsNullOrEmpty(passedSubKey))
				return ReadLong(KeyName, DefaultValue);
			long retval = DefaultValue;
			string value = ReadFromSubKey($"{subKey}\\{passedSubKey}", KeyName);
			if (!string.IsNullOrEmpty(value))
			{
				StringExtensions.TryParse(value, out retval);
			}
			return retval;
		}

		public int ReadInt(string KeyName)
		{
			return ReadInt(KeyName, 0);
		}

		public int ReadInt(string KeyName, int DefaultValue)
		{
			int retval = DefaultValue;
			string value = ReadFromSubKey(subKey, KeyName);
			if (!string.IsNullOrEmpty(value))
			{
				// int.TryParse sets retval to 0 when the text does not parse, so a non-numeric
				// value yields 0 rather than DefaultValue.
				int.TryParse(value, out retval);
			}
			return retval;
		}

		public int ReadInt(string passedSubKey, string KeyName, int DefaultValue)
		{
			if (string.IsNullOrEmpty(passedSubKey))
				return ReadInt(KeyName, DefaultValue);
			int retval = DefaultValue;
			string value = ReadFromSubKey($"{subKey}\\{passedSubKey}", KeyName);
			if (!string.IsNullOrEmpty(value))
			{
				int.TryParse(value, out retval);
			}
			return retval;
		}

		private string ReadFromSubKey(string passedSubKey, string KeyName)
		{
			RegistryKey rk = baseRegistryKey;
			// OpenSubKey opens read-only and sits outside the try, so an exception it throws
			// reaches the caller whatever ShowError and ThrowExceptionOnError say.
			using (var sk1 = rk.OpenSubKey(passedSubKey))
			{
				if (sk1 == null)
				{
					return null;
				}
				else
				{
					try
					{
						var val = sk1.GetValue(KeyName);
						// A value of any registry kind comes back through ToString, so a number
						// stored as a DWORD reads as its decimal text.
						return (val == null) ? null : val.ToString();
					}
					catch (Exception e)
					{
						ProcessException(e, "Reading registry " + KeyName);
						return null;
					}
				}
			}
		}

		public string[] GetSubKeyNames(string passedSubKey)
		{
			RegistryKey rk = baseRegistryKey;
			// Null is returned both for a missing key and when ProcessException does not rethrow.
			using (RegistryKey sk1 = rk.OpenSubKey($"{subKey}\\{passedSubKey}"))
			{
				if (sk1 != null)
				{
					try
					{
						return sk1.GetSubKeyNames();
					}
					catch (Exception e)
					{
						ProcessException(e, "Reading registry GetSubKeyNames" + passedSubKey);
					}
				}
			}
			return null;
		}

		//*****************************************
		// To write a registry key.
		// input: KeyName (string) , Value (object)
		// output: true or false
		//*****************************************
		public bool Write(string KeyName, object Value)
		{
			// An empty child path makes the write target SubKey itself.
			return Write("", KeyName, Value);
		}

		public bool Write(string passedSubKey, string KeyName, object Value)
		{
			string useSubKey = null;
			if (string.IsNullOrEmpty(passedSubKey))
				useSubKey = subKey;
			else
				useSubKey = $"{subKey}\\{passedSubKey}";

			try
			{
				RegistryKey rk = baseRegistryKey;
				// CreateSubKey opens the key for writing and creates any missing levels of the
				// path; SetValue picks the registry kind from the runtime type of Value.
				using (RegistryKey sk1 = rk.CreateSubKey(useSubKey))
				{
					sk1.SetValue(KeyName, Value);
				}

				return true;
			}
			catch (Exception e)
			{
				ProcessException(e, "Writing registry " + KeyName);
				return false;
			}
		}

		//**********************************************
		// To delete a registry value.
		// input: KeyName (string)
		// output: true or false
		//*********************************************+
		public bool DeleteKey(string KeyName)
		{
			try
			{
				RegistryKey rk = baseRegistryKey;
				// CreateSubKey creates SubKey if it is missing. DeleteValue then throws when the
				// named value does not exist, and that exception is rethrown by default or turned
				// into false.
				using (RegistryKey sk1 = rk.CreateSubKey(subKey))
				{
					if (sk1 == null)
						return true;
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'DeleteValue(string)' is unsupported on: 'ios', 'maccatalyst', 'tvos', 'freebsd'
					sk1.DeleteValue(KeyName);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'DeleteValue(string)' is unsupported on: 'ios', 'maccatalyst', 'tvos', 'freebsd'
				}

				return true;
			}
			catch (Exception e)
			{
				ProcessException(e, "Deleting SubKey " + subKey);
				return false;
			}
		}

		//***************************
		// To delete registry sub keys.
		// input: void
		// output: true or false
		//***************************+
		public bool DeleteSubKeyTree()
		{
			try
			{
				RegistryKey rk = baseRegistryKey;
				// A missing SubKey counts as success; otherwise SubKey and every key below it are
				// removed from the base key.
				using (RegistryKey sk1 = rk.OpenSubKey(subKey))
				{
					if (sk1 != null)
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'RegistryKey.DeleteSubKeyTree(string)' is unsupported on: 'ios', 'maccatalyst', 'tvos', 'freebsd'
						rk.DeleteSubKeyTree(subKey);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'RegistryKey.DeleteSubKeyTree(string)' is unsupported on: 'ios', 'maccatalyst', 'tvos', 'freebsd'
				}

				return true;
			}
			catch (Exception e)
			{
				ProcessException(e, "Deleting SubKey " + subKey);
				return false;
			}
		}

		//*********************
		// To retrive the count of sub keys.
		// input: void
		// output: int
		//*********************
		public int SubKeyCount()
		{
			try
			{
				RegistryKey rk = baseRegistryKey;
				using (RegistryKey sk1 = rk.OpenSubKey(subKey))
				{
					// Counts only the immediate children of SubKey; a missing key gives 0.
					if (sk1 != null)
						return sk1.SubKeyCount;
					else
						return 0;
				}
			}
			catch (Exception e)
			{
				ProcessException(e, "Retriving subkeys of " + subKey);
				return 0;
			}
		}

		//************************
		// To retrive the count of values.
		// input: void
		// output: int
		//************************
		public int ValueCount()
		{
			try
			{
				RegistryKey rk = baseRegistryKey;
				using (RegistryKey sk1 = rk.OpenSubKey(subKey))
				{
					// A missing key and a swallowed error both give 0.
					if (sk1 != null)
						return sk1.ValueCount;
					else
						return 0;
				}
			}
			catch (Exception e)
			{
				ProcessException(e, "Retriving keys of " + subKey);
				return 0;
			}
		}

		//****************************+
		// To process the exceptions
		//****************************
		private void ProcessException(Exception e, string Title)
		{
			if (_throwExceptionOnError)
			{
				// Rethrowing through ExceptionDispatchInfo keeps the original stack trace, and
				// because it leaves the method, the message box appears only when throwing is
				// turned off.
				ExceptionDispatchInfo.Capture(e).Throw();
			}
			if (_showError)
			{
				MessageBox.Show(e.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		//**************************************
		// Here goes all the variables
		private bool _showError = false;
		private bool _throwExceptionOnError = true;
		/// <summary>
		/// Built once from the application's company and product names, so every instance starts on
		/// the same path until SubKey is set.
		/// </summary>
		private string subKey = @"SOFTWARE\" + Application.CompanyName + @"\" + Application.ProductName;
		private RegistryKey baseRegistryKey = Registry.LocalMachine;
	}
}
