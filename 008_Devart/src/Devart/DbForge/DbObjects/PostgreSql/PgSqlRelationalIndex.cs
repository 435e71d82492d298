using System;
using System.Data;
using Devart.Shell;

namespace Devart.DbForge.DbObjects.PostgreSql
{
	/// <summary>
	/// Represents an index on a PostgreSQL table which participates in referential relationships between tables.
	/// </summary>
	public class PgSqlRelationalIndex : PgSqlIndex, IDbSystemNamedObject
	{
		public const string IncludedColumn = "INCLUDED";

		/// <summary>
		/// {0} is the table name and {1} the constraint name; a CRLF separates the two clauses.
		/// </summary>
		public const string DropPattern = "ALTER TABLE {0}\r\n  DROP CONSTRAINT {1}";
		private bool isUniqueConstraint = false;
		private bool isPrimary;
		private bool clustered;
		private string filter = String.Empty;
		private bool isSystemNamed;

		public PgSqlRelationalIndex(IIocContainer container, string name, DbObject table)
			: base(container, name, table) {
			// New indexes start as not unique until the reader or a copy sets otherwise.
			Unique = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PgSqlRelationalIndex"/> class.
		/// </summary>
		/// <param name="container">An ioc container.</param>
		/// <param name="reader">A data reader.</param>
		/// <param name="table">A table owner.</param>
		public PgSqlRelationalIndex(IIocContainer container, IDataReader reader, DbObject table, bool primary)
			: this(container, String.Empty, table) {
			this.isPrimary = primary;
			InitializeFromReader(reader);
		}

		/// <summary>
		/// Provides access to Clustered property.
		/// Gets or sets a value indicating whether index is clustered.
		/// </summary>
		public bool Clustered {
			get { return clustered; }
			set { clustered = value; }
		}
		
		/// <summary>
		/// Gets or sets the index filter.
		/// </summary>
		new public string Filter {
			get { return filter; }
			set { filter = value; }
		}

		///<summary>
		///Gets or sets a value indicating whether the index is primary key.
		///</summary>
		public bool IsPrimary {
			get { return isPrimary; }
			set { isPrimary = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the index is unique constraint.
		/// </summary>
		public bool IsUniqueConstraint {
      get { return isUniqueConstraint; }
      set { isUniqueConstraint = value; }
    }

    #region Internal Methods
    public override void InitializeFromReader(IDataReader reader, bool isReaderComplex) {
      base.InitializeFromReader(reader, isReaderComplex);
      this.IsGeneralDescribed = false;
      clustered = (bool)reader["is_clustered"];
      // A primary key is always treated as a unique constraint, whatever the column says.
      isUniqueConstraint = this.IsPrimary || (bool)reader["is_unique_constraint"];
      isSystemNamed = (bool)reader["is_system_named"];
      this.IsGeneralDescribed = true;
    }

        #endregion Internal Methods 

        #region CloneTo
        public override IDbObject CloneTo(IDbObject destinationObject) {
            // A nested index needs a parent table, so a null destination is rejected before
            // construction.
            if (destinationObject == null)
                throw new ArgumentException("Destination object cannot be null for nested objects.");
            PgSqlRelationalIndex result = new PgSqlRelationalIndex(Container, this.Name, (DbObject)destinationObject);
            // The owner is not copied, so the clone keeps the destination passed in as its table.
            CopyTo(result, false);
            return result;
        }
        #endregion CloneTo
        #region CopyTo
        public override void CopyTo(DbObject o, bool copyOwner) {
			base.CopyTo(o, copyOwner);
            PgSqlRelationalIndex destination = (PgSqlRelationalIndex)o;      
			destination.clustered = clustered;
			destination.filter = filter;            
			destination.isUniqueConstraint = isUniqueConstraint;
            // The copy reads IsSystemNamed, so an index with an empty name passes on a true flag
            // even when the field was false.
            destination.isSystemNamed = this.IsSystemNamed;
            destination.isPrimary = isPrimary;
        }
        #endregion CopyTo
        #region GetHashCode

        public override int GetHashCode() {
            return base.GetHashCode();
        }
        #endregion GetHashCode

        #region Equals
        public override bool Equals(object obj) {
            // Equality is by reference only, so two indexes with the same contents are still
            // different.
            return this == obj;
        }
    #endregion Equals

    /// <summary>
    /// Gets or sets a value indicating whether index has a system name.
    /// </summary>
    public bool IsSystemNamed {
      // An unnamed index is always reported as system-named.
      get { return isSystemNamed || String.IsNullOrEmpty(Name); }
      set { isSystemNamed = value; }
    }
  }
}
