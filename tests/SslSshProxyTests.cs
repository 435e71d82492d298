using System;
using System.Text;
using Devart.Common;
using Devart.Data.PostgreSql;
using Xunit;
using static Tests.TestServer;

namespace Tests
{
    /// <summary>
    /// SSL, SSH tunnel and HTTP proxy. The servers come from .ci/services-ssl-ssh-proxy.sh,
    /// whose env variables (SSLTEST_*, SSHTEST_*, PROXYTEST_*) are read here; PGTEST_* is the plain server.
    /// </summary>
    public class SslSshProxyTests
    {
        static readonly string Dir = Env("SSLSSH_DIR", "/tmp/sslsshproxy");
        static readonly string PgHost = Env("PGTEST_HOST", "127.0.0.1");
        static readonly int PgPort = int.Parse(Env("PGTEST_PORT", "54320"));
        static readonly string SslHost = Env("SSLTEST_HOST", "127.0.0.1");
        static readonly int SslPort = int.Parse(Env("SSLTEST_PORT", "54330"));
        static readonly string Ca = Env("SSLTEST_CA", Dir + "/ca.crt");
        static readonly string Cert = Env("SSLTEST_CERT", Dir + "/client.crt");
        static readonly string Key = Env("SSLTEST_KEY", Dir + "/client.key");
        static readonly string KeyPkcs8 = Env("SSLTEST_KEY_PKCS8", Dir + "/client.pk8");
        static readonly string WrongCa = Env("SSLTEST_WRONG_CA", Dir + "/wrongca.crt");
        static readonly string SshHost = Env("SSHTEST_HOST", "127.0.0.1");
        static readonly int SshPort = int.Parse(Env("SSHTEST_PORT", "54322"));
        static readonly string SshUser = Env("SSHTEST_USER", "sshtest");
        static readonly string SshPassword = Env("SSHTEST_PASSWORD", "sshpass");
        static readonly string SshKey = Env("SSHTEST_KEY", Dir + "/ssh_client_rsa");
        static readonly string SshKeyEncrypted = Env("SSHTEST_KEY_ENCRYPTED", Dir + "/ssh_client_rsa_encrypted");
        static readonly string SshKeyPassphrase = Env("SSHTEST_KEY_PASSPHRASE", "keypass");
        static readonly int SshStockPort = int.Parse(Env("SSHTEST_STOCK_PORT", "54324"));
        static readonly string ProxyHost = Env("PROXYTEST_HOST", "127.0.0.1");
        static readonly int ProxyPort = int.Parse(Env("PROXYTEST_PORT", "54323"));
        static readonly int ProxyAuthPort = int.Parse(Env("PROXYTEST_AUTH_PORT", "54325"));
        static readonly string ProxyUser = Env("PROXYTEST_USER", "proxyuser");
        static readonly string ProxyPassword = Env("PROXYTEST_PASSWORD", "proxypass");

        /// <summary>Sends a v3 startup message and returns the type byte of the server's first answer.</summary>
        static char Startup(Vio vio)
        {
            byte[] body = Encoding.ASCII.GetBytes("user\0postgres\0database\0postgres\0\0");
            byte[] message = new byte[8 + body.Length];
            int length = message.Length;
            message[0] = (byte)(length >> 24); message[1] = (byte)(length >> 16); message[2] = (byte)(length >> 8); message[3] = (byte)length;
            message[5] = 3;
            Buffer.BlockCopy(body, 0, message, 8, body.Length);
            vio.Write(message, 0, message.Length);
            byte[] answer = new byte[1];
            vio.Read(answer, 0, 1);
            return (char)answer[0];
        }

        static object Scalar(string connectionString, string sql, Action<PgSqlConnection> setup = null)
        {
            using (PgSqlConnection connection = new PgSqlConnection(connectionString))
            {
                if (setup != null)
                    setup(connection);
                connection.Open();
                return new PgSqlCommand(sql, connection).ExecuteScalar();
            }
        }

