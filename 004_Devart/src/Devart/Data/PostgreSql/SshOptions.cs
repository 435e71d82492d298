/*
 * Holds the SSH tunnel settings as properties that a design-time property grid can edit and that
 * report each change to an internal subscriber. Every string property stores null when unset but
 * reads back as an empty string. Each setter compares against that read-back value before it
 * stores the new value and raises PropertyChanged with a display name and the value. IsConfigured
 * tells whether any setting differs from its default, and GetAuthMethod turns the chosen
 * SshAuthenticationType into an AuthenticationMode. Subscribers attach through the PropertyChanged
 * event, whose add and remove accessors update the shared delegate field without a lock.
 */
using System;
using System.ComponentModel;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
	[TypeConverter(typeof(SshOptionsConverter))]
	public sealed class SshOptions
	{
		/// <summary>
		/// Starts at DefaultPort, so a new instance, and any constructor without a port argument,
		/// uses 22. IsConfigured treats any other value as a change.
		/// </summary>
		private int _port = DefaultPort;
		private string _host;
		private string _user;
		private string _password;
		private string _cipherList;
		private string _privateKey;
		private string _passphrase;
		/// <summary>
		/// Password is the starting mode, and IsConfigured and the DefaultValue attribute on
		/// AuthenticationType both compare against it.
		/// </summary>
		private SshAuthenticationType _authenticationType = SshAuthenticationType.Password;
		private string _hostKey;
		private bool _strictHostKeyChecking;

		/// <summary>
		/// One multicast delegate holds every subscriber. It is written only through the
		/// PropertyChanged accessors and read by OnPropertyChanged.
		/// </summary>
		private SshOptionChangedHandler _propertyChangedEventHandler;
		internal const int DefaultPort = 22;

		public SshOptions()
		{
		}

		/// <summary>
		/// Each constructor fills a longer run of the settings, and any field not passed keeps its
		/// initial value. This overload leaves the host unset, the port at 22 and the mode at
		/// Password.
		/// </summary>
		public SshOptions(string user, string password)
		{
			this._user = user;
			this._password = password;
		}

		public SshOptions(string host, string user, string password)
		{
			this._host = host;
			this._user = user;
			this._password = password;
		}

		public SshOptions(string host, int port, string user, string password)
		{
			this._host = host;
			this._port = port;
			this._user = user;
			this._password = password;
		}

		public SshOptions(string host, int port, string user, string password, string cipherList)
		{
			this._host = host;
			this._port = port;
			this._user = user;
			this._password = password;
			this._cipherList = cipherList;
		}

		public SshOptions(string host, int port, string user, string password, string cipherList, string privateKey)
		{
			this._host = host;
			this._port = port;
			this._user = user;
			this._password = password;
			this._cipherList = cipherList;
			this._privateKey = privateKey;
		}

		public SshOptions(string host, int port, string user, string password, string cipherList, string privateKey, string passphrase)
		{
			this._host = host;
			this._port = port;
			this._user = user;
			this._password = password;
			this._cipherList = cipherList;
			this._privateKey = privateKey;
			this._passphrase = passphrase;
		}

		public SshOptions(string host, int port, string user, string password, string cipherList, string privateKey, string passphrase, SshAuthenticationType authenticationType)
		{
			this._host = host;
			this._port = port;
			this._user = user;
			this._password = password;
			this._cipherList = cipherList;
			this._privateKey = privateKey;
			this._passphrase = passphrase;
			this._authenticationType = authenticationType;
		}

		/// <summary>
		/// The hostKeys argument is stored as the single HostKey string with no parsing or
		/// splitting.
		/// </summary>
		public SshOptions(string host, int port, string user, string password, string cipherList, string privateKey, string passphrase, SshAuthenticationType authenticationType, string hostKeys)
		{
			this._host = host;
			this._port = port;
			this._user = user;
			this._password = password;
			this._cipherList = cipherList;
			this._privateKey = privateKey;
			this._passphrase = passphrase;
			this._authenticationType = authenticationType;
			this._hostKey = hostKeys;
		}

		public SshOptions(string host, int port, string user, string password, string cipherList, string privateKey, string passphrase, SshAuthenticationType authenticationType, string hostKeys, bool strictHostKeyChecking)
		{
			this._host = host;
			this._port = port;
			this._user = user;
			this._password = password;
			this._cipherList = cipherList;
			this._privateKey = privateKey;
			this._passphrase = passphrase;
			this._authenticationType = authenticationType;
			this._hostKey = hostKeys;
			this._strictHostKeyChecking = strictHostKeyChecking;
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue("")]
		[ResourceKey("SshOptions_Host")]
		[Browsable(true)]
		public string Host
		{
			// Returns empty rather than null, so callers and IsConfigured can compare with ""
			// directly.
			get
			{
				if (this._host == null)
					return string.Empty;
				return this._host;
			}
			set
			{
				// The comparison goes through the getter, so a stored null equals "". Assigning ""
				// to an unset host changes nothing and raises no event. A real change is stored
				// first and then reported under the name "SSH Host".
				if (this.Host != value)
				{
					this._host = value;
					this.OnPropertyChanged("SSH Host", value);
				}
			}
		}

		[ResourceKey("SshOptions_Port")]
		[DefaultValue(DefaultPort)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		public int Port
		{
			get
			{
				return this._port;
			}
			set
			{
				// Only an actual change is stored and reported, so assigning the same port again
				// raises no event.
				if (this.Port != value)
				{
					this._port = value;
					this.OnPropertyChanged("SSH Port", value);
				}
			}
		}

		[ResourceKey("SshOptions_User")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		public string User
		{
			get
			{
				if (this._user == null)
					return string.Empty;
				return this._user;
			}
			set
			{
				if (this.User != value)
				{
					this._user = value;
					this.OnPropertyChanged("SSH User", value);
				}
			}
		}

		[PasswordPropertyText(true)]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		[ResourceKey("SshOptions_Password")]
		public string Password
		{
			get
			{
				if (this._password == null)
					return string.Empty;
				return this._password;
			}
			set
			{
				if (this.Password != value)
				{
					this._password = value;
					this.OnPropertyChanged("SSH Password", value);
				}
			}
		}

		[Browsable(true)]
		[ResourceKey("SshOptions_CipherList")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue("")]
		public string CipherList
		{
			get
			{
				if (this._cipherList == null)
					return string.Empty;
				return this._cipherList;
			}
			set
			{
				if (this.CipherList != value)
				{
					this._cipherList = value;
					this.OnPropertyChanged("SSH Cipher List", value);
				}
			}
		}

		/// <summary>
		/// The editor type is named by strings, so the designer can load it by name when the
		/// private key is edited and this assembly does not reference the design assembly at
		/// compile time.
		/// </summary>
		[ResourceKey("SshOptions_PrivateKey")]
		[DefaultValue("")]
		[Editor("Devart.Data.PostgreSql.Design.SshOptionPrivateKeyEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[MergableProperty(false)]
		[Browsable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public string PrivateKey
		{
			get
			{
				if (this._privateKey == null)
					return string.Empty;
				return this._privateKey;
			}
			set
			{
				if (this.PrivateKey != value)
				{
					this._privateKey = value;
					this.OnPropertyChanged("SSH Private Key", value);
				}
			}
		}

		[DefaultValue("")]
		[Browsable(true)]
		[ResourceKey("")]
		[PasswordPropertyText(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public string Passphrase
		{
			get
			{
				if (this._passphrase == null)
					return string.Empty;
				return this._passphrase;
			}
			set
			{
				if (this.Passphrase != value)
				{
					this._passphrase = value;
					this.OnPropertyChanged("SSH Passphrase", value);
				}
			}
		}

		[ResourceKey("SshOptions_AuthenticationType")]
		[DefaultValue(SshAuthenticationType.Password)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		public SshAuthenticationType AuthenticationType
		{
			get
			{
				return this._authenticationType;
			}
			set
			{
				if (this.AuthenticationType != value)
				{
					this._authenticationType = value;
					this.OnPropertyChanged("SSH Authentication Type", value);
				}
			}
		}

		[ResourceKey("SshOptions_HostKey")]
		[Browsable(true)]
		[MergableProperty(false)]
		[Editor("Devart.Data.PostgreSql.Design.SshOptionHostKeyKeyEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue("")]
		public string HostKey
		{
			get
			{
				if (this._hostKey == null)
					return string.Empty;
				return this._hostKey;
			}
			set
			{
				if (this.HostKey != value)
				{
					this._hostKey = value;
					this.OnPropertyChanged("SSH Host Key", value);
				}
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		[ResourceKey("SshOptions_Strict_Host_Key_Checking")]
		[DefaultValue(false)]
		public bool StrictHostKeyChecking
		{
			get
			{
				return this._strictHostKeyChecking;
			}
			set
			{
				if (this.StrictHostKeyChecking != value)
				{
					this._strictHostKeyChecking = value;
					this.OnPropertyChanged("SSH Strict Host Key Checking", value);
				}
			}
		}

		/// <summary>
		/// Returns a fixed label and never any stored value such as Password or Passphrase.
		/// </summary>
		public override string ToString()
		{
			return "SshOptions";
		}

		/// <summary>
		/// True as soon as any setting differs from its default. The defaults are an empty string
		/// for each text property, 22 for Port, Password for AuthenticationType and false for
		/// StrictHostKeyChecking. For example, a fresh instance gives false, and setting only Port
		/// to 2222 gives true.
		/// </summary>
		internal bool IsConfigured()
		{
			return Host != "" ||
				User != "" ||
				Port != DefaultPort ||
				Password != "" ||
				CipherList != "" ||
				PrivateKey != "" ||
				Passphrase != "" ||
				AuthenticationType != SshAuthenticationType.Password ||
				HostKey != "" ||
				StrictHostKeyChecking;
		}

		/// <summary>
		/// KeyboardInteractive and Password map to the modes of the same name. Every other
		/// AuthenticationType value falls through to PublicKey.
		/// </summary>
		internal AuthenticationMode GetAuthMethod()
		{
			if (AuthenticationType == SshAuthenticationType.KeyboardInteractive)
				return AuthenticationMode.KeyboardInteractive;
			if (AuthenticationType == SshAuthenticationType.Password)
				return AuthenticationMode.Password;
			return AuthenticationMode.PublicKey;
		}

		/// <summary>
		/// With no subscriber the change is only stored. Otherwise the handler gets the display
		/// name passed by the setter and the new value as an object.
		/// </summary>
		private void OnPropertyChanged(string name, object value)
		{
			if (this._propertyChangedEventHandler != null)
				_propertyChangedEventHandler(name, value);
		}

		internal event SshOptionChangedHandler PropertyChanged
		{
			// Combines the new handler into a copy and publishes it with CompareExchange. If
			// another thread replaced the field in between, the exchange returns a different
			// delegate and the loop retries on that newer value, so a concurrent subscription is
			// not lost.
			add
			{
				SshOptionChangedHandler propertyChangedEventHandler = this._propertyChangedEventHandler;
				SshOptionChangedHandler value2;
				do
				{
					value2 = propertyChangedEventHandler;
					SshOptionChangedHandler value3 = (SshOptionChangedHandler)System.Delegate.Combine(value2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<SshOptionChangedHandler>(ref this._propertyChangedEventHandler, value3, value2);
				}
				while (propertyChangedEventHandler != value2);
			}
			// Uses the same retry loop as add, with Delegate.Remove. Removing a handler that was
			// never added leaves the list as it was.
			remove
			{
				SshOptionChangedHandler propertyChangedEventHandler = this._propertyChangedEventHandler;
				SshOptionChangedHandler value2;
				do
				{
					value2 = propertyChangedEventHandler;
					SshOptionChangedHandler value3 = (SshOptionChangedHandler)System.Delegate.Remove(value2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<SshOptionChangedHandler>(ref this._propertyChangedEventHandler, value3, value2);
				}
				while (propertyChangedEventHandler != value2);
			}
		}
	}
}
