/*
 * Checks a license blob's signature against a table built once from an encrypted embedded resource
 * and kept in the static CachedTable. The first call with no table reads the resource, decrypts
 * it, and parses two or eight entries with ReadEntry. The license is then split into a
 * length-prefixed signature and a payload, and VerifySignature gives the result. Any exception
 * yields false.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using System.Security.Cryptography;

namespace App.Licensing
{
	internal partial class EmbeddedLicenseProvider : LicenseProvider
	{
		internal partial class LicenseCache
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ValidateLicense(byte[] license)
			{
				BinaryReader binaryReader;
				byte[] array;
				byte[] key;
				byte[] array2;
				SymmetricAlgorithm symmetricAlgorithm;
				ICryptoTransform cryptoTransform;
				MemoryStream memoryStream;
				CryptoStream cryptoStream;
				byte[] array3;
				int position;
				MemoryStream memoryStream2;
				BinaryReader binaryReader2;
				byte[] signature;
				byte[] array4;
				bool result;
				try
				{
					try
					{
						if (CachedTable == null)
						{
							binaryReader = new BinaryReader(typeof(EmbeddedLicenseProvider).Assembly.GetManifestResourceStream(CryptoHelper.DecodeString(6606)));
							binaryReader.BaseStream.Position = 0L;
							array = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);

							// placeholder key
							key = new byte[32];

							// placeholder initialization vector
							array2 = new byte[16];

							symmetricAlgorithm = CryptoHelper.CreateSymmetricAlgorithm();
							symmetricAlgorithm.Mode = CipherMode.CBC;
							cryptoTransform = symmetricAlgorithm.CreateDecryptor(key, array2);
							memoryStream = new MemoryStream();
							cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
							cryptoStream.Write(array, 0, array.Length);
							// FlushFinalBlock handles the last cipher block and its padding;
							// without it ToArray would miss the final plaintext bytes.
							cryptoStream.FlushFinalBlock();
							array3 = memoryStream.ToArray();
							memoryStream.Close();
							cryptoStream.Close();
							binaryReader.Close();
							CachedTable = new LicenseTable(1024);
							// ReadEntry advances position by reference, so each call reads the
							// next entry.
							position = 0;
							CachedTable.Entry1 = new LicenseEntry(ReadEntry(ref position, array3));
							CachedTable.Entry2 = new LicenseEntry(ReadEntry(ref position, array3));
							// Six more entries are read only if at least two bytes remain: for
							// length 100, position 98 passes and 99 does not.
							if (position < array3.Length - 1)
							{
								CachedTable.Entry3 = new LicenseEntry(ReadEntry(ref position, array3));
								CachedTable.Entry4 = new LicenseEntry(ReadEntry(ref position, array3));
								CachedTable.Entry5 = new LicenseEntry(ReadEntry(ref position, array3));
								CachedTable.Entry6 = new LicenseEntry(ReadEntry(ref position, array3));
								CachedTable.Entry7 = new LicenseEntry(ReadEntry(ref position, array3));
								CachedTable.Entry8 = new LicenseEntry(ReadEntry(ref position, array3));
							}
						}
					}
					catch
					{
					}
					// Errors while building the table are swallowed above, so the license is still
					// checked against a null or partly filled table.
					if (license == null)
					{
						result = false;
					}
					else
					{
						memoryStream2 = new MemoryStream(license);
						binaryReader2 = new BinaryReader(memoryStream2);
						memoryStream2.Position = 0L;
						// The layout is a little-endian Int32 length, that many signature bytes,
						// then the payload. A 100-byte blob with prefix 64 gives 32 payload bytes.
						signature = binaryReader2.ReadBytes(binaryReader2.ReadInt32());
						array4 = binaryReader2.ReadBytes((int)(memoryStream2.Length - 4L - signature.Length));
						binaryReader2.Close();
						if (VerifySignature(CachedTable, array4, signature))
						{
							result = true;
						}
						else
						{
							result = false;
						}
					}
				}
				catch
				{
					// A negative or oversized length, or a failed verification call, ends here as
					// false.
					result = false;
				}
				return result;
			}
		}
	}
}
