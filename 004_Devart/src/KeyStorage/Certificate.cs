using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace KeyStorage
{
    /// <summary>
    /// A certificate kept by KeyStorage.CertificateStorage, loaded from PEM or DER bytes.
    /// </summary>
    internal class Certificate
    {
        private readonly X509Certificate2 certificate;

        private Certificate(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }

        public static Certificate Load(byte[] data)
        {
            string text = Encoding.ASCII.GetString(data);
            int begin = text.IndexOf("-----BEGIN");
            if (begin >= 0)
            {
                int start = text.IndexOf('\n', begin) + 1;
                int end = text.IndexOf("-----END", start);
                if (start <= 0 || end < 0)
                    throw new PemException("Invalid PEM certificate.");
                data = Convert.FromBase64String(text.Substring(start, end - start));
            }
            return new Certificate(new X509Certificate2(data));
        }

        /// <summary>DER encoding of the certificate.</summary>
        public byte[] RawData
        {
            get { return certificate.RawData; }
        }
    }
}
