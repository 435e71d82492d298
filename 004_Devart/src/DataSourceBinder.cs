/*
 * Follows the current row of a data source through a Windows Forms CurrencyManager and calls a
 * callback with the source and position when the values of the chosen data fields in that row
 * change. SetDataSource subscribes to list-change notifications of a DbDataTable or DataLink and
 * records the table's owner. Rebind finds the CurrencyManager, re-hooks its events and compares
 * the row's field values with the last reported value. BindingChanged and ControlCurrentChanged
 * both end in Rebind, and Dispose clears the callback and unhooks the events.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using Devart.Common;
using Devart.Data;

internal class DataSourceBinder : IDisposable
{
	private Control  FControl;
	private string[] FDataFields;
	private IListSource FDataSource;
	/// <summary>
	/// Owner of the current DbDataTable, or null for other sources; used both to detect a changed
	/// owner and as the control whose BindingContext supplies the CurrencyManager.
	/// </summary>
	private object FDContext;
	/// <summary>
	/// Last value passed to the callback; the callback fires again only when GetValue returns
	/// something CompareValues treats as different.
	/// </summary>
	private object FLastValue;
	private CurrencyManager FCurrency;
	private ObjectIntHandler FOnPositionChange;
	private ListChangedEventHandler FEventHandler;
	private EventHandler FPositionChanged;
	private EventHandler FMetaDataChanged;

	public DataSourceBinder(DbDataTable dataTable, Control control, ObjectIntHandler changeHandler)
	{
		FEventHandler = new ListChangedEventHandler(BindingChanged);
		FPositionChanged = new EventHandler(ControlPositionChanged);
		// Metadata changes go to the same empty handler as position changes, so neither triggers a
		// rebind by itself.
		FMetaDataChanged = new EventHandler(ControlPositionChanged);

		FOnPositionChange = changeHandler;
		FControl     = control;
		// Subscribes to the table and runs Rebind, so the first callback can happen inside the
		// constructor.
		SetDataSource(dataTable);
	}

	void IDisposable.Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);  
	}

	private void Dispose(bool disposing)
	{
		// The callback is cleared first so the unhooking below cannot report a position.
		FOnPositionChange = null;
		ReleaseControl();
		if (FDataSource != null)
			RemoveDataListener(FEventHandler);
	}

	~DataSourceBinder()
	{
		Dispose(false);
	}

	private bool ControlExist()
	{
		if (FControl == null || FControl.IsDisposed)
		{
			ReleaseControl();
			return false;
		}
		// A live control is not enough; the owner control or currency provider must also still
		// exist.
		if (!ControlListExist())
		{
			ReleaseControl();
			return false;
		}
		return true;
	}

	private void ControlPositionChanged(object sender, EventArgs e)
	{
	}
	
	private void ReleaseControl()
	{
		if (FCurrency != null)
		{
			// A new delegate for the same instance method removes the one added in Rebind, because
			// delegates with equal target and method compare equal.
			FCurrency.CurrentChanged -= new EventHandler(ControlCurrentChanged);
			FCurrency.PositionChanged -= FPositionChanged;
			FCurrency.MetaDataChanged -= FMetaDataChanged;
		}
	}

	/// <summary>
	/// Returns a scalar for one field and an object[] for several; for fields {"ID","Name"} on row
	/// (5,"A") the result is {5,"A"}. Gives null when there is no manager, no current row, no
	/// fields, or the current item is not a DbDataRowView.
	/// </summary>
	private object GetValue()
	{
		object result = null;
		if ((FCurrency != null) && (FCurrency.Position>= 0) && (FDataFields!= null) && (FDataFields.Length> 0))
		{
			DbDataRowView drv = FCurrency.Current as DbDataRowView;
			if (drv != null)
			{
				DataRow row = drv.Row;
				if (FDataFields.Length > 1)
					result = new object[FDataFields.Length];
				for (int i = 0; i < FDataFields.Length; i++)
				{
					if (FDataFields.Length > 1)
						((object[])result)[i] = row[FDataFields[i]];
					else
						result = row[FDataFields[i]];
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Null matches only null, DBNull matches DBNull, and arrays match element by element
	/// recursively, so {1,"A"} equals a separately built {1,"A"}. Everything else uses Equals.
	/// </summary>
	private bool CompareValues(object a, object b)
	{
		if (a == null && b == null)
			return true;

		if (a == null || b == null)
			return false;

		if (a == System.DBNull.Value && b == System.DBNull.Value)
			return true;
				
		object[] arrayValueA = a as object[];
		object[] arrayValueB = b as object[];
		if (arrayValueA !=null && arrayValueB != null)
		{
			if (arrayValueA.Length != arrayValueB.Length)
				return false;
			for (int i = 0; i < arrayValueA.Length; i++)
				if (!CompareValues(arrayValueA[i], arrayValueB[i]))
					return false;
			
			return true;
		}
		return a.Equals(b);
	}

	public void Rebind()
	{
		if (FDataSource != null)
		{
			// If the table's owner changed, SetDataSource re-resolves the context and calls Rebind
			// itself; it then matches, so this path does not loop.
			if (GetDCContext(FDataSource) != FDContext)
				SetDataSource(FDataSource);
		}

		if (FControl != null && ControlListExist())
		{
			// Events are unhooked from the old manager before it is replaced, so handlers are
			// never attached twice or left on a stale manager.
			ReleaseControl();
			FCurrency = GetControlManager();
			if (FCurrency != null)
			{
				FCurrency.CurrentChanged += new EventHandler(ControlCurrentChanged);
				FCurrency.PositionChanged += FPositionChanged;
				FCurrency.MetaDataChanged += FMetaDataChanged;
			}
			object r = null; 
			if (FOnPositionChange != null)
			{
				r = GetValue();
				if (!CompareValues(r, FLastValue))
				{
					FLastValue = r; 
					FOnPositionChange(FDataSource, FCurrency.Position);
				}
			}
		}
		else
		{
			// Without a usable control the last value is forgotten, so the next successful rebind
			// reports its row even if the values are unchanged.
			FLastValue = null;
			ReleaseControl();
		}
	}

	private void ControlCurrentChanged(object sender, EventArgs e)
	{
		ControlExist();
		Rebind();
	}

	private void BindingChanged(object sender, ListChangedEventArgs e)
	{
		bool doCheckControl = false;
		// Reset and deletion always recheck; additions and edits recheck only at the current
		// position; a property change rechecks only when its name matches a data field, ignoring
		// case.
		switch (e.ListChangedType)
		{
			case ListChangedType.Reset:
			case ListChangedType.ItemDeleted:
				doCheckControl = true;
				break;
			case ListChangedType.ItemAdded:
			case ListChangedType.ItemChanged:
				if (FCurrency != null && e.NewIndex == FCurrency.Position)
					doCheckControl = true;
				break;
			case ListChangedType.PropertyDescriptorChanged:
				if (e.PropertyDescriptor != null && FDataFields != null)
					for (int i = 0; i < FDataFields.Length; i++)
						if (string.Compare(e.PropertyDescriptor.Name, FDataFields[i], true) == 0)
						{
							doCheckControl = true;
							// This break only leaves the field loop; the one below leaves the
							// switch.
							break;
						}
				break;
		}
		if (doCheckControl)
			Rebind();
	}

	internal object GetOwner()
	{
		return FDContext;
	}

	public string[] GetDataMembers()
	{
		return FDataFields;
	}

	public void SetDataMembers(string[] value)
	{
		FDataFields = value;
		GetValue();
	}

	private static object GetDCContext(IListSource source)
	{
		DbDataTable table = source as DbDataTable;
		if (table != null)
			return table.Owner;
		else
			return null;
	}

#region ControlList routines

	private bool ControlListExist()
	{
		if (FDataSource is ICurrencyManagerProvider)
			return true;
		if ((FDataSource == null) || (FDContext == null) || ((Control)FDContext).IsDisposed)
		{
			return false;
		}
		return true;
	}

	private CurrencyManager GetControlManager()
	{
		ICurrencyManagerProvider icm = FDataSource as ICurrencyManagerProvider;
		if (icm != null)
			return icm.CurrencyManager;
		else if ((FDataSource != null) && (FDContext is Control))
			return (CurrencyManager)((Control)FDContext).BindingContext[FDataSource];
		else
			return null;
	}

	public void SetDataSource(IListSource value)
	{
		// Rewiring happens when the source reference changes or when the same table now reports a
		// different owner.
		if (!object.ReferenceEquals(FDataSource, value) ||
			((value != null) && (GetDCContext(value) != FDContext)))
		{
			// The listener is removed from the old source before the field is overwritten, because
			// RemoveDataListener works on FDataSource.
			RemoveDataListener(FEventHandler);
			FDataSource = value;
			FDContext = null;

			if (value != null)
			{
				FDContext = GetDCContext(value);
			}
			SetDataListener(FEventHandler);
			Rebind();
		}
	}

	public void SetControl(object value)
	{
		// Any value that is not a Control is stored as null, which makes the next Rebind drop the
		// manager.
		if (!object.ReferenceEquals(FControl, value as Control))
		{
			FControl = value as Control;
			Rebind();
		}
	}

	public int CurrentPosition()
	{
		// Returns -1 when no manager has been found.
		if (FCurrency != null)
			return FCurrency.Position;
		else
			return -1;
	}

	private void SetDataListener(ListChangedEventHandler listener)
	{
		if (FDataSource == null)
			return;

		// A DbDataTable is observed through the IBindingList returned by its GetList; a DataLink
		// is observed directly; other sources get no listener.
		DbDataTable table = FDataSource as DbDataTable;
		if (table != null)
		{
			((IBindingList)((IListSource)table).GetList()).ListChanged += listener;
			return;
		}

		DataLink link = FDataSource as DataLink;
		if (link != null)
		{
			link.ListChanged += listener;
			return;
		}
	}

	private void RemoveDataListener(ListChangedEventHandler listener)
	{
		if (FDataSource == null)
			return;

		DbDataTable table = FDataSource as DbDataTable;
		if (table != null)
		{
			((IBindingList)((IListSource)table).GetList()).ListChanged -= listener;
			return;
		}

		DataLink link = FDataSource as DataLink;
		if (link != null)
		{
			link.ListChanged -= listener;
			return;
		}
	}
#endregion
}
