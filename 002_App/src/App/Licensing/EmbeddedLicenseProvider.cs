/*
 * Builds hardware-bound license keys and supplies helpers for reading assembly metadata, locating
 * the entry executable and reporting messages. Each of the three key builders works under one
 * shared lock and produces a 29-character key of six four-hex-digit groups separated by hyphens. A
 * builder either slices a cached key through SliceKeyGroups, or computes each group from two bytes
 * of CryptoProvider.azu applied to a machine identifier. When a group's identifier is switched
 * off, filler bytes are derived from the key text built so far. BuildActiveKey picks the builder
 * from GetKeyMode, and the location helper caches its result in cachedLocation.
 */
using Support;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;

namespace App.Licensing
{
	internal partial class EmbeddedLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Returns one metadata value of the assembly as a string, chosen by comparing
		/// attributeType against a fixed set of types; an unrecognised type gives an empty string.
		/// Any failure, such as the assembly lacking the requested attribute, also gives an empty
		/// string instead of an exception.
		/// </summary>
		private string GetAssemblyAttribute(Assembly assembly, Type attributeType)
		{
			try
			{
				if (attributeType == typeof(AssemblyCompanyAttribute))
				{
					// Indexing [0] throws when the attribute is absent; the catch below turns that
					// into an empty string.
					AssemblyCompanyAttribute assemblyCompanyAttribute = (AssemblyCompanyAttribute)assembly.GetCustomAttributes(attributeType, false)[0];
					return assemblyCompanyAttribute.Company.ToString();
				}
				if (attributeType == typeof(AssemblyCopyrightAttribute))
				{
					AssemblyCopyrightAttribute assemblyCopyrightAttribute = (AssemblyCopyrightAttribute)assembly.GetCustomAttributes(attributeType, false)[0];
					return assemblyCopyrightAttribute.Copyright.ToString();
				}
				if (attributeType == typeof(AssemblyDescriptionAttribute))
				{
					AssemblyDescriptionAttribute assemblyDescriptionAttribute = (AssemblyDescriptionAttribute)assembly.GetCustomAttributes(attributeType, false)[0];
					return assemblyDescriptionAttribute.Description.ToString();
				}
				if (attributeType == typeof(AssemblyProductAttribute))
				{
					AssemblyProductAttribute assemblyProductAttribute = (AssemblyProductAttribute)assembly.GetCustomAttributes(attributeType, false)[0];
					return assemblyProductAttribute.Product.ToString();
				}
				if (attributeType == typeof(AssemblyTitleAttribute))
				{
					AssemblyTitleAttribute assemblyTitleAttribute = (AssemblyTitleAttribute)assembly.GetCustomAttributes(attributeType, false)[0];
					return assemblyTitleAttribute.Title.ToString();
				}
				if (attributeType == typeof(AssemblyTrademarkAttribute))
				{
					AssemblyTrademarkAttribute assemblyTrademarkAttribute = (AssemblyTrademarkAttribute)assembly.GetCustomAttributes(attributeType, false)[0];
					return assemblyTrademarkAttribute.Trademark.ToString();
				}
				// The version comes from the assembly name rather than from an attribute instance,
				// so this branch works even when no AssemblyVersionAttribute object can be read.
				if (attributeType == typeof(AssemblyVersionAttribute))
				{
					Version version = assembly.GetName().Version;
					return version.ToString().Replace(".0.0", "").Replace(".0", "");
				}
				// AssemblyName is not an attribute; passing its type selects the assembly's simple
				// name.
				if (attributeType == typeof(AssemblyName))
				{
					return assembly.GetName().Name;
				}
				return "";
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Writes to standard error, so the message never reaches standard output.
		/// </summary>
		internal static void ShowMessage(string message)
		{
			Console.Error.WriteLine(message);
		}

		/// <summary>
		/// Writes text into the current ASP.NET response only when a request context exists.
		/// Outside a web request it does nothing, and any exception from writing is swallowed so
		/// callers never fail here.
		/// </summary>
		internal static void WriteToResponse(string txt)
		{
			try
			{
				if (HttpContext.Current != null && HttpContext.Current.Response != null)
				{
					HttpContext.Current.Response.Write(txt);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Resolves the path of the process's entry executable once and keeps it in cachedLocation
		/// for later calls. If an exception escapes before the field is assigned, an empty string
		/// is returned and the field stays null, so the next call tries again.
		/// </summary>
		private static string GetEntryAssemblyPath()
		{
			try
			{
				if (cachedLocation == null)
				{
					Assembly entryAssembly = Assembly.GetEntryAssembly();
					// GetEntryAssembly can be null, for example when managed code runs inside a
					// host that is not a managed executable, so the module file name is queried
					// instead.
					if (entryAssembly == null)
					{
						try
						{
							// The buffer is sized to 260 characters and its capacity is passed as
							// the length limit.
							StringBuilder stringBuilder = new StringBuilder(260);
							EmbeddedLicenseProvider.GetModuleFileName(global::System.IntPtr.Zero, stringBuilder, stringBuilder.Capacity);
							cachedLocation = Path.GetFullPath(stringBuilder.ToString());
						}
						catch
						{
							// If the module query throws, the code base of the assembly holding
							// this provider is used instead.
							string escapedCodeBase = typeof(EmbeddedLicenseProvider).Assembly.EscapedCodeBase;
							Uri uri = new Uri(escapedCodeBase);
							// Only file URIs are turned into local paths; other schemes keep their
							// URI text.
							if (uri.Scheme == "file")
							{
								cachedLocation = EmbeddedLicenseProvider.ToLocalFilePath(escapedCodeBase);
							}
							else
							{
								cachedLocation = uri.ToString();
							}
						}
					}
					else
					{
						string escapedCodeBase2 = entryAssembly.EscapedCodeBase;
						Uri uri2 = new Uri(escapedCodeBase2);
						if (uri2.Scheme == "file")
						{
							cachedLocation = EmbeddedLicenseProvider.ToLocalFilePath(escapedCodeBase2);
						}
						else
						{
							cachedLocation = uri2.ToString();
						}
					}
				}
				return cachedLocation;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Converts a code-base URI into a local file path. Appending Fragment restores any part
		/// after a '#' that Uri separated from LocalPath.
		/// </summary>
		internal static string ToLocalFilePath(string codeBase)
		{
			Uri uri = new Uri(codeBase);
			return uri.LocalPath + uri.Fragment;
		}

		/// <summary>
		/// Variant A key builder. Each included identifier contributes bytes 3 and 11 of its azu
		/// result. The fifth group uses GetDiskId and the third uses GetProcessorId. The first
		/// group always comes from GetSystemUuid and is "0000" when that identifier is excluded.
		/// </summary>
		internal static string BuildLicenseKeyFromCache(bool includeDisk, bool includeSecondId, bool includeBoard, bool includeFourthId, bool includeUuid, bool includeBios, bool useCache)
		{
			string result;
			// All three builders lock the same object, so cache reads and hardware queries never
			// run concurrently with each other.
			lock (EmbeddedLicenseProvider.SyncRoot())
			{
				// Only a cached key of at least 29 characters is sliced, because SliceKeyGroups
				// reads up to offset 28. With useCache false, the key is always recomputed.
				if (useCache && (EmbeddedLicenseProvider.cachedKeyA != null) && (EmbeddedLicenseProvider.cachedKeyA.Length >= 29))
				{
					result = EmbeddedLicenseProvider.SliceKeyGroups(EmbeddedLicenseProvider.cachedKeyA, includeDisk, includeSecondId, includeBoard, includeFourthId, includeUuid, includeBios);
				}
				else
				{
					string text = "";
					if (includeUuid)
					{
						byte[] array = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetSystemUuid()));
						// A byte is written as uppercase hex and padded to two digits, so 0x0A
						// becomes "0A" and each group has exactly four characters.
						text += array[3].ToString("X").PadLeft(2, '0');
						text = text + array[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						text += "0000-";
					}
					if (includeDisk)
					{
						byte[] array2 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetDiskSerial()));
						text += array2[3].ToString("X").PadLeft(2, '0');
						text = text + array2[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						// A group whose identifier is excluded is filled from azu of the key text
						// built so far. The filler therefore depends on the earlier groups, and
						// changing any earlier group changes every later filler.
						byte[] array3 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array3[6].ToString("X").PadLeft(2, '0');
						text = text + array3[7].ToString("X").PadLeft(2, '0') + "-";
					}
					if (includeSecondId)
					{
						byte[] array4 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetProcessorId()));
						text += array4[3].ToString("X").PadLeft(2, '0');
						text = text + array4[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						byte[] array5 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array5[15].ToString("X").PadLeft(2, '0');
						text = text + array5[7].ToString("X").PadLeft(2, '0') + "-";
					}
					if (includeBoard)
					{
						byte[] array6 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetBoardSerial()));
						text += array6[3].ToString("X").PadLeft(2, '0');
						text = text + array6[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						byte[] array7 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array7[2].ToString("X").PadLeft(2, '0');
						text = text + array7[14].ToString("X").PadLeft(2, '0') + "-";
					}
					if (includeFourthId)
					{
						byte[] array8 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetDiskId()));
						text += array8[3].ToString("X").PadLeft(2, '0');
						text = text + array8[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						byte[] array9 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array9[1].ToString("X").PadLeft(2, '0');
						text = text + array9[9].ToString("X").PadLeft(2, '0') + "-";
					}
					// The sixth group ends without a hyphen, giving 6×4 digits plus 5 separators =
					// 29 characters.
					if (includeBios)
					{
						byte[] array10 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetBiosSerial()));
						text += array10[3].ToString("X").PadLeft(2, '0');
						text += array10[11].ToString("X").PadLeft(2, '0');
					}
					else
					{
						byte[] array11 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array11[6].ToString("X").PadLeft(2, '0');
						text += array11[8].ToString("X").PadLeft(2, '0');
					}
					result = text;
				}
			}
			return result;
		}

