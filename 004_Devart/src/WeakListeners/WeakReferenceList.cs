/*
 * Keeps listeners through weak references, each tagged with an integer kind, and notifies them by
 * kind. Entries are structs in a List; removal and notification clear a slot in place rather than
 * removing it, and later adds reuse cleared slots. NotifyAll passes each matching entry that still
 * holds a reference to DisposeOnNotify, and enumeration yields the targets of those same entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Devart.Common;

namespace WeakListeners
{
	internal class WeakReferenceList : IEnumerable
	{
		private List<WeakReferenceList.WeakListEntry> entries;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public WeakReferenceList()
		{
			this.entries = new List<WeakReferenceList.WeakListEntry>(100);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddWeak(object target)
		{
			this.Add(target, 0);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void Add(object target, int kind)
		{
			this.AddToFreeSlot(target, kind);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void AddToFreeSlot(object target, int kind)
		{
			// Reuses the first slot whose target reads as null, otherwise appends. For example,
			// after the entry at index 2 of five is removed, the next add lands at index 2 and
			// Count stays 5.
			for (int i = 0; i < this.entries.Count; i++)
			{
				if (this.entries[i].GetTarget() == null)
				{
					this.entries[i] = new WeakReferenceList.WeakListEntry(target, kind);
					return;
				}
			}
			this.entries.Add(new WeakReferenceList.WeakListEntry(target, kind));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerator GetEnumerator()
		{
			return new WeakReferenceList.WeakListEnumerator(this.entries);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void NotifyAll(int notification, int kind, object args)
		{
			for (int i = 0; i < this.entries.Count; i++)
			{
				// Entries are structs, so TryNotify runs on a copy; the copy is written back so
				// the kind and reference it clears reach the list.
				WeakReferenceList.WeakListEntry entry = this.entries[i];
				entry.TryNotify(notification, kind, args, this);
				this.entries[i] = entry;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearEntries()
		{
			this.entries.Clear();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void Remove(object target)
		{
			this.RemoveEntry(target);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void RemoveEntry(object target)
		{
			for (int i = 0; i < this.entries.Count; i++)
			{
				// Comparison is by reference. Only the first match is reset to default, which
				// leaves it with no reference, so enumeration and notification skip it.
				if (target == this.entries[i].GetTarget())
				{
					this.entries[i] = default(WeakReferenceList.WeakListEntry);
					return;
				}
			}
		}

		/// <summary>
		/// The base version casts the target to IDisposable, disposes it, and returns false, which
		/// makes TryNotify clear the entry; an override that returns true keeps the entry.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool DisposeOnNotify(int notification, object target, int kind, object args)
		{
			((IDisposable)target).Dispose();
			return false;
		}

		internal struct WeakListEntry
		{
			/// <summary>
			/// Kind 0 is used by AddWeak and is also what a cleared entry is reset to.
			/// </summary>
			private int kind;

			private WeakReference reference;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public WeakListEntry(object target, int kind)
			{
				this.kind = kind;
				this.reference = null;
				this.SetTarget(target);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool TryNotify(int notification, int kind, object args, WeakReferenceList collection)
			{
				// An entry with no reference is skipped and reports true.
				bool flag = this.IsAlive();
				if (!flag)
				{
					bool result = true;
					return result;
				}
				// A notification kind of 0 matches every entry; otherwise only equal kinds match.
				// For example, NotifyAll(n, 2, a) reaches only entries of kind 2.
				bool flag2 = kind == 0 || kind == this.kind;
				if (flag2)
				{
					object obj = this.GetTarget();
					// When the target reads as null, nothing is called and the entry is left as it
					// is.
					bool flag3 = obj != null && !collection.DisposeOnNotify(notification, obj, this.kind, args);
					if (flag3)
					{
						this.kind = 0;
						this.reference = null;
					}
				}
				bool result2 = false;
				return result2;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool IsAlive()
			{
				// Checks only that a reference is held, not that its target is still reachable.
				return this.reference != null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public int GetKind()
			{
				return this.kind;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetKind(int kind)
			{
				this.kind = kind;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public object GetTarget()
			{
				return Utils.GetWeakTarget(this.reference);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetTarget(object target)
			{
				Utils.SetWeakTarget(ref this.reference, target);
			}
		}

		private sealed class WeakListEnumerator : IEnumerator
		{
			private int index;

			private readonly List<WeakReferenceList.WeakListEntry> items;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal WeakListEnumerator(List<WeakReferenceList.WeakListEntry> items)
			{
				this.items = items;
				this.index = -1;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			bool IEnumerator.MoveNext()
			{
				// Moves forward from the current position, skipping slots with no reference. It
				// reads the live list, so slots added during enumeration are visited.
				int num = this.index + 1;
				while (num < this.items.Count)
				{
					this.index = num;
					bool flag = this.items[num].IsAlive();
					if (flag)
					{
						bool result = true;
						return result;
					}
					num++;
				}
				bool result2 = false;
				return result2;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			void IEnumerator.Reset()
			{
				this.index = -1;
			}

			object IEnumerator.Current
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					// Because IsAlive only checks the reference, this can still be null, the same
					// value AddToFreeSlot treats as a free slot.
					return this.items[this.index].GetTarget();
				}
			}
		}
	}
}
