using System;
using System.Collections;

namespace Devart.Data.PostgreSql
{

	/// <summary>
	/// The collection of PgSqlError objects which represent errors.
	/// </summary>
    [Serializable]
	public sealed class PgSqlErrorCollection : ICollection
	{
		#region Fields

        #region | Private |

		private ArrayList items;
		
		#endregion

		#endregion

		#region Constructors

		internal PgSqlErrorCollection()
		{
			items = new ArrayList();
		}

		#endregion

		#region Methods

		internal void Add(PgSqlError error)
		{
			items.Add(error);
		}

		/// <inheritdoc/>
		public void CopyTo(Array array, int i)
		{
			items.CopyTo(array, i);
		}

		/// <summary>
		/// Copies the error message objects from the PgSqlErrorCollection to Array, starting at a particular Array index.
		/// </summary>
		public void CopyTo(PgSqlError[] array, int i)
		{
			items.CopyTo(array, i);
		}

		/// <summary>
		/// Clears the collection of all errors.
		/// </summary>
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Gets an enumerator that can iterate through the error messages in the collection.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion

		#region Properties

		/// <inheritdoc/>
		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException when the index is outside 0 to Count - 1.
		/// </summary>
		public PgSqlError this[int i]
		{
			get { return (PgSqlError)items[i]; }
		}
	
		#endregion

		#region ICollection Members

		/// <summary>
		/// Access is not synchronized; callers that share the collection across threads have to
		/// lock SyncRoot themselves.
		/// </summary>
		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}

		#endregion
	}
}
