/*
 * Pairs an array of row values with the table view they belong to; both fields are stored as
 * given.
 */
using System.Runtime.CompilerServices;
using Devart.Common;

namespace TableViews
{
	internal class TableViewRow
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TableViewRow(DbDataTableView view, object[] values)
		{
			this.View = view;
			this.Values = values;
		}

		public DbDataTableView View;

		public object[] Values;
	}
}
