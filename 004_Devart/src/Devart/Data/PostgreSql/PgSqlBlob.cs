using System;
using Devart.Common;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Data.SqlTypes;
using System.IO;

namespace Devart.Data.PostgreSql
{
	/// <summary>
	/// Represents byte[] data stored as stream. SQL object in PostgreSQL - bytea.
	/// </summary>
	public class PgSqlBlob : Stream, IDisposable, ICloneable, INullable, IXmlSerializable, IConvertible
	{
		/// <summary>
		/// Gets an object that represents NULL value for PgSqlBlob data.
		/// </summary>
		public static readonly PgSqlBlob Null = new PgSqlBlob(true);

		/// <summary>
		/// Data stored as stream.
		/// </summary>
		protected MemoryStream data;

		/// <summary>
		/// Indicates whether PgSqlBlob contains NULL value.
		/// </summary>
		protected bool mIsNull;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PgSqlBlob() { data = new MemoryStream(); }

		/// <summary>
		/// Constructs instance with data that is parameter value.
		/// </summary>
		/// <param name="value">New data.</param>
		public PgSqlBlob(byte[] value)
		{
			if (value == null)
			{
				mIsNull = true;
				return;
			}
			// After writing, the position stays at the end of the data. Callers must seek to 0
			// before reading.
			data = new MemoryStream(value.Length);
			data.Write(value, 0, value.Length);
		}

		/// <summary>
		/// Creates a zero-filled stream of the given size for later writes.
		/// </summary>
		internal PgSqlBlob(int size)
		{
			data = new MemoryStream(size);
			data.SetLength(size);
		}

		internal PgSqlBlob(bool isNull) { this.mIsNull = isNull; }

		/// <summary>
		/// Releases the resources used by the PgSqlBlob object.
		/// </summary>
		public void Dispose()
		{
			Close();
			GC.SuppressFinalize(this);
		}

		internal byte[] GetBytes()
		{
			if (mIsNull || data == null)
				return new byte[0];

			return data.ToArray();
		}

		#region Stream's overrided members

		/// <summary>
		/// Gets a value indicating whether the current stream supports reading.
		/// </summary>
		public override bool CanRead
		{
			// Null instances have no stream, so they report every capability as false.
			get { return !mIsNull && data != null && data.CanRead; }
		}

		/// <summary>
		/// Gets a value indicating whether the current stream supports seeking.
		/// </summary>
		public override bool CanSeek
		{
			get { return !mIsNull && data != null && data.CanSeek; }
		}

		/// <summary>
		/// Gets a value indicating whether the current stream supports writing.
		/// </summary>
		public override bool CanWrite
		{
			get { return !mIsNull && data != null && data.CanWrite; }
		}

		/// <summary>
		/// Gets value indicating is PgSqlBlob equals EmptyBlob.
		/// </summary>
		public bool IsEmpty { get { return mIsNull || data == null || data.Length == 0; } }

		/// <summary>
		/// Gets value indicating is PgSqlBlob equals Null.
		/// </summary>
		public bool IsNull { get { return mIsNull; } }

		/// <summary>
		/// Gets the length in bytes of the stream.
		/// </summary>
		public override long Length
		{
			get
			{
				if (mIsNull || data == null)
					return 0;

				return data.Length;
			}
		}

