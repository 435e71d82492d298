/*
 * Wraps another property descriptor so that PgSqlRow values are exposed as PgSqlRowView objects
 * tied to the owning component, and views are unwrapped again on set. Every other member delegates
 * to the wrapped descriptor.
 */
using Devart.Data.PostgreSql;
using System;
using System.ComponentModel;

internal class RowViewPropertyDescriptor : PropertyDescriptor
{
	internal PropertyDescriptor inner;

	public RowViewPropertyDescriptor(PropertyDescriptor inner) : base(inner.Name, null)
	{
		this.inner = inner;
	}

	public override bool CanResetValue(object component)
	{
		return this.inner.CanResetValue(component);
	}

	public override object GetValue(object component)
	{
		object value = this.inner.GetValue(component);
		// A PgSqlRow value is wrapped together with the component, which must be an
		// IEditableObject, and this descriptor; any other value is returned unchanged.
		if (value is PgSqlRow)
		{
			return new PgSqlRowView(value, (IEditableObject)component, this);
		}
		return value;
	}

	public override void SetValue(object component, object value)
	{
		// A view is unwrapped to its Value before it reaches the inner descriptor; any other value
		// is passed as it is.
		PgSqlRowView pgSqlRowView = value as PgSqlRowView;
		if (pgSqlRowView != null)
		{
			this.inner.SetValue(component, pgSqlRowView.Value);
			return;
		}
		this.inner.SetValue(component, value);
	}

	public override void ResetValue(object component)
	{
		this.inner.ResetValue(component);
	}

	public override bool IsReadOnly
	{
		get
		{
			return this.inner.IsReadOnly;
		}
	}

	public override Type PropertyType
	{
		get
		{
			// Reports PgSqlRowView even for values that GetValue returns unwrapped.
			return typeof(PgSqlRowView);
		}
	}

	public override Type ComponentType
	{
		get
		{
			return this.inner.ComponentType;
		}
	}

	public override bool ShouldSerializeValue(object component)
	{
		return this.inner.ShouldSerializeValue(component);
	}
}
