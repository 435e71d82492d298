/*
 * Wraps another Vio in a TLS channel. The constructor takes over the inner stream's timeout and
 * turns off its buffering; the load methods fill the CA list and the client certificate, and
 * SetTlsVersion and SetCipherList adjust the secure cipher list. Connect opens the inner stream if
 * needed and then builds the channel over this object. ApplySecure later switches that channel
 * between the secure and the plain cipher list by renegotiating, and installs the certificate
 * callbacks only when the matching certificates were loaded. Because the config object itself is
 * handed to Renegotiate, certificate and cipher settings have to be made before ApplySecure(true)
 * to be part of that call.
 */
using System;
using System.IO;
using System.Text;
using Devart.Common;
using Devart.Security;

internal class SecureVio : SecureProviderBase
{
	/// <summary>
	/// Null until Connect runs and again after OnClose; GetStream and ApplySecure use it without a
	/// null check, so they need an open connection.
	/// </summary>
	private TlsChannel channel;
	/// <summary>
	/// Cipher list for the secure state: it requires encryption and starts with default hashing and
	/// the High suite, and SetTlsVersion, SetCipherList and ApplySecure change it further.
	/// </summary>
	private CipherList config;
	/// <summary>
	/// Cipher list with no encryption, used when ApplySecure switches back to the unsecured state.
	/// </summary>
	private CipherList plainConfig;

	/// <summary>
	/// Null or empty means ApplySecure turns peer verification off.
	/// </summary>
	Certificate[] caCertificates = null;
	/// <summary>
	/// When set, ApplySecure registers a callback that hands this certificate to the server on
	/// request.
	/// </summary>
	Certificate clientCertificate = null;

	private const int MAX_PACKET_LENGTH = 128 * 1024;

	//------------------------------------------------------------------------------

	public SecureVio(Vio stream)
	{
		Owner = stream;
		// Only a BufferedVio has buffering and a timeout to take over; any other Vio is wrapped as
		// it is.
		BufferedVio inSocket = stream as BufferedVio;
		if (inSocket != null)
		{
			// With buffering off, the inner ReadBuffered passes each read straight to ReadRaw and
			// may return fewer bytes than asked, instead of throwing VioReadCountException when
			// the full count is not met.
			inSocket.SetBuffered(false);
			// The timeout moves to this object and becomes zero on the inner stream;
			// BufferedVio.OnOpen starts its connect thread only for a positive timeout, so the
			// inner stream then connects directly.
			SetTimeout(inSocket.GetTimeout());
			inSocket.SetTimeout(0);
		}

		SetSecured(false);

		config = new CipherList(CipherMode2.Require);
		config.Set(HashAlgorithm2.Default);
		config.Set(CipherSuite.High);
		plainConfig = new CipherList(CipherMode2.None);
		plainConfig.Set(HashAlgorithm2.Default);
	}

	//------------------------------------------------------------------------------

	protected override Stream GetStream()
	{
		return channel.GetStream();
	}

	//----------------------------------------------------

	public override void LoadCaCertificate(string aCert)
	{
		string storeName;
		StorageType storageType;
		// The storage kind parsed here decides how storeName is read in the switch below.
		ParseStorageUrl(aCert, out storageType, out storeName);

		try
		{
			switch (storageType)
			{
				case StorageType.File:
					// A file may hold several CA certificates, so the whole list is kept; every
					// other source yields one certificate, wrapped in a one-element array.
					caCertificates = Certificate.LoadListFromFile(storeName);
					break;

				case StorageType.WinStorage:
					caCertificates = new Certificate[] { LoadFromWindowsStore(storeName) };
					break;

				case StorageType.Resource:
					caCertificates = new Certificate[] { Certificate.LoadFromResource(storeName) };
					break;

				case StorageType.Binary:
					// For Binary the store name is itself the certificate data, turned into bytes
					// as ASCII.
					caCertificates = Certificate.LoadListFromBytes(Encoding.ASCII.GetBytes(storeName));
					break;

				case StorageType.Memory:
					caCertificates = new Certificate[] { CertificateFactory.GetCaCertificate(storeName) };
					break;

				case StorageType.None:
					// Clears any previously loaded CA list, which turns peer verification off in
					// ApplySecure.
					caCertificates = null;
					break;

				default:
					throw new ArgumentException(string.Format("Storage type {0} is not supported.", storageType));
			}
		}
		catch (Exception e)
		{
			// Every failure, including the unsupported storage type above, reaches the caller as a
			// ProviderException with the SSL error code and the original exception inside.
			throw new ProviderException(e, ErrorCode.SslError, "Cannot load CA certificate.");
		}
	}

