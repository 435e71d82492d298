/*
 * Wraps a DataViewManager as IList, IBindingList and ITypedList, passing nearly every member
 * straight to the manager through explicit interface casts. Two parts behave differently. The
 * ListChanged event keeps its own subscriber list, which is raised only when OnListChanged is
 * called; that call also drops the cached property descriptors. Item properties are rebuilt so
 * that each DbDataTable in the data set is described by a DataViewManagerPropertyDescriptor, and
 * nested accessor paths are resolved to a child DbDataTable that supplies the properties itself.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using System.Collections.Generic;
using Devart.Common;
using Devart.Data;

internal class DataViewManagerList : System.Collections.IList, IBindingList, ITypedList
{
    /// <summary>
    /// Every forwarded member reaches this manager, so it must be set before the list is used.
    /// </summary>
    internal DataViewManager ViewManager;
    private ListChangedEventHandler _onListChanged;
    /// <summary>
    /// Cached descriptors for the top level; built on the first call without accessors and cleared
    /// by every OnListChanged.
    /// </summary>
    private PropertyDescriptorCollection _properties;

    public DataViewManagerList(DataViewManager listManager)
    {
        this.ViewManager = listManager;
    }
    #region IEnumerable members
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return ((System.Collections.IEnumerable)ViewManager).GetEnumerator();
    }
    #endregion

    #region ICollection members
    void System.Collections.ICollection.CopyTo(System.Array array, int index)
    {
        ((System.Collections.ICollection)ViewManager).CopyTo(array, index);
    }

    int System.Collections.ICollection.Count
    {
        get { return ((System.Collections.ICollection)ViewManager).Count; }
    }

    bool System.Collections.ICollection.IsSynchronized
    {
        get { return ((System.Collections.ICollection)ViewManager).IsSynchronized; }
    }

    object System.Collections.ICollection.SyncRoot
    {
        get { return ((System.Collections.ICollection)ViewManager).SyncRoot; }
    }
    #endregion

    #region IList members
    int System.Collections.IList.Add(object value)
    {
        return ((System.Collections.IList)ViewManager).Add(value);
    }

    void System.Collections.IList.Clear()
    {
        ((System.Collections.IList)ViewManager).Clear();
    }

    bool System.Collections.IList.Contains(object value)
    {
        return ((System.Collections.IList)ViewManager).Contains(value);
    }

    int System.Collections.IList.IndexOf(object value)
    {
        return ((System.Collections.IList)ViewManager).IndexOf(value);
    }

    void System.Collections.IList.Insert(int index, object value)
    {
        ((System.Collections.IList)ViewManager).Insert(index, value);
    }

    void System.Collections.IList.Remove(object value)
    {
        ((System.Collections.IList)ViewManager).Remove(value);
    }

    void System.Collections.IList.RemoveAt(int index)
    {
        ((System.Collections.IList)ViewManager).RemoveAt(index);
    }

    bool System.Collections.IList.IsFixedSize
    {
        get { return ((System.Collections.IList)ViewManager).IsFixedSize; }
    }

    bool System.Collections.IList.IsReadOnly
    {
        get { return ((System.Collections.IList)ViewManager).IsReadOnly; }
    }

    object System.Collections.IList.this[int index]
    {
        get { return ((System.Collections.IList)ViewManager)[index]; }
        set { ((System.Collections.IList)ViewManager)[index] = value; }
    }
    #endregion

    #region IBindingList members
    bool IBindingList.AllowEdit
    {
        get { return ((IBindingList)ViewManager).AllowEdit; }
    }

    bool IBindingList.AllowNew
    {
        get { return ((IBindingList)ViewManager).AllowNew; }
    }

    bool IBindingList.AllowRemove
    {
        get { return ((IBindingList)ViewManager).AllowRemove; }
    }

    bool IBindingList.IsSorted
    {
        get { return ((IBindingList)ViewManager).IsSorted; }
    }

    ListSortDirection IBindingList.SortDirection
    {
        get { return ((IBindingList)ViewManager).SortDirection; }
    }

    PropertyDescriptor IBindingList.SortProperty
    {
        get { return ((IBindingList)ViewManager).SortProperty; }
    }

    bool IBindingList.SupportsChangeNotification
    {
        get { return ((IBindingList)ViewManager).SupportsChangeNotification; }
    }

    bool IBindingList.SupportsSearching
    {
        get { return ((IBindingList)ViewManager).SupportsSearching; }
    }

    bool IBindingList.SupportsSorting
    {
        get { return ((IBindingList)ViewManager).SupportsSorting; }
    }

    void IBindingList.AddIndex(PropertyDescriptor property)
    {
        ((IBindingList)ViewManager).AddIndex(property);
    }

    object IBindingList.AddNew()
    {
        return ((IBindingList)ViewManager).AddNew();
    }

    void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
    {
        ((IBindingList)ViewManager).ApplySort(property, direction);
    }

    int IBindingList.Find(PropertyDescriptor property, object key)
    {
        return ((IBindingList)ViewManager).Find(property, key);
    }
 
    void IBindingList.RemoveIndex(PropertyDescriptor property)
    {
        ((IBindingList)ViewManager).RemoveIndex(property);
    }

    void IBindingList.RemoveSort()
    {
        ((IBindingList)ViewManager).RemoveSort();
    }

    /// <summary>
    /// Subscribers are kept here and not passed to the manager, so changes in the underlying views
    /// reach them only through OnListChanged.
    /// </summary>
    event ListChangedEventHandler IBindingList.ListChanged
    {
        add
        {
            _onListChanged += value;
        }
        remove
        {
            _onListChanged -= value;
        }
    }

    /// <summary>
    /// Clears the cache before notifying so handlers that read properties get them rebuilt. Any
    /// exception from a handler is caught and discarded, so the caller continues as if notification
    /// succeeded.
    /// </summary>
    internal void OnListChanged(object sender, ListChangedEventArgs e)
    {
        _properties = null;
        if (_onListChanged == null)
            return;
        try
        {
            _onListChanged(sender, e);
        }
        catch
        {
        }
    }
    #endregion

    #region ITypedList Members

    PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
    {
        PropertyDescriptorCollection baseResult;
        // Both null and an empty array mean the top-level list, which is the only case that is
        // cached.
        if (listAccessors == null || listAccessors.Length == 0)
        {
            if (_properties == null)
            {
                baseResult = ((ITypedList)ViewManager).GetItemProperties(listAccessors);
                _properties = new PropertyDescriptorCollection(null);

                // Descriptor i is paired with table i of the data set, so the base result must
                // list tables in the same order; with tables {orders as DbDataTable, notes as
                // DataTable} only the first descriptor is wrapped.
                for (int i = 0; i < baseResult.Count; i++)
                {
                    if (ViewManager.DataSet.Tables[i] is DbDataTable)
                    {
                        PropertyDescriptor pd = new DataViewManagerPropertyDescriptor(baseResult[i],
                        (DbDataTable)ViewManager.DataSet.Tables[i]);
                        _properties.Add(pd);
                    }
                    else
                    {
                        _properties.Add(baseResult[i]);
                    }
                }
            }
            return _properties;
        }

        baseResult = ((ITypedList)ViewManager).GetItemProperties(listAccessors);
        int index;
        // The data set must be a DbDataSet. The out index is the accessor position where the table
        // was found; the accessors after it are handed to that table.
        DbDataTable slaveTable = ((DbDataSet)ViewManager.DataSet).FindTableByAccessors((DbDataTable)null, listAccessors, 0, out index);
        if (slaveTable != null)
        {
            PropertyDescriptor[] tmpProperties;
            // With three accessors and index 0, accessors 1 and 2 are copied into a two-element
            // array; with index 2 nothing remains and null is passed, asking the table for its own
            // top-level properties.
            if (index < listAccessors.Length - 1)
            {
                tmpProperties = new PropertyDescriptor[listAccessors.Length - 1 - index];
                for (int i = index + 1; i < listAccessors.Length; i++)
                    tmpProperties[i - index - 1] = listAccessors[i];
            }
            else
                tmpProperties = null;
            return slaveTable.GetItemProperties(tmpProperties);
        }
        // When no DbDataTable matches the path, the manager's own answer is returned unchanged.
        return baseResult;
    }

    string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
    {
        return ((ITypedList)ViewManager).GetListName(listAccessors);

    }

    #endregion

}
