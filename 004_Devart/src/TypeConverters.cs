/*
 * Two design-time type converters. StringArrayConverter turns a semicolon-separated string into a
 * string array and joins an array back the same way. ParentRelationConverter lets code
 * serialization rebuild a ParentDataRelation through its three-argument constructor and shows a
 * fixed label as the relation's text.
 */
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Text;
using Devart.Common;

internal class StringArrayConverter : TypeConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
	{
		if (sourceType == typeof(string))
			return true;
		return base.CanConvertFrom(context, sourceType);
	}

	public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
	{
		if (destinationType == typeof(string[]))
			return true;
		return base.CanConvertTo(context, destinationType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		// A null value or an empty string both become null, not an empty array.
		if (value == null || (value as string) == "")
			return null;

		if (value is string)
			return ((string)value).Split(';');

		return base.ConvertFrom(context, culture, value);
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
	{
		if ((destinationType == typeof(string)) && (value is string[]))
		{
			StringBuilder strBuilder = new StringBuilder();
			foreach (string s in (string[])value)
			{
				// A separator is added only once the builder holds text, so {"A","B"} yields "A;B"
				// without a trailing semicolon.
				if (strBuilder.Length != 0)
					strBuilder.Append(";");
				strBuilder.Append(s);
			}
			if (strBuilder != null)
				return strBuilder.ToString();
			else
				return null;
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}

internal class ParentRelationConverter : ExpandableObjectConverter
{
	public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
	{
		if (destinationType == typeof(InstanceDescriptor))
			return true;
		return base.CanConvertTo(context, destinationType);
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
	{
		if (destinationType == null)
			throw new System.ArgumentException("Invalid destination type");

		if ((destinationType == typeof(InstanceDescriptor)) && (value is ParentDataRelation))
		{
			ParentDataRelation relation = (ParentDataRelation)value;
			// The lookup needs a public constructor taking a DbDataTable and two string arrays; if
			// none is found, the call falls through to the base converter.
			ConstructorInfo ci = typeof(ParentDataRelation).GetConstructor(new System.Type[] { typeof(DbDataTable), typeof(string[]), typeof(string[]) });
			if (ci != null)
				return new InstanceDescriptor(ci, new object[] { relation.ParentTable, relation.ParentColumnNames, relation.ChildColumnNames });
		}
		else if (destinationType == typeof(string))
		{
			// Every value gets this same label, whatever its columns.
			return "(ParentRelation)";
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}
