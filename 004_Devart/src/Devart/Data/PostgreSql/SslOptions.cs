/*
 * Holds the SSL/TLS connection settings as designer-editable properties that report each change to
 * an internal subscriber. String properties store null when unset and read back as empty. Each
 * setter compares through its getter, so only real changes are stored and announced through
 * PropertyChanged with a display name and the new value. The public constructors chain down to
 * shorter overloads or forward to the internal full constructor, and IsConfigured reports whether
 * any setting differs from its default.
 */
using System;
using System.ComponentModel;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
	[TypeConverter(typeof(SslOptionsConverter))]
	public sealed class SslOptions
	{
		private string _cipherList;
		private string _caCert;
		private string _cert;
		private string _key;
		/// <summary>
		/// Disable is the starting mode, and IsConfigured and the DefaultValue attribute on SslMode
		/// both treat it as unconfigured.
		/// </summary>
		private SslMode _sslMode = SslMode.Disable;
		private string _tlsProtocol;
		private bool _old;

		/// <summary>
		/// One delegate holds every subscriber and is changed only by the PropertyChanged accessors
		/// below.
		/// </summary>
		private SslOptionChangedHandler _propertyChangedEventHandler;

		public SslOptions()
		{
		}

		public SslOptions(string caCert) : this()
		{
			_caCert = caCert;
		}

		/// <summary>
		/// Chains through the caCert constructor to the empty one, so fields not passed keep their
		/// defaults: SslMode stays Disable and Old stays false.
		/// </summary>
		public SslOptions(string caCert, string cert, string key) : this(caCert)
		{
			_cert = cert;
			_key = key;
		}

		public SslOptions(string cipherList, string caCert, string cert, string key) : this(caCert, cert, key)
		{
			_cipherList = cipherList;
		}

		/// <summary>
		/// Forwards to the internal constructor with Old set to false, so only internal callers can
		/// build an instance whose Old is already true.
		/// </summary>
		public SslOptions(string cipherList, string caCert, string cert, string key, SslMode mode, string tlsProtocol)
			: this(cipherList, caCert, cert, key, mode, tlsProtocol, false)
		{
		}

		/// <summary>
		/// Sets every field directly without raising PropertyChanged, because no subscriber can be
		/// attached before construction ends.
		/// </summary>
		internal SslOptions(string cipherList, string caCert, string cert, string key, SslMode mode, string tlsProtocol, bool old)
		{
			_caCert = caCert;
			_cipherList = cipherList;
			_cert = cert;
			_key = key;
			_sslMode = mode;
			_tlsProtocol = tlsProtocol;
			_old = old;
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("SslOptions_SSLMode")]
		[DefaultValue(SslMode.Disable)]
		public SslMode SslMode
		{
			get
			{
				return _sslMode;
			}
			set
			{
				// A real change is stored and then announced as "SSLMode" with the new value.
				// Assigning the current mode raises nothing.
				if (SslMode != value)
				{
					_sslMode = value;
					OnPropertyChanged("SSLMode", value);
				}
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("SslOptions_CipherList")]
		[DefaultValue("")]
		[Browsable(true)]
		public string CipherList
		{
			get
			{
				if (_cipherList == null)
					return string.Empty;
				return _cipherList;
			}
			set
			{
				// The comparison goes through the getter, so a stored null equals "", and
				// assigning "" to an unset list raises no event.
				if (CipherList != value)
				{
					_cipherList = value;
					OnPropertyChanged("SSL Cipher List", value);
				}
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue("")]
		[Editor("Devart.Data.PostgreSql.Design.SslOptionCACertEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[Browsable(true)]
		[ResourceKey("SslOptions_CACert")]
		[MergableProperty(false)]
		public string CACert
		{
			get
			{
				if (_caCert == null)
					return string.Empty;
				return _caCert;
			}
			set
			{
				if (CACert != value)
				{
					_caCert = value;
					OnPropertyChanged("SSL CA Cert", value);
				}
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue("")]
		[Editor("Devart.Data.PostgreSql.Design.SslOptionCertEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[Browsable(true)]
		[ResourceKey("SslOptions_Cert")]
		[MergableProperty(false)]
		public string Cert
		{
			get
			{
				if (_cert == null)
					return string.Empty;
				return _cert;
			}
			set
			{
				if (Cert != value)
				{
					_cert = value;
					OnPropertyChanged("SSL Cert", value);
				}
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue("")]
		[Editor("Devart.Data.PostgreSql.Design.SslOptionKeyEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[Browsable(true)]
		[ResourceKey("SslOptions_Key")]
		[MergableProperty(false)]
		public string Key
		{
			get
			{
				if (_key == null)
					return string.Empty;
				return _key;
			}
			set
			{
				if (Key != value)
				{
					_key = value;
					OnPropertyChanged("SSL Key", value);
				}
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		[DefaultValue("")]
		[ResourceKey("SslOptions_TlsProtocol")]
		public string TlsProtocol
		{
			get
			{
				if (_tlsProtocol == null)
					return string.Empty;
				return _tlsProtocol;
			}
			set
			{
				if (TlsProtocol != value)
				{
					_tlsProtocol = value;
					OnPropertyChanged("SSL TLS Protocol", value);
				}
			}
		}

		/// <summary>
		/// Unlike the other properties it carries no designer attributes. It still counts toward
		/// IsConfigured and raises "SSL Old" when it changes.
		/// </summary>
		public bool Old
		{
			get
			{
				return _old;
			}
			set
			{
				if (Old != value)
				{
					_old = value;
					OnPropertyChanged("SSL Old", value);
				}
			}
		}

		/// <summary>
		/// Returns a fixed label and never the stored certificate or key values.
		/// </summary>
		public override string ToString()
		{
			return "SslOptions";
		}

		/// <summary>
		/// True when any setting is off its default: a non-empty string, a mode other than Disable,
		/// or Old set. A fresh instance gives false, and setting only CACert to a file path gives
		/// true.
		/// </summary>
		internal bool IsConfigured()
		{
			return CipherList != "" ||
				CACert != "" ||
				Cert != "" ||
				Key != "" ||
				SslMode != SslMode.Disable ||
				TlsProtocol != "" ||
				Old;
		}

		private void OnPropertyChanged(string name, object value)
		{
			if (_propertyChangedEventHandler != null)
				_propertyChangedEventHandler(name, value);
		}

		internal event SslOptionChangedHandler PropertyChanged
		{
			// Subscribes without a lock. It combines the handler into a copy, publishes it with
			// CompareExchange, and retries on the newer value whenever another thread changed the
			// field first.
			add
			{
				SslOptionChangedHandler propertyChangedEventHandler = this._propertyChangedEventHandler;
				SslOptionChangedHandler value2;
				do
				{
					value2 = propertyChangedEventHandler;
					SslOptionChangedHandler value3 = (SslOptionChangedHandler)System.Delegate.Combine(value2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<SslOptionChangedHandler>(ref this._propertyChangedEventHandler, value3, value2);
				}
				while (propertyChangedEventHandler != value2);
			}
			// Uses the same retry loop with Delegate.Remove to drop the handler, and leaves the
			// list as it was if the handler was never added.
			remove
			{
				SslOptionChangedHandler propertyChangedEventHandler = this._propertyChangedEventHandler;
				SslOptionChangedHandler value2;
				do
				{
					value2 = propertyChangedEventHandler;
					SslOptionChangedHandler value3 = (SslOptionChangedHandler)System.Delegate.Remove(value2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<SslOptionChangedHandler>(ref this._propertyChangedEventHandler, value3, value2);
				}
				while (propertyChangedEventHandler != value2);
			}
		}
	}
}