        static string SslConnection(string ca)
        {
            return string.Format("Host={0};Port={1};User Id={2};Password={3};Database=postgres;Pooling=false;SslMode=Require;" +
                "SSL CA Cert=file://{4};SSL Cert=file://{5};SSL Key=file://{6}",
                SslHost, SslPort, Env("SSLTEST_USER", "postgres"), Env("SSLTEST_PASSWORD", "devpass"), ca, Cert, Key);
        }

        static string PlainConnection()
        {
            return ConnectionString() + ";Pooling=false;";
        }

        [Fact]
        public void ServerReportsTheSessionAsSsl()
        {
            Assert.Equal(true, Scalar(SslConnection(Ca), "select ssl from pg_stat_ssl where pid = pg_backend_pid()"));
        }

        [Fact]
        public void RequireAgainstServerWithoutSslFailsToOpen()
        {
            PgSqlException e = Assert.Throws<PgSqlException>(() => Scalar(PlainConnection() + "SslMode=Require", "select 1"));
            Assert.Contains("SSL", e.Message);
        }

        [Fact]
        public void WrongCaFailsToOpen()
        {
            Assert.Throws<PgSqlException>(() => Scalar(SslConnection(WrongCa), "select 1"));
        }

        [Fact]
        public void QueryThroughHttpProxy()
        {
            string cs = PlainConnection() + string.Format("Proxy Host={0};Proxy Port={1}", ProxyHost, ProxyPort);
            Assert.Equal("through proxy", Scalar(cs, "select 'through proxy'"));
        }

        [Fact]
        public void QueryThroughSshTunnelWithPassword()
        {
            string cs = PlainConnection() + string.Format("SSH Host={0};SSH Port={1};SSH User={2};SSH Password={3}", SshHost, SshPort, SshUser, SshPassword);
            Assert.Equal("127.0.0.1", Convert.ToString(Scalar(cs, "select host(inet_server_addr())")));
            // a result of some size (the test sshd re-keys every 32K)
            string text = (string)Scalar(cs, "select string_agg(repeat('x', 100) || g, ',') from generate_series(1, 2000) g");
            Assert.Equal(206893 + 1999, text.Length);
        }

        [Fact]
        public void QueryThroughSshTunnelWithRsaKey()
        {
            string cs = PlainConnection() + string.Format("SSH Host={0};SSH Port={1};SSH User={2};SSH Authentication Type=PublicKey;SSH Private Key=file://{3}", SshHost, SshPort, SshUser, SshKey);
            Assert.Equal("sshtest key", Scalar(cs, "select 'sshtest key'"));
        }

        [Fact]
        public void QueryThroughSshTunnelWithEncryptedRsaKey()
        {
            // PEM "Proc-Type: 4,ENCRYPTED" / "DEK-Info: AES-128-CBC,..." as ssh-keygen -m PEM -N writes it
            string cs = PlainConnection() + string.Format("SSH Host={0};SSH Port={1};SSH User={2};SSH Authentication Type=PublicKey;SSH Private Key=file://{3};SSH Passphrase=", SshHost, SshPort, SshUser, SshKeyEncrypted);
            Assert.Equal("encrypted key", Scalar(cs + SshKeyPassphrase, "select 'encrypted key'"));
            Assert.Throws<PgSqlException>(() => Scalar(cs + "wrong" + SshKeyPassphrase, "select 1"));
        }

        [Fact]
        public void QueryThroughSshTunnelWithKeyboardInteractive()
        {
            // the stock sshd asks through PAM; the prompt is raised as an event and its handler's answer
            // is sent (the connection string's SSH password is wrong)
            string cs = PlainConnection() + string.Format("SSH Host={0};SSH Port={1};SSH User={2};SSH Password={3};SSH Authentication Type=KeyboardInteractive",
                SshHost, SshStockPort, SshUser, "wrong" + SshPassword);
            string[] prompts = null;
            Assert.Equal("kbd", Scalar(cs, "select 'kbd'", c => c.AuthenticationPrompt += (sender, e) => { prompts = e.PromptDescriptions; e.Responses = new[] { SshPassword }; }));
            Assert.Contains("Password", prompts[0]);
        }