		/// <summary>
		/// Gets or sets the position within the current stream.
		/// </summary>
		public override long Position
		{
			get
			{
				if (mIsNull || data == null)
					return 0;

				return data.Position;
			}
			set
			{
				if (!mIsNull && data != null)
					data.Seek(value, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Gets value of PgSqlBlob
		/// </summary>
		public byte[] Value
		{
			get
			{
				if (mIsNull || data == null)
				{
					return null;
				}
				return data.ToArray();
			}
		}

		/// <summary>
		/// Shifts in 4 bits per byte and folds back bits from the top nibble.
		/// </summary>
		private int HashKernel(byte[] bytes, int length)
		{
			if (length <= 0)
			{
				return 0;
			}
			int accum = 0;
			for (int ix = 0; ix < length; ++ix)
			{
				// Arithmetic shift keeps the sign, and the 0xff mask limits the feedback to one
				// byte.
				int temp = (int)((accum >> 0x1c) & 0xff);
				accum = accum << 4;
				accum ^= (int)bytes[ix];
				accum ^= temp;
			}
			return accum;
		}

		/// <summary>
		/// Returns this instance.
		/// </summary>
		/// <returns>a reference to this instance</returns>
		/// <remarks>Inherited from ICloneable</remarks>
		public object Clone()
		{
			// Returns the same instance, so the clone shares the data and position.
			return this;
		}

		/// <summary>
		/// Does nothing; the data stays available.
		/// </summary>
		public override void Close() { }

		/// <summary>
		/// Does nothing; the data is held in memory.
		/// </summary>
		public override void Flush() { }

		/// <summary>
		/// Reads a sequence of bytes from the current stream and advances the position within 
		/// the stream by the number of bytes read.
		/// </summary>
		/// <param name="buffer">When this method returns, contains the specified byte array with 
		/// the values between offset and (offset + count - 1) replaced by the bytes read from 
		/// the current source.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin storing 
		/// the data read from the current stream.</param>
		/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (mIsNull || data == null)
				return 0;

			return data.Read(buffer, offset, count);
		}

		/// <summary>
		/// Sets the position within the current stream.
		/// </summary>
		/// <param name="offset">A byte offset relative to the origin parameter.</param>
		/// <param name="origin">A value of type SeekOrigin indicating the reference point used to 
		/// obtain the new position.</param>
		public override long Seek(long offset, SeekOrigin origin)
		{
			if (mIsNull || data == null)
				return 0;

			return data.Seek(offset, origin);
		}

		/// <summary>
		/// Sets the length of the current stream.
		/// </summary>
		/// <param name="len">The desired length of the current stream in bytes.</param>
		public override void SetLength(long len)
		{
			if (mIsNull || data == null)
				return;

			data.SetLength(len);
		}

		/// <summary>
		/// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
		/// </summary>
		/// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
		/// <param name="count">The number of bytes to be written to the current stream.</param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (mIsNull || data == null)
				return;

			data.Write(buffer, offset, count);
		}

		#endregion

		/// <summary>
		/// Converts PgSqlBlob to string.
		/// </summary>
		/// <returns>String representation of PgSqlBlob.</returns>
		public override string ToString()
		{
			if (mIsNull || data == null)
				return "";

			byte[] res = data.ToArray();
			// The bytes are decoded with the provider's default encoding, not hex or escape
			// format.
			return EncodingHelper.DefaultEncoding().GetString(res, 0, res.Length);
		}

		/// <summary>
		/// Returns a value indicating whether this instance is equal to a specified object.
		/// </summary>
		/// <param name="obj">Object to compare with this instance.</param>
		/// <returns>Inherited from Object.</returns>
		public override bool Equals(object obj)
		{
			if (obj is PgSqlBlob)
				return (PgSqlBlob)obj == this;
			else
				return obj != null && obj.Equals(System.DBNull.Value) && this.IsNull;
		}

		/// <summary>
		/// Returns the hash code for the current PgSqlBlob object.
		/// </summary>
		/// <returns>The hash code for the current PgSqlBlob object.</returns>
		public override int GetHashCode()
		{
			if (mIsNull || data == null)
			{
				return 0;
			}
			byte[] bytes = this.Value;
			int count = bytes.Length;
			// Trailing zero bytes are ignored. Buffer padding past the data therefore does not
			// change the hash, and contents that differ only in trailing zeros hash the same.
			while (count > 0 && bytes[count - 1] == 0)
			{
				count--;
			}
			return this.HashKernel(bytes, count);
		}

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			if (PgSqlUtils.ReadNullValueFromXml(reader))
			{
				this.mIsNull = true;
				return;
			}
			string str = reader.ReadElementString();
			// Empty element text leaves the current data and null flag unchanged.
			if (!string.IsNullOrEmpty(str))
			{
				this.data = new MemoryStream(System.Convert.FromBase64String(str));
				this.mIsNull = false;
			}
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (IsNull)
			{
				PgSqlUtils.WriteNullValueToXml(writer);
			}
			else
			{
				// Writes the Base64 form of the whole internal buffer.
				writer.WriteString(System.Convert.ToBase64String(this.Value));
			}
		}

		#endregion

		#region IConvertible Members

		/// <summary>
		/// A non-null blob reports TypeCode.Object. Only ToString succeeds, and every other
		/// conversion throws InvalidCastException.
		/// </summary>
		TypeCode IConvertible.GetTypeCode()
		{
			if (this.IsNull)
				return TypeCode.DBNull;
			else
				return TypeCode.Object;
		}

		bool IConvertible.ToBoolean(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "Boolean" }));
		}

		byte IConvertible.ToByte(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "Byte" }));
		}

		char IConvertible.ToChar(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "Char" }));
		}

		DateTime IConvertible.ToDateTime(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "DateTime" }));
		}

		decimal IConvertible.ToDecimal(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "Decimal" }));
		}

		double IConvertible.ToDouble(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "Double" }));
		}

		short IConvertible.ToInt16(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "Int16" }));
		}

		int IConvertible.ToInt32(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "Int32" }));
		}

		long IConvertible.ToInt64(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "Int64" }));
		}

		sbyte IConvertible.ToSByte(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "SByte" }));
		}

		float IConvertible.ToSingle(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "Single" }));
		}

		string IConvertible.ToString(IFormatProvider provider)
		{
			return ToString();
		}

		object IConvertible.ToType(Type conversionType, IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", conversionType.Name }));
		}

		ushort IConvertible.ToUInt16(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "UInt16" }));
		}

		uint IConvertible.ToUInt32(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "UInt32" }));
		}

		ulong IConvertible.ToUInt64(IFormatProvider provider)
		{
			throw new InvalidCastException(String.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), new Object[] { "PgSqlBlob", "UInt64" }));
		}

		#endregion
	}
}
