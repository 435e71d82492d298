/*
 * Describes one column as a name plus size, precision and scale, with no checks beyond keeping the
 * name non-null; ToString returns the name.
 */
using Devart.Data.PostgreSql;
using System;
using System.ComponentModel;

namespace Devart.Common
{
	public class DbLoaderColumn : MarshalByRefObject
	{
		private string name = String.Empty;
		private int size;
		private int precision;
		private int scale;

		/// <summary>
		/// Leaves the name empty rather than null and all three numbers at zero.
		/// </summary>
		public DbLoaderColumn()
		{
		}

		public DbLoaderColumn(string name, int size, int precision, int scale)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			this.name = name;
			this.size = size;
			this.precision = precision;
			this.scale = scale;
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// This checks the new value, so a null value is not assigned.
				if (value == null)
					throw new ArgumentNullException("value");
				name = value;
			}
		}

		/// <summary>
		/// DefaultValue(0) only tells designers and serializers the default value; the field
		/// already starts at zero.
		/// </summary>
		[DefaultValue(0)]
		public virtual int Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		[DefaultValue(0)]
		public virtual int Precision
		{
			get
			{
				return precision;
			}
			set
			{
				precision = value;
			}
		}

		[DefaultValue(0)]
		public int Scale
		{
			get
			{
				return scale;
			}
			set
			{
				scale = value;
			}
		}

		public override string ToString() 
		{
			return Name;
		}
	}
}
