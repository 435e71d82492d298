/*
 * Keeps one process-wide store of CA certificates, certificates and private keys, each in its own
 * table keyed by a string id. A single private instance is created when the class is first used,
 * and every public or internal static member works on its tables. Certificates are parsed by
 * Certificate.Load when added, so later lookups return ready objects, while private keys are kept
 * as the raw bytes given. The Get methods are the only read path and throw when an id is absent,
 * so callers add entries before reading them.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.CompilerServices;
using KeyStorage;

namespace KeyStorage
{

	internal class CertificateStorage
	{
		/// <summary>
		/// Sole instance; the private constructor means no other instance exists.
		/// </summary>
		static CertificateStorage instance = new CertificateStorage();

		#region Initialize  

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private CertificateStorage()
		{
			caCertificates = new Hashtable();
			certificates = new Hashtable();
			privateKeys = new Hashtable();
		}

		#endregion

		#region Methods  

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void AddCaCertificate(string id, string data)
		{
			// Encoding.ASCII replaces any non-ASCII character with '?', so text input must already
			// be ASCII, such as PEM.
			AddCaCertificate(id, Encoding.ASCII.GetBytes(data));
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void AddCaCertificate(string id, byte[] data)
		{
			// Load runs before Add, so if parsing throws, the table is left unchanged;
			// Hashtable.Add throws on a duplicate or null id, so an id must be removed before it
			// is reused.
			instance.caCertificates.Add(id, Certificate.Load(data));
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void AddCertificate(string id, string data)
		{
			AddCertificate(id, Encoding.ASCII.GetBytes(data));
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void AddCertificate(string id, byte[] data)
		{
			instance.certificates.Add(id, Certificate.Load(data));
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void AddPrivateKey(string id, string data)
		{
			AddPrivateKey(id, Encoding.ASCII.GetBytes(data));
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void AddPrivateKey(string id, byte[] data)
		{
			// The array itself is stored without parsing, so a caller that changes it afterwards
			// changes what GetPrivateKey returns.
			instance.privateKeys.Add(id, data);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void RemoveCaCertificate(string id)
		{
			// Hashtable.Remove does nothing when the id is not present.
			instance.caCertificates.Remove(id);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void RemoveCertificate(string id)
		{
			instance.certificates.Remove(id);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void RemovePrivateKey(string id)
		{
			instance.privateKeys.Remove(id);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static bool ContainsCaCertificate(string id)
		{
			return instance.caCertificates.Contains(id);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static bool ContainsCertificate(string id)
		{
			return instance.certificates.Contains(id);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static bool ContainsPrivateKey(string id)
		{
			return instance.privateKeys.Contains(id);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void ClearCaCertificates()
		{
			instance.caCertificates.Clear();
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void ClearCertificates()
		{
			instance.certificates.Clear();
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void ClearPrivateKeys()
		{
			instance.privateKeys.Clear();
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static void Clear()
		{
			// Empties all three tables, with the same effect as calling the three separate Clear
			// methods.
			instance.caCertificates.Clear();
			instance.certificates.Clear();
			instance.privateKeys.Clear();
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		internal static Certificate GetCaCertificate(string id)
		{
			// Checking Contains first gives a clear error, because the Hashtable indexer would
			// return null for a missing id.
			if (instance.caCertificates.Contains(id))
				return (Certificate)instance.caCertificates[id];
			else
				throw new InvalidOperationException("No CA certificate matching this id can be found in the storage.");
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		internal static Certificate GetCertificate(string id)
		{
			if (instance.certificates.Contains(id))
				return (Certificate)instance.certificates[id];
			else
				throw new InvalidOperationException("No certificate matching this id can be found in the storage.");
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		internal static byte[] GetPrivateKey(string id)
		{
			if (instance.privateKeys.Contains(id))
				return (byte[])instance.privateKeys[id];
			else
				throw new InvalidOperationException("No private key matching this id can be found in the storage.");
		}

		#endregion

		#region Fields  

		/// <summary>
		/// Maps id to a parsed Certificate used as a CA certificate.
		/// </summary>
		private Hashtable caCertificates;
		/// <summary>
		/// Maps id to a parsed Certificate.
		/// </summary>
		private Hashtable certificates;
		/// <summary>
		/// Maps id to the raw private key bytes.
		/// </summary>
		private Hashtable privateKeys;

		#endregion

	}
}
