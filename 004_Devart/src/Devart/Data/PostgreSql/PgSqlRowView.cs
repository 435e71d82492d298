/*
 * Presents one value, usually a composite PgSqlRow, as a one-item bindable list, so data binding
 * can show and edit its fields through property descriptors built from the row type's attributes.
 * Views nest: a view points either to a parent PgSqlRowView or to a DbDataRowView, and the chain
 * ends at the data table row. SetValue buffers changes in a copy of the value; EndEdit writes the
 * copy back, hands the top value to the table and ends the parent row's edit, and re-reads the
 * Original version if that fails. CancelEdit discards the copy.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

namespace Devart.Data.PostgreSql
{

	internal class PgSqlRowView : IBindingList, IList, ITypedList, IEditableObject
	{
		#region Class Variables
		/// <summary>
		/// value holds the committed value; newValue holds the edit copy while inEditMode is true.
		/// </summary>
		private object value;
		private object newValue;
		private IList parentList;
		/// <summary>
		/// At most one parent is set: the first constructor sets parentList only, and the second
		/// leaves parentList null and sets parentRowView.
		/// </summary>
		private IEditableObject parentRowView;
		private bool inEditMode;
		private PropertyDescriptor propertyDescriptor;
		private  PgSqlRowView currentPgSqlRowView;
		/// <summary>
		/// Set by BeginEdit so the edit copy is made on the first SetValue instead of when the edit
		/// begins.
		/// </summary>
		private bool cachedBeginEdit;
		#endregion //Class Variables

		#region Constructors

		public PgSqlRowView(object value, IList parentList)
		{
			this.value = value;
			this.parentList = parentList;
			parentRowView = null;
			inEditMode = false;
		}

		public PgSqlRowView(object value, IEditableObject parentRowView, PropertyDescriptor propertyDescriptor) : this(value, (IList)null)
		{
			this.parentRowView = parentRowView;
			this.propertyDescriptor = propertyDescriptor;
		}

		#endregion //Constructors

		#region ICollection support

		void ICollection.CopyTo(Array array, int index)
		{
		}

		int ICollection.Count
		{
			get
			{
				// The view always reports exactly one item, the wrapped value.
				return 1;
			}
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				return null;
			}
		}

		#endregion //ICollection support

		#region IEnumerable support

		IEnumerator IEnumerable.GetEnumerator()
		{
			return null;
		}

		#endregion //IEnumerable support

		#region IBindingList support

		bool IBindingList.AllowEdit
		{
			get
			{
				return (true);
			}
		}

		bool IBindingList.AllowNew
		{
			get
			{
				return (false);
			}
		}

		bool IBindingList.AllowRemove
		{
			get
			{
				return (false);
			}
		}

		bool IBindingList.IsSorted
		{
			get
			{
				return (false);
			}
		}

		ListSortDirection IBindingList.SortDirection
		{
			get
			{
				return (ListSortDirection.Ascending);
			}
		}

		PropertyDescriptor IBindingList.SortProperty
		{
			get
			{
				return (null);
			}
		}

		bool IBindingList.SupportsChangeNotification
		{
			get
			{
				return (true);
			}
		}

		bool IBindingList.SupportsSearching
		{
			get
			{
				return (false);
			}
		}

		bool IBindingList.SupportsSorting
		{
			get
			{
				return (false);
			}
		}

		void IBindingList.AddIndex(PropertyDescriptor property)
		{
		}

		object IBindingList.AddNew()
		{
			return (null);
		}

		void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
		}

		int IBindingList.Find(PropertyDescriptor property, object key)
		{
			return (-1);
		}

		void IBindingList.RemoveIndex(PropertyDescriptor property)
		{
		}

		void IBindingList.RemoveSort()
		{
		}

		private event ListChangedEventHandler onListChanged;
		event ListChangedEventHandler IBindingList.ListChanged
		{
			add
			{
				onListChanged += value;
			}
			remove
			{
				onListChanged -= value;
			}
		}

		/// <summary>
		/// A handler that throws does not reach the callers of EndEdit or CancelEdit.
		/// </summary>
		protected void OnListChanged(ListChangedEventArgs e)
		{
			try
			{
				if (onListChanged != null)
					onListChanged(this, e);
			}
			catch
			{
				//Ignore exceptions
			}
		}
		#endregion //IBindingList support

		#region IList support

		bool IList.IsFixedSize
		{
			get
			{
				return (true);
			}
		}

		bool IList.IsReadOnly
		{
			get
			{
				return (false);
			}
		}

		object IList.this[int index]
		{
			get
			{
				// Every index returns the same item. A new child view is made only if none is
				// cached, if the cached one wraps a different object (compared by reference), or
				// if it belongs to another list.
				if ((currentPgSqlRowView == null) || (currentPgSqlRowView.value != value) || (currentPgSqlRowView.parentList != (IList)this))
					currentPgSqlRowView = new PgSqlRowView(value, this);

				return currentPgSqlRowView;
			}
			set
			{
				// Assigning anything other than a PgSqlRowView throws InvalidCastException; the
				// item's Value is taken, which is its edit copy if it is editing.
				currentPgSqlRowView = (PgSqlRowView)value;
				this.value = currentPgSqlRowView.Value;
			}
		}

		int IList.Add(object value)
		{
			return (-1);
		}

		void IList.Clear()
		{
		}

		bool IList.Contains(object value)
		{
			return (true);
		}

		int IList.IndexOf(object value)
		{
			return (0);
		}

		void IList.Insert(int index, object value)
		{
		}

		void IList.Remove(object value)
		{
		}

		void IList.RemoveAt(int index)
		{
		}
		#endregion //IList support

		#region ITypedList support

		/// <summary>
		/// Follows listAccessors from startIndex, matching each name to an attribute. A row-typed
		/// attribute moves the walk into its row type; a scalar attribute yields one descriptor for
		/// itself. For accessors [addr, city], where addr is a row, the result is the single city
		/// descriptor. When the accessors run out, all attributes of the type reached are listed.
		/// </summary>
		internal static void GetProperties(PropertyDescriptorCollection propertyDescriptors, PgSqlRowType objectType, PropertyDescriptor[] listAccessors, int startIndex)
		{
			if (listAccessors == null || listAccessors.Length == 0 || startIndex >= listAccessors.Length)
			{
				GetProperties(propertyDescriptors, objectType);
				return;
			}
			PgSqlAttribute fieldType = objectType.Attributes[listAccessors[startIndex].Name];
			PgSqlType sqlType = fieldType.DbType;
			if (sqlType == PgSqlType.Row)
			{
				GetProperties(propertyDescriptors, fieldType.RowType, listAccessors, startIndex + 1);
			}
			else
			{
				propertyDescriptors.Clear();
				PropertyDescriptor descriptor = new RowPropertyDescriptor(PgSqlUtils.PgSqlTypeToType((int)fieldType.DbType, fieldType.AllowDateTimeOffset), fieldType.Name);
				propertyDescriptors.Add(descriptor);
			}
		}

		internal static void GetProperties(PropertyDescriptorCollection propertyDescriptors, PgSqlRowType pgSqlType)
		{
			PgSqlAttributeCollection attributes = pgSqlType.Attributes;
			propertyDescriptors.Clear();
			for (int i = 0; i < attributes.Count; i++)
			{
				PgSqlType sqlType = attributes[i].DbType;

				PropertyDescriptor descriptor;
				if (sqlType == PgSqlType.Row)
				{
					// Row-typed attributes are wrapped in RowViewPropertyDescriptor; scalar
					// attributes get a plain RowPropertyDescriptor.
					descriptor = new RowViewPropertyDescriptor(new RowPropertyDescriptor(PgSqlUtils.PgSqlTypeToType((int)attributes[i].DbType, attributes[i].AllowDateTimeOffset), attributes[i].Name));
				}
				else
				{
					descriptor = new RowPropertyDescriptor(PgSqlUtils.PgSqlTypeToType((int)attributes[i].DbType, attributes[i].AllowDateTimeOffset), attributes[i].Name);
				}
				propertyDescriptors.Add(descriptor);
			}
		}

		PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			PropertyDescriptorCollection propertyDescriptors = new PropertyDescriptorCollection(null);
			// A value that is not a PgSqlRow is shown as one property, named after its type's full
			// name.
			if (value is PgSqlRow)
				GetProperties(propertyDescriptors, ((PgSqlRow)value).RowType, listAccessors, 0);
			else
				propertyDescriptors.Add(new RowPropertyDescriptor(value.GetType(), value.GetType().ToString()));
			return propertyDescriptors;
		}

		string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
		{
			if (value is PgSqlRow)
				return ((PgSqlRow)value).RowType.Name;
			else
				return value.GetType().ToString();
		}
		#endregion //ITypedList support

		#region DataView's support editing of columnar data

		/// <summary>
		/// Climbs to the top of the chain, reads the column from the DbDataRowView at the requested
		/// version, then on the way back down each level takes its own attribute from the row
		/// above. Returns null when no parent exists or a parent value is not a row.
		/// </summary>
		internal object RefreshObjectTree(DataRowVersion version)
		{
			PgSqlRowView parentPgSqlRowView = parentList as PgSqlRowView;
			if (parentPgSqlRowView != null)
				return value = parentPgSqlRowView.RefreshObjectTree(version);
			parentPgSqlRowView = parentRowView as PgSqlRowView;
			Common.DbDataRowView parentDataRowView;
			if (parentPgSqlRowView != null)
			{
				PgSqlRow rowValue = parentPgSqlRowView.RefreshObjectTree(version) as PgSqlRow;
				if (rowValue != null)
				{
					value = rowValue[rowValue.RowType.Attributes[propertyDescriptor.Name]];
					return (value);
				}
				return null;
			}
			parentDataRowView = parentRowView as Common.DbDataRowView;
			if (parentDataRowView != null)
			{
				return value = parentDataRowView.Row[propertyDescriptor.Name, version];
			}
			return null;
		}

		/// <summary>
		/// Climbs to the view whose parent is a DbDataRowView, and that view hands its value to the
		/// table through PgSqlObjectColumnValueSetPatch.
		/// </summary>
		internal void MakeModifiedObjectTree()
		{
			PgSqlRowView parentPgSqlRowView = parentList as PgSqlRowView;
			if (parentPgSqlRowView == null)
				parentPgSqlRowView = parentRowView as PgSqlRowView;
			if (parentPgSqlRowView != null)
			{
				parentPgSqlRowView.MakeModifiedObjectTree();
				return;
			}
			Common.DbDataRowView parentDataRowView = parentRowView as Common.DbDataRowView;
			if (parentDataRowView != null)
			{
				((PgSqlDataTable)parentDataRowView.Row.Table).PgSqlObjectColumnValueSetPatch(parentDataRowView, value, propertyDescriptor);
			}
		}

		/// <summary>
		/// Same climb as MakeModifiedObjectTree, ending with EndEdit on the DbDataRowView, which
		/// commits the row's edit.
		/// </summary>
		internal void PostChanges()
		{
			PgSqlRowView parentPgSqlRowView = parentList as PgSqlRowView;
			if (parentPgSqlRowView == null)
				parentPgSqlRowView = parentRowView as PgSqlRowView;
			if (parentPgSqlRowView != null)
			{
				parentPgSqlRowView.PostChanges();
				return;
			}
			Common.DbDataRowView parentDataRowView = parentRowView as Common.DbDataRowView;
			if (parentDataRowView != null)
			{
				((IEditableObject)parentDataRowView).EndEdit();
			}
		}

		/// <summary>
		/// Only sets a flag; the copy of the value is made by the first SetValue.
		/// </summary>
		void IEditableObject.BeginEdit()
		{
			//cachedBeginEdit is need for creation of new value only when SetValue
			cachedBeginEdit = true;
		}

		void IEditableObject.CancelEdit()
		{
			inEditMode = false;
			// Clears the fields of the row copy; value itself is untouched.
			if (newValue != null && newValue is PgSqlRow)
				((PgSqlRow)newValue).Clear();
			newValue = null;
			cachedBeginEdit = false;
			// Index -1 marks the whole view as changed, so bound readers fetch it again.
			OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, -1));
		}

		void IEditableObject.EndEdit()
		{
			// Without an earlier SetValue there is nothing to apply, and only the flag is reset.
			if (inEditMode)
			{
				ApplyEditCache();
				inEditMode = false;
				OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, -1));
			}
			cachedBeginEdit = false;
		}
		#endregion //DataView's support editing of columnar data

		#region Helpper Properties

		/// <summary>
		/// While editing, reads return the edit copy, so bound readers and GetValue see pending
		/// changes.
		/// </summary>
		public object Value
		{
			get
			{
				if (inEditMode)
					return newValue;
				else
					return value;
			}
			set
			{
				if (inEditMode)
					newValue = value;
				else
					this.value = value;
			}
		}

		public System.Collections.IList DataView
		{
			get
			{
				return parentList;
			}
		}
		#endregion //Helpper Properties

		#region Helpper Functions
		/// <summary>
		/// The first change after BeginEdit, or the first change outside an edit, starts the edit
		/// copy; later changes go into that copy.
		/// </summary>
		internal void SetValue(RowPropertyDescriptor propertyDescriptor, object value)
		{
			// The first change, whether or not BeginEdit came first, starts an edit and creates
			// the copy, and later changes go into that same copy until EndEdit or CancelEdit.
			if (!inEditMode)
			{
				inEditMode = true;
				cachedBeginEdit = true;
			}
			if (cachedBeginEdit)
			{
				cachedBeginEdit = false;
				MakeEditCache();
			}
			// For a row copy, only the named field is set; for any other value, the whole copy is
			// replaced.
			PgSqlRow pgSqlRow = newValue as PgSqlRow;
			if (pgSqlRow != null)
				pgSqlRow[propertyDescriptor.Name] = value;
			else
				newValue = value;
		}

		private void MakeEditCache()
		{
			PgSqlRow pgSqlRow = value as PgSqlRow;
			if (pgSqlRow != null)
			{
				// Only attributes without a RowType are copied. For a type (id int, addr row), id
				// is copied and addr stays empty in the copy, since nested rows are edited through
				// their own views.
				PgSqlRow pgSqlRowClone = new PgSqlRow(pgSqlRow.RowType);
				newValue = pgSqlRowClone;
				PgSqlAttributeCollection methodArguments = pgSqlRow.RowType.Attributes;
				for (int argumentIndex = 0; argumentIndex < methodArguments.Count; argumentIndex++)
				{
					PgSqlAttribute fieldType = methodArguments[argumentIndex];
					if (fieldType.RowType == null)
						pgSqlRowClone[fieldType] = pgSqlRow[fieldType];
				}
			}
			else
			{
				// A non-row value is cloned when it supports ICloneable; otherwise the copy shares
				// the reference.
				ICloneable cloneable = value as ICloneable;
				if (cloneable != null)
					newValue = cloneable.Clone();
				else
					newValue = value;
			}
		}

		private void ApplyEditCache()
		{
			// The top value is handed to the table and the chain is re-read at the Default version
			// before the edited fields are written into value.
			MakeModifiedObjectTree();
			RefreshObjectTree(DataRowVersion.Default);
			PgSqlRow pgSqlRow = value as PgSqlRow;
			if (pgSqlRow != null)
			{
				PgSqlRow pgSqlRowClone = (PgSqlRow)newValue;
				PgSqlAttributeCollection methodArguments = pgSqlRow.RowType.Attributes;
				for (int argumentIndex = 0; argumentIndex < methodArguments.Count; argumentIndex++)
				{
					PgSqlAttribute fieldType = methodArguments[argumentIndex];
					// Copies back only the scalar attributes, the same set MakeEditCache copied.
					if (fieldType.RowType == null)
						pgSqlRow[fieldType] = pgSqlRowClone[fieldType];
				}
			}
			else
			{
				ICloneable cloneable = newValue as ICloneable;
				if (cloneable != null)
					value = cloneable.Clone();
				else
					value = newValue;
			}

			// If ending the parent row's edit throws, the chain is re-read at the Original version
			// and the exception is rethrown, so this view does not keep values the row did not
			// accept.
			try
			{
				PostChanges();
			}
			catch
			{
				RefreshObjectTree(DataRowVersion.Original);
				throw;
			}
		}

		internal object GetValue(RowPropertyDescriptor propertyDescriptor)
		{
			// Reads through Value, so while editing they come from the edit copy.
			PgSqlRow pgSqlRow = Value as PgSqlRow;
			if (pgSqlRow != null)
				return pgSqlRow[propertyDescriptor.Name];
			return Value;
		}

		public override string ToString()
		{
			// With no value, the type's default text is returned.
			if (value != null)
				return value.ToString();
			return (base.ToString());
		}
		#endregion //Helpper Functions
	}
}
