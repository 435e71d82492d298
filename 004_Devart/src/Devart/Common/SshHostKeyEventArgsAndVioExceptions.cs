/*
 * Carries SSH host key details to an event handler and defines transport exceptions. The event
 * args hold a warning, host, port, key type and two fingerprints, all fixed at construction, while
 * a handler can rewrite Confirmation. The exception types give fixed messages for a closed channel
 * and for a short read. A separate timeout type can carry extra state text.
 */
using System;
namespace Devart.Common
{
    public class SshHostKeyConfirmationEventArgs : System.EventArgs
    {
        private readonly string warning;
        private readonly string host;
        private readonly int port;
        private readonly string keyType;
        private readonly string md5Fingerprint;
        private readonly string sha1Fingerprint;
        /// <summary>
        /// This is the only field that is not readonly, and the Confirmation setter lets a handler
        /// replace the value the constructor was given.
        /// </summary>
        private SshHostKeyConfirmation confirmation;
        /// <summary>
        /// The constructor is internal, so only code in this assembly can create these args and
        /// raise the event with them.
        /// </summary>
        internal SshHostKeyConfirmationEventArgs(string warning, string host, int port, string keyType, string md5Fingerprint, string sha1Fingerprint, SshHostKeyConfirmation confirmation)
        {
            this.warning = warning;
            this.host = host;
            this.port = port;
            this.keyType = keyType;
            this.md5Fingerprint = md5Fingerprint;
            this.sha1Fingerprint = sha1Fingerprint;
            this.confirmation = confirmation;
        }
        public string Warning
        {
            get
            {
                return warning;
            }
        }
        public string Host
        {
            get
            {
                return host;
            }
        }
        public int Port
        {
            get
            {
                return port;
            }
        }
        public string KeyType
        {
            get
            {
                return keyType;
            }
        }
        public string Md5Fingerprint
        {
            get
            {
                return md5Fingerprint;
            }
        }
        public string Sha1Fingerprint
        {
            get
            {
                return sha1Fingerprint;
            }
        }
        public SshHostKeyConfirmation Confirmation
        {
            get
            {
                return confirmation;
            }
            set
            {
                confirmation = value;
            }
        }
    }
    public class VioIsClosedException : VioException
    {
        public VioIsClosedException() : base("Transport channel is closed.", null)
        {
        }
    }
    public class VioReadCountException : VioException
    {
        /// <summary>
        /// Chains to the inner-exception constructor with null, so both constructors share one
        /// message.
        /// </summary>
        public VioReadCountException() : this((Exception)null)
        {
        }
        public VioReadCountException(Exception inner) : base("Read less bytes than expected. Probably the connection was forcefully closed by the remote server.", inner)
        {
        }
    }
    /// <summary>
    /// Derives from System.TimeoutException rather than VioException, so handlers that catch
    /// TimeoutException also catch it.
    /// </summary>
    public class VioTimeoutException : System.TimeoutException
    {
        /// <summary>
        /// Starts as an empty string and is reassigned only by the two-string constructor, which
        /// maps null to empty, so VioStateInfo never returns null.
        /// </summary>
        private string vioStateInfo = string.Empty;
        public VioTimeoutException()
        {
        }
        public VioTimeoutException(string message) : base(message)
        {
        }
        public VioTimeoutException(string message, string vioStateInfo) : base(message)
        {
            this.vioStateInfo = vioStateInfo == null ? string.Empty : vioStateInfo;
        }
        public VioTimeoutException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public string VioStateInfo
        {
            get
            {
                return vioStateInfo;
            }
        }
    }
}