	//------------------------------------------------------------------------------
	public override void LoadClientCertificate(string aCert, string aKey)
	{
		string storeName;
		StorageType storageType;
		ParseStorageUrl(aCert, out storageType, out storeName);

		try
		{
			switch (storageType)
			{
				case StorageType.File:
					clientCertificate = Certificate.LoadFromFile(storeName);
					break;

				case StorageType.WinStorage:
					clientCertificate = LoadFromWindowsStore(storeName);
					break;

				case StorageType.Resource:
					clientCertificate = Certificate.LoadFromResource(storeName);
					break;

				case StorageType.Binary:
					clientCertificate = Certificate.LoadFromBytes(Encoding.ASCII.GetBytes(storeName));
					break;

				case StorageType.Memory:
					clientCertificate = CertificateFactory.GetCertificate(storeName);
					break;

				case StorageType.None:
					clientCertificate = null;
					// With no certificate there is nothing to attach a key to, so the method
					// returns before the key argument is parsed at all.
					return;

				default:
					throw new ArgumentException(string.Format("Storage type {0} is not supported.", storageType));
			}
		}
		catch (Exception e)
		{
			throw new ProviderException(e, ErrorCode.SslError, "Cannot load client certificate.");
		}

		// load Client key
		ParseStorageUrl(aKey, out storageType, out storeName);

		// The key is attached to the certificate just loaded; this switch has no WinStorage case,
		// so that storage kind for the key falls to the default branch and throws.
		try
		{
			switch (storageType)
			{
				case StorageType.File:
					clientCertificate.SetPrivateKeyFile(storeName);
					break;

				case StorageType.Resource:
					clientCertificate.SetPrivateKeyArchive(storeName);
					break;

				case StorageType.Binary:
					clientCertificate.SetPrivateKey(Encoding.ASCII.GetBytes(storeName));
					break;

				case StorageType.Memory:
					clientCertificate.SetPrivateKey(CertificateFactory.GetPrivateKey(storeName));
					break;

				case StorageType.None:
					// A client certificate without a key is rejected, so the key argument must
					// name a storage other than None.
					throw new ArgumentException("Client key not found.");

				default:
					throw new ArgumentException(string.Format("Key storage type {0} is not supported.", storageType));
			}
		}
		catch (Exception e)
		{
			throw new ProviderException(e, ErrorCode.SslError, "Cannot load client private key.");
		}
	}

	//------------------------------------------------------------------------------
	public override void SetTlsVersion(string aProtocol)
	{
		// A null or empty version selects TLS 1.1.
		if (string.IsNullOrEmpty(aProtocol))
		{
			config.Set(TlsVersion.Tls11);
			return;
		}

		// Only 1.0, 1.1 and 1.2 are accepted, compared after trimming outer whitespace; for
		// example ' 1.2 ' selects TLS 1.2, while '1.2.0' or '1.3' throws.
		string protocol = aProtocol.Trim();
		if (protocol == "1.0")
		{
			config.Set(TlsVersion.Tls);
			return;
		}

		if (protocol == "1.1")
		{
			config.Set(TlsVersion.Tls11);
			return;
		}

		if (protocol == "1.2")
		{
			config.Set(TlsVersion.Tls12);
			return;
		}

		throw new ProviderException(ErrorCode.InvalidParameter, string.Format("The specified TLS protocol version '{0}' is not valid.", protocol));
	}

	//------------------------------------------------------------------------------
	protected override void Connect()
	{
		// open underlying stream
		if (!Owner.IsConnected()) Owner.Open();

		// Created only after the inner stream has been opened above, and built over this object
		// rather than over the inner stream.
		channel = new TlsChannel(this);
	}

	//------------------------------------------------------------------------------
	protected override void OnClose()
	{
		// Guarded so that closing twice, or closing before Connect, does nothing.
		if (channel != null)
		{
			channel.Close();
			channel = null;
		}
	}

	//------------------------------------------------------------------------------
	private Certificate LoadFromWindowsStore(string certString)
	{
		// The string is split at its first dot, so 'My.Server.Cert' gives store 'My' and
		// certificate name 'Server.Cert'.
		int index = certString.IndexOf(".");
		if (index == -1)
			throw new ArgumentException("Invalid certificate string.");

		string storeName = certString.Substring(0, index++);
		string certName = certString.Substring(index, certString.Length - index);
		// A string with a leading or trailing dot leaves one part empty and is rejected, as is a
		// string with no dot at all.
		if (storeName == "" || certName == "")
			throw new ArgumentException("Invalid certificate string.");

		CertificateStore store = new CertificateStore(storeName);
		Certificate certificate = store.Find(certName);
		if (certificate == null)
			throw new Exception("Certificate is not found.");

		return certificate;
	}

	//------------------------------------------------------------------------------
	protected override void ApplySecure(bool secure)
	{
		// Asking for the state already in place returns at once, with no renegotiation.
		if (Secured == secure)
			return;

		CipherList cipherList;
		if (secure)
		{
			config.Set(HandshakeStage.Client);
			if (clientCertificate != null)
				config.Set(new SessionCallback(OnClientCertificateRequest));

			// Peer verification is on exactly when at least one CA certificate is loaded;
			// otherwise it is switched off.
			if (caCertificates != null && caCertificates.Length != 0)
			{
				config.Set(VerifyMode.Peer);
				config.Set(new ClientCertificateCallback(OnRemoteCertificateValidation));
			}
			else
			{
				config.Set(VerifyMode.None);
			}
			cipherList = config;
		}
		else
		{
			cipherList = plainConfig;
		}

		// Secured is updated only after Renegotiate returns, so if that call throws, the
		// previously recorded state stays.
		channel.GetStream().Renegotiate(cipherList);
		Secured = secure;
	}