        [Fact]
        public void WrongSshPasswordFailsToOpen()
        {
            string cs = PlainConnection() + string.Format("SSH Host={0};SSH Port={1};SSH User={2};SSH Password=wrong-{3}", SshHost, SshPort, SshUser, SshPassword);
            PgSqlException e = Assert.Throws<PgSqlException>(() => Scalar(cs, "select 1"));
            Assert.Contains("authentication failed", e.Message);
        }

        [Fact]
        public void SshHostKeyConfirmationEventCanRefuse()
        {
            string cs = PlainConnection() + string.Format("SSH Host={0};SSH Port={1};SSH User={2};SSH Password={3}", SshHost, SshPort, SshUser, SshPassword);
            string keyType = null;
            Assert.Throws<PgSqlException>(() => Scalar(cs, "select 1", c => c.SshHostKeyConfirmation += (sender, e) =>
            {
                keyType = e.KeyType;
                e.Confirmation = SshHostKeyConfirmation.NotConfirm;
            }));
            Assert.Equal("ssh-rsa", keyType);
        }

        [Fact]
        public void StrictHostKeyCheckingRefusesAnotherHostKey()
        {
            string cs = PlainConnection() + string.Format("SSH Host={0};SSH Port={1};SSH User={2};SSH Password={3};SSH Strict Host Key Checking=true;SSH Host Key=", SshHost, SshPort, SshUser, SshPassword);
            PgSqlException e = Assert.Throws<PgSqlException>(() => Scalar(cs + Md5Fingerprint(Dir + "/ssh_host_ed25519_key.pub"), "select 1"));
            Assert.Contains("not the SSH Host Key given", e.Message);
            Assert.Equal("known host", Scalar(cs + Md5Fingerprint(Dir + "/ssh_host_rsa_key.pub"), "select 'known host'"));
        }

        static string Md5Fingerprint(string publicKeyFile)
        {
            byte[] blob = Convert.FromBase64String(System.IO.File.ReadAllText(publicKeyFile).Split(' ')[1]);
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(blob)).Replace('-', ':');
        }

        [Fact]
        public void SslWithCertificatesFromMemoryStorageAndPkcs8Key()
        {
            string id = Guid.NewGuid().ToString();
            KeyStorage.CertificateStorage.AddCaCertificate(id, System.IO.File.ReadAllText(Ca));
            KeyStorage.CertificateStorage.AddCertificate(id, System.IO.File.ReadAllText(Cert));
            KeyStorage.CertificateStorage.AddPrivateKey(id, System.IO.File.ReadAllText(KeyPkcs8));
            SslOptions ssl = new SslOptions("", "memory://" + id, "memory://" + id, "memory://" + id, SslMode.Require, "");
            Vio vio = PgSqlVioFactory.Open(SslHost, SslPort, 15, ssl, null, null, null, null, 0, false);
            try
            {
                Assert.True(((SecureProviderBase)vio).GetSecured());
                Assert.Equal('R', Startup(vio));
            }
            finally
            {
                vio.Close();
            }
        }

        [Fact]
        public void PreferAgainstServerWithoutSslStaysPlain()
        {
            SslOptions ssl = new SslOptions("", "", "", "", SslMode.Prefer, "");
            Vio vio = PgSqlVioFactory.Open(PgHost, PgPort, 15, ssl, null, null, null, null, 0, false);
            try
            {
                Assert.IsType<TcpVio>(vio);
                Assert.Equal('R', Startup(vio));
            }
            finally
            {
                vio.Close();
            }
        }

