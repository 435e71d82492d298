using System;
using Devart.Common;
using Devart.Data.PostgreSql;

/// <summary>
/// Builds the opened Vio a PgSqlTransport reads and writes: the SSH tunnel (SshMySqlConnection) when SSH
/// options are given, else TCP (through the HTTP proxy when proxy options are given), secured with SSL
/// after the SSLRequest when SSL options are given and the server agrees.
/// </summary>
internal static class PgSqlVioFactory
{
	private const int SslRequestCode = 80877103;

	/// <param name="timeout">connection timeout in seconds, 0 for none</param>
	/// <param name="deferConnect">TcpVio's deferred connect (host names resolved by TcpClient.Connect)</param>
	public static Vio Open(string host, int port, int timeout, SslOptions ssl, SshOptions ssh, ProxyConfig prompt, ConnectionKind hostKeyConfirmation, ProxyOptions proxy, int keepAlive, bool deferConnect)
	{
		int timeoutMs = timeout > 0 ? timeout * 1000 : 0;
		if (ssh != null)
		{
			SshMySqlConnection tunnel = new SshMySqlConnection(host, port);
			if (ssh.Host != string.Empty)
				tunnel.SetSshHost(ssh.Host);
			tunnel.SetSshPort(ssh.Port);
			tunnel.SetSshUser(ssh.User);
			tunnel.SetSshPassword(ssh.Password);
			tunnel.SetCiphers(ssh.CipherList);
			tunnel.SetPrivateKeyUrl(ssh.PrivateKey);
			tunnel.SetKeyPassphrase(ssh.Passphrase);
			tunnel.SetAuthentication(ssh.GetAuthMethod());
			tunnel.SetKeyboardInteractivePrompt(prompt);
			tunnel.SetHostKeyConfirmation(hostKeyConfirmation);
			tunnel.SetHostKey(ssh.HostKey);
			tunnel.SetStrictHostKeyChecking(ssh.StrictHostKeyChecking);
			tunnel.SetKeepAliveInterval(keepAlive);
			tunnel.SetTimeout(timeoutMs);
			tunnel.Open();
			return tunnel;
		}

		TcpVio tcp = new TcpVio(host, port, 0, keepAlive);
		tcp.SetProxyOptions(proxy);
		tcp.SetDeferConnect(deferConnect);
		tcp.SetTimeout(timeoutMs);
		tcp.Open();
		if (ssl == null)
			return tcp;

		byte[] request = { 0, 0, 0, 8, unchecked((byte)(SslRequestCode >> 24)), unchecked((byte)(SslRequestCode >> 16)), unchecked((byte)(SslRequestCode >> 8)), unchecked((byte)SslRequestCode) };
		tcp.Write(request, 0, request.Length);
		byte[] answer = new byte[1];
		tcp.Read(answer, 0, 1);
		if (answer[0] != 'S')
		{
			if (ssl.SslMode == SslMode.Require)
			{
				tcp.Close();
				throw new ProviderException(ErrorCode.SslError, "The server does not support SSL connections.");
			}
			return tcp;
		}

		SecureProviderBase provider = SecureProviderBase.CreateProvider(tcp, host, ssl.Old);
		try
		{
			provider.LoadCaCertificate(ssl.CACert);
			provider.LoadClientCertificate(ssl.Cert, ssl.Key);
			provider.SetTlsVersion(ssl.TlsProtocol);
			provider.SetCipherList(ssl.CipherList);
			provider.Open();
			provider.SetSecured(true);
		}
		catch
		{
			tcp.Close();
			throw;
		}
		return provider;
	}
}