		/// <summary>
		/// Always returns an empty string.
		/// </summary>
		internal static string GetDefaultLabel()
		{
			return "";
		}

		/// <summary>
		/// Always returns "X". Because BuildActiveKey compares this against "V", it currently
		/// routes every call to variant C.
		/// </summary>
		internal static string GetKeyMode()
		{
			return "X";
		}

		/// <summary>
		/// Builds the key with caching enabled. Variant B is used when the mode is "V", otherwise
		/// variant C. The parameters pass through in the same order to both builders.
		/// </summary>
		internal static string BuildActiveKey(bool includeDisk, bool includeSecondId, bool includeBoard, bool includeFourthId, bool includeUuid, bool includeBios)
		{
			if (EmbeddedLicenseProvider.GetKeyMode() == "V")
			{
				return EmbeddedLicenseProvider.BuildKeyFromCacheB(includeDisk, includeSecondId, includeBoard, includeFourthId, includeUuid, includeBios, true);
			}
			return EmbeddedLicenseProvider.BuildKeyFromCacheC(includeDisk, includeSecondId, includeBoard, includeFourthId, includeUuid, includeBios, true);
		}

		/// <summary>
		/// Variant B key builder. It matches variant A except that the fifth group comes from
		/// GetMacAddress2 instead of GetDiskId, and it reads its cache from cachedKeyB.
		/// </summary>
		internal static string BuildKeyFromCacheB(bool includeDisk, bool includeSecondId, bool includeBoard, bool includeFourthId, bool includeUuid, bool includeBios, bool useCache)
		{
			string result;
			lock (EmbeddedLicenseProvider.SyncRoot())
			{
				if (useCache && (EmbeddedLicenseProvider.cachedKeyB != null) && (EmbeddedLicenseProvider.cachedKeyB.Length >= 29))
				{
					result = EmbeddedLicenseProvider.SliceKeyGroups(EmbeddedLicenseProvider.cachedKeyB, includeDisk, includeSecondId, includeBoard, includeFourthId, includeUuid, includeBios);
				}
				else
				{
					string text = "";
					if (includeUuid)
					{
						byte[] array = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetSystemUuid()));
						text += array[3].ToString("X").PadLeft(2, '0');
						text = text + array[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						text += "0000-";
					}
					if (includeDisk)
					{
						byte[] array2 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetDiskSerial()));
						text += array2[3].ToString("X").PadLeft(2, '0');
						text = text + array2[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						byte[] array3 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array3[6].ToString("X").PadLeft(2, '0');
						text = text + array3[7].ToString("X").PadLeft(2, '0') + "-";
					}
					if (includeSecondId)
					{
						byte[] array4 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetProcessorId()));
						text += array4[3].ToString("X").PadLeft(2, '0');
						text = text + array4[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						byte[] array5 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array5[15].ToString("X").PadLeft(2, '0');
						text = text + array5[7].ToString("X").PadLeft(2, '0') + "-";
					}
					if (includeBoard)
					{
						byte[] array6 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetBoardSerial()));
						text += array6[3].ToString("X").PadLeft(2, '0');
						text = text + array6[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						byte[] array7 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array7[2].ToString("X").PadLeft(2, '0');
						text = text + array7[14].ToString("X").PadLeft(2, '0') + "-";
					}
					if (includeFourthId)
					{
						byte[] array8 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetMacAddress2()));
						text += array8[3].ToString("X").PadLeft(2, '0');
						text = text + array8[11].ToString("X").PadLeft(2, '0') + "-";
					}
					else
					{
						byte[] array9 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array9[1].ToString("X").PadLeft(2, '0');
						text = text + array9[9].ToString("X").PadLeft(2, '0') + "-";
					}
					if (includeBios)
					{
						byte[] array10 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetBiosSerial()));
						text += array10[3].ToString("X").PadLeft(2, '0');
						text += array10[11].ToString("X").PadLeft(2, '0');
					}
					else
					{
						byte[] array11 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
						text += array11[6].ToString("X").PadLeft(2, '0');
						text += array11[8].ToString("X").PadLeft(2, '0');
					}
					result = text;
				}
			}
			return result;
		}

		/// <summary>
		/// Rebuilds a key from a cached full key, keeping the four characters of each selected
		/// group. Parameters are ordered so that the builders' arguments (disk, secondId, board,
		/// fourthId, uuid, bios) land on groups 2, 3, 4, 5, 1 and 6.
		/// </summary>
		internal static string SliceKeyGroups(string key, bool keepSecond, bool keepThird, bool keepFourth, bool keepFifth, bool keepFirst, bool keepSixth)
		{
			string text = "";
			// Groups start at offsets 0, 5, 10, 15, 20 and 25; each is four characters, followed
			// by a hyphen except the last.
			if (keepFirst)
			{
				text = key.Substring(0, 4) + "-";
			}
			else
			{
				// An excluded first group is the literal "0000", matching the builders.
				text += "0000-";
			}
			if (keepSecond)
			{
				text = text + key.Substring(5, 4) + "-";
			}
			else
			{
				// Filler groups use the same byte indices as the builders (6/7, 15/7, 2/14, 1/9,
				// 6/8). When the kept groups equal the freshly computed ones, a sliced key
				// therefore matches what a full rebuild with the same flags would produce.
				byte[] array = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
				text += array[6].ToString("X").PadLeft(2, '0');
				text = text + array[7].ToString("X").PadLeft(2, '0') + "-";
			}
			if (keepThird)
			{
				text = text + key.Substring(10, 4) + "-";
			}
			else
			{
				byte[] array2 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
				text += array2[15].ToString("X").PadLeft(2, '0');
				text = text + array2[7].ToString("X").PadLeft(2, '0') + "-";
			}
			if (keepFourth)
			{
				text = text + key.Substring(15, 4) + "-";
			}
			else
			{
				byte[] array3 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
				text += array3[2].ToString("X").PadLeft(2, '0');
				text = text + array3[14].ToString("X").PadLeft(2, '0') + "-";
			}
			if (keepFifth)
			{
				text = text + key.Substring(20, 4) + "-";
			}
			else
			{
				byte[] array4 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
				text += array4[1].ToString("X").PadLeft(2, '0');
				text = text + array4[9].ToString("X").PadLeft(2, '0') + "-";
			}
			if (keepSixth)
			{
				text += key.Substring(25, 4);
			}
			else
			{
				byte[] array5 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
				text += array5[6].ToString("X").PadLeft(2, '0');
				text += array5[8].ToString("X").PadLeft(2, '0');
			}
			return text;
		}

		/// <summary>
		/// Variant C key builder. The third group comes from GetMacAddress and the fifth from
		/// GetHostId, and it reads its cache from cachedKeyC. Unlike A and B, the cached branch
		/// returns directly from inside the lock.
		/// </summary>
		internal static string BuildKeyFromCacheC(bool includeDisk, bool includeSecondId, bool includeBoard, bool includeFourthId, bool includeUuid, bool includeBios, bool useCache)
		{
			string result;
			lock (EmbeddedLicenseProvider.SyncRoot())
			{
				if (useCache && (EmbeddedLicenseProvider.cachedKeyC != null) && (EmbeddedLicenseProvider.cachedKeyC.Length >= 29))
				{
					return EmbeddedLicenseProvider.SliceKeyGroups(EmbeddedLicenseProvider.cachedKeyC, includeDisk, includeSecondId, includeBoard, includeFourthId, includeUuid, includeBios);
				}
				string text = "";
				if (includeUuid)
				{
					// Each azu result must hold at least 16 bytes, since indices up to 15 are read
					// across the groups. A shorter array raises IndexOutOfRangeException, which
					// nothing here catches.
					byte[] array = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetSystemUuid()));
					text += array[3].ToString("X").PadLeft(2, '0');
					text = text + array[11].ToString("X").PadLeft(2, '0') + "-";
				}
				else
				{
					text += "0000-";
				}
				if (includeDisk)
				{
					byte[] array2 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetDiskSerial()));
					text += array2[3].ToString("X").PadLeft(2, '0');
					text = text + array2[11].ToString("X").PadLeft(2, '0') + "-";
				}
				else
				{
					byte[] array3 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
					text += array3[6].ToString("X").PadLeft(2, '0');
					text = text + array3[7].ToString("X").PadLeft(2, '0') + "-";
				}
				if (includeSecondId)
				{
					// The third group is where variant C differs from A and B, which use
					// GetProcessorId here.
					byte[] array4 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetMacAddress()));
					text += array4[3].ToString("X").PadLeft(2, '0');
					text = text + array4[11].ToString("X").PadLeft(2, '0') + "-";
				}
				else
				{
					byte[] array5 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
					text += array5[15].ToString("X").PadLeft(2, '0');
					text = text + array5[7].ToString("X").PadLeft(2, '0') + "-";
				}
				if (includeBoard)
				{
					byte[] array6 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetBoardSerial()));
					text += array6[3].ToString("X").PadLeft(2, '0');
					text = text + array6[11].ToString("X").PadLeft(2, '0') + "-";
				}
				else
				{
					byte[] array7 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
					text += array7[2].ToString("X").PadLeft(2, '0');
					text = text + array7[14].ToString("X").PadLeft(2, '0') + "-";
				}
				if (includeFourthId)
				{
					// The fifth group uses GetHostId, where A uses GetDiskId and B uses
					// GetMacAddress2.
					byte[] array8 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetHostId()));
					text += array8[3].ToString("X").PadLeft(2, '0');
					text = text + array8[11].ToString("X").PadLeft(2, '0') + "-";
				}
				else
				{
					byte[] array9 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
					text += array9[1].ToString("X").PadLeft(2, '0');
					text = text + array9[9].ToString("X").PadLeft(2, '0') + "-";
				}
				if (includeBios)
				{
					byte[] array10 = CryptoProvider.azu(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.GetBiosSerial()));
					text += array10[3].ToString("X").PadLeft(2, '0');
					text += array10[11].ToString("X").PadLeft(2, '0');
				}
				else
				{
					// As in the other builders, an excluded sixth group takes bytes 6 and 8 of azu
					// over the 24 characters built so far.
					byte[] array11 = CryptoProvider.azu(Encoding.Unicode.GetBytes(text));
					text += array11[6].ToString("X").PadLeft(2, '0');
					text += array11[8].ToString("X").PadLeft(2, '0');
				}
				result = text;
			}
			return result;
		}
	}
}
