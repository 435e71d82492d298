/*
 * Describes one named, typed property of a PgSqlRowView for data binding. Gets and sets go through
 * the row view, and reset and read-only behaviour come from a DefaultValueAttribute or
 * ReadOnlyAttribute.Yes in the descriptor's attributes.
 */
using Devart.Data.PostgreSql;
using System;
using System.ComponentModel;

internal class RowPropertyDescriptor : PropertyDescriptor
{
	private Type propertyType;

	private string name;

	public RowPropertyDescriptor(Type propertyType, string name) : base(name, null)
	{
		this.name = name;
		this.propertyType = propertyType;
	}

	public override bool CanResetValue(object component)
	{
		// Returns true only when a default value exists and equals the current value.
		DefaultValueAttribute defaultValueAttribute = (DefaultValueAttribute)this.Attributes[typeof(DefaultValueAttribute)];
		if (defaultValueAttribute == null)
		{
			return false;
		}
		return defaultValueAttribute.Value.Equals(this.GetValue(component));
	}

	public override object GetValue(object component)
	{
		// A component that is not a PgSqlRowView reads as null, whereas SetValue casts such a
		// component and throws InvalidCastException.
		PgSqlRowView pgSqlRowView = component as PgSqlRowView;
		if (pgSqlRowView != null)
		{
			return pgSqlRowView.GetValue(this);
		}
		return null;
	}

	public override void SetValue(object component, object value)
	{
		PgSqlRowView pgSqlRowView = (PgSqlRowView)component;
		if (pgSqlRowView != null)
		{
			pgSqlRowView.SetValue(this, value);
		}
	}

	public override void ResetValue(object component)
	{
		DefaultValueAttribute defaultValueAttribute = (DefaultValueAttribute)this.Attributes[typeof(DefaultValueAttribute)];
		if (defaultValueAttribute != null)
		{
			this.SetValue(component, defaultValueAttribute.Value);
		}
	}

	public override bool IsReadOnly
	{
		get
		{
			return base.Attributes.Contains(ReadOnlyAttribute.Yes);
		}
	}

	public override Type PropertyType
	{
		get
		{
			return this.propertyType;
		}
	}

	public override Type ComponentType
	{
		get
		{
			// Reports object, so no particular component type is required.
			return typeof(object);
		}
	}

	public override bool ShouldSerializeValue(object component)
	{
		return false;
	}
}
