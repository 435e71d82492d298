/*
 * Weak reference that also stores a string tag beside its target.
 */
using System;

internal class TaggedWeakReference : WeakReference
{
	public string Tag;

	public TaggedWeakReference(object target, string tag) : base(target)
	{
		Tag = tag;
	}
}