	//------------------------------------------------------------------------------
	public void FlushSession()
	{
		// TlsSessionCache is called statically, so this clear is not limited to this instance's
		// channel.
		TlsSessionCache.Clear();
	}

	//------------------------------------------------------------------------------
	private void OnRemoteCertificateValidation(SessionContext context, Certificate remoteCertificate, CertificateChain chain, EnabledFlag flag)
	{
		// The loaded CA certificates are added to the remote certificate's own store so its issuer
		// can be looked up there; this callback is registered only when the list is non-empty, so
		// the loop never meets a null list.
		foreach (Certificate caCertificate in caCertificates)
			remoteCertificate.GetStore().Add(caCertificate);

		// The flags go in as 3 and are updated by the call; the check passes only when an issuer
		// is found and the flags come back as zero, and any other outcome throws.
		int flags = 3;
		if (NativeCrypto.CertGetIssuerCertificateFromStore(remoteCertificate.GetStore().GetHandle(), remoteCertificate.GetHandle(), IntPtr.Zero, ref flags) != IntPtr.Zero && flags == 0)
			return;

		throw new ProviderException(ErrorCode.OperationAborted, "Verification check of remote certificate failed.");
	}

	//------------------------------------------------------------------------------
	private void OnClientCertificateRequest(SessionContext context, ClientCertificateRequest request, ClientCertificateSink sink)
	{
		sink.SetCertificate(clientCertificate);
	}

	//------------------------------------------------------------------------------
	// private
	CipherSuite ProcessProtectionLevel(string arg)
	{
		// An empty argument yields the High suite.
		if (Utils.IsEmpty(arg))
			return CipherSuite.High;

		CipherSuite EProtectionLevel = CipherSuite.None;
		// Items are split on colons and trimmed: ALL adds High, an item starting with a minus
		// masks the result with High XOR its suite, and any other item adds its suite; an empty
		// item, as between two adjacent colons, makes algorithm[0] throw.
		string[] algorithms = arg.Split(':');
		foreach (string anAlgorithm in algorithms)
		{
			string algorithm = anAlgorithm.Trim();
			if (algorithm == "ALL")
				EProtectionLevel |= CipherSuite.High;
			else if (algorithm[0] == '-')
				EProtectionLevel &= CipherSuite.High ^ ProcessProtectionLevelCase(algorithm);
			else
				EProtectionLevel |= ProcessProtectionLevelCase(algorithm);
		}

		// Medium is always added to the result, whatever the items were.
		return CipherSuite.Medium | EProtectionLevel;
	}

	//------------------------------------------------------------------------------
	// private
	CipherSuite ProcessProtectionLevelCase(string anAlgorithm)
	{
		// One leading plus or minus is dropped and the rest trimmed, so '- AES' maps to AES256.
		if (anAlgorithm.StartsWith("+") || anAlgorithm.StartsWith("-"))
			anAlgorithm = anAlgorithm.Substring(1, anAlgorithm.Length - 1);
		anAlgorithm = anAlgorithm.Trim();
		switch (anAlgorithm)
		{
			// A name without a key length maps to a fixed size: DES to 56, 3DES to 168, AES to
			// 256, RC4 to 128 plus the RC4_MD5 suite, and RC2 to 40.
			case "DES(40)":
				return CipherSuite.DES40;
			case "DES":
			case "DES(56)":
				return CipherSuite.DES56;
			case "3DES":
			case "3DES(168)":
				return CipherSuite.TripleDES;
			case "AES(128)":
				return CipherSuite.AES128;
			case "AES":
			case "AES(256)":
				return CipherSuite.AES256;
			case "RC4(40)":
				return CipherSuite.RC4_40;
			case "RC4":
			case "RC4(128)":
				return CipherSuite.RC4_128 | CipherSuite.RC4_MD5;
			case "RC2":
			case "RC2(40)":
				return CipherSuite.RC2_40;
			// Named but unsupported algorithms throw the same ArgumentException as unknown ones.
			case "None":
			case "Fortezza":
			case "IDEA":
				throw new ArgumentException(string.Format("'{0}' ciphering algorithm  is not supported.", anAlgorithm));
			default:
				throw new ArgumentException(string.Format("'{0}' ciphering algorithm  is not supported.", anAlgorithm));
		}
	}

	//------------------------------------------------------------------------------
	public override void SetCipherList(string protectionLevel)
	{
		// Stores the parsed suite set, with Medium added, in the secure config.
		config.Set(CipherSuite.Medium | ProcessProtectionLevel(protectionLevel));
	}

	/// <summary>
	/// Gets original ViO stream.
	/// </summary>
	public Vio GetUnderlying()
	{
		// Returns the wrapped stream passed to the constructor.
		return Owner;
	}
}
