/*
 * A read-only property descriptor that presents the component itself as the property value:
 * GetValue returns whatever object it is given. Both types are reported as Object, resetting and
 * serializing are declined, and ResetValue and SetValue do nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Devart.Common
{
	internal class IdentityPropertyDescriptor : PropertyDescriptor
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal IdentityPropertyDescriptor(string name) : base(name, null)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override Type ComponentType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return typeof(System.Object);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override object GetValue(object component)
		{
			return component;
		}

		public override bool IsReadOnly
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return true;
			}
		}

		public override Type PropertyType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return typeof(System.Object);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ResetValue(object component)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void SetValue(object component, object value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