        [Fact]
        public void ProxyRefusalIsProxyException()
        {
            // the proxy answers CONNECT to a closed port with an HTTP error
            Assert.Throws<ProxyException>(() => PgSqlVioFactory.Open(PgHost, 1, 15, null, null, null, null, new ProxyOptions(ProxyHost, ProxyPort, "", ""), 0, false));
        }

        [Fact]
        public void ProxyWithBasicAuthentication()
        {
            Vio vio = PgSqlVioFactory.Open(PgHost, PgPort, 15, null, null, null, null, new ProxyOptions(ProxyHost, ProxyAuthPort, ProxyUser, ProxyPassword), 0, false);
            try
            {
                Assert.Equal('R', Startup(vio));
            }
            finally
            {
                vio.Close();
            }
            Assert.Throws<ProxyException>(() => PgSqlVioFactory.Open(PgHost, PgPort, 15, null, null, null, null, new ProxyOptions(ProxyHost, ProxyAuthPort, ProxyUser, "wrong"), 0, false));
        }

        [Theory]
        [InlineData("AES(128)")]
        [InlineData("AES(256)-CTR")]
        public void SshTunnelWithCipherList(string cipherList)
        {
            SshOptions ssh = new SshOptions(SshHost, SshPort, SshUser, SshPassword, cipherList);
            Vio vio = PgSqlVioFactory.Open(PgHost, PgPort, 15, null, ssh, null, null, null, 0, false);
            try
            {
                Assert.Equal('R', Startup(vio));
            }
            finally
            {
                vio.Close();
            }
        }

        [Fact]
        public void SshTunnelToStockServerWithEd25519HostKey()
        {
            SshOptions ssh = new SshOptions(SshHost, SshStockPort, SshUser, SshPassword);
            string seenKeyType = null;
            ConnectionKind hostKey = (string warning, string host, int port, string keyType, string md5, string sha1, ref SshHostKeyConfirmation confirmation) => seenKeyType = keyType;
            Vio vio = PgSqlVioFactory.Open(PgHost, PgPort, 15, null, ssh, null, hostKey, null, 0, false);
            try
            {
                Assert.Equal('R', Startup(vio));
                Assert.Equal("ssh-ed25519", seenKeyType);
            }
            finally
            {
                vio.Close();
            }
        }

        [Fact]
        public void SslOptionsSerializeForTheDesigner()
        {
            SslOptions options = new SslOptions("", "file://ca.pem", "", "", SslMode.Require, "1.2");
            var descriptor = (System.ComponentModel.Design.Serialization.InstanceDescriptor)System.ComponentModel.TypeDescriptor.GetConverter(options)
                .ConvertTo(options, typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor));
            Assert.Equal(SslMode.Require, ((SslOptions)descriptor.Invoke()).SslMode);
        }

        [Fact]
        public void Ed25519SignsAndVerifiesRfc8032Vector()
        {
            // RFC 8032, 7.1, test 2
            byte[] secret = ByteUtilities.FromHex("4ccd089b28ff96da9db6c346ec114e0f5b8a319f35aba624da8cf6ed4fb8a6fb");
            byte[] message = { 0x72 };
            Ed25519PrivateKey key = new Ed25519PrivateKey(secret);
            Assert.Equal("3d4017c3e843895a92b70aa74d1b7ebc9c982ccf2ec4968cc0cd55f12af4660c", ToHex(((Ed25519PublicKey)key.PublicKey()).PublicKeyBytes()));
            byte[] signature = key.Sign(message);
            Assert.Equal("92a009a9f0d4cab8720e820b5f642540a2b27b5416503f8fb3762223ebdb69da085ac1e43e15996e458f3613d0f11d8c387b2eaeb4302aeeb00d291612bb0c00", ToHex(signature));
            key.Verify(signature, message);
            signature[5] ^= 1;
            Assert.Throws<SignatureException>(() => key.Verify(signature, message));
        }

        static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}
