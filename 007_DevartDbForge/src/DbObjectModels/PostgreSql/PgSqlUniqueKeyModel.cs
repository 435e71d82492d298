using System;
using System.Collections.Generic;
using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql
{
    /// <summary>
    /// Shared view of constraint properties, so code can read deferral, index, columns and
    /// definition without knowing the concrete constraint model.
    /// </summary>
    public interface IPgSqlConstraintPropertyProvider : IDbObjectModel
    {
        /// <summary>
        /// Specifies whether the constraint can be deferred.
        /// </summary>
        bool Deferrable { get; set; }

        /// <summary>
        /// Specifies that the constraint is deferred.
        /// </summary>
        bool Deferred { get; set; }

        /// <summary>
        /// Specifies the index supporting the constraint.
        /// </summary>
        IDbObjectReference TargetIndex { get; set; }

        /// <summary>
        /// Specifies the columns of the constraint.
        /// </summary>
        IEnumerable<IDbObjectReference> Columns { get; }

        /// <summary>
        /// Specifies the definition text of the constraint.
        /// </summary>
        string DefinitionText { get; set; }
    }

    /// <summary>
    /// Represents a PosgreSQL unique key model.
    /// </summary>
    public class PgSqlUniqueKeyModel : UniqueKeyModel, IPgSqlConstraintPropertyProvider
    {
        #region Fields

        /// <summary>
        /// Specifies the definition text of the constraint.
        /// </summary>
        public const byte DefinitionTextProperty = 3;

        /// <summary>
        /// Deferral flags are plain fields rather than entries in Properties, but both are still
        /// marked for snapshot serialization.
        /// </summary>
        private bool deferrable;
        private bool deferred;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public PgSqlUniqueKeyModel(ObjectModelName modelName, ILocation location)
            : base(modelName, location)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Specifies whether the constraint can be deferred.
        /// </summary>
        [SnapshotSerializable]
        public bool Deferrable
        {
            get
            {
                return deferrable;
            }
            set
            {
                deferrable = value;
            }
        }

        /// <summary>
        /// Specifies that the constraint is deferred.
        /// </summary>
        [SnapshotSerializable]
        public bool Deferred
        {
            get
            {
                return deferred;
            }
            set
            {
                deferred = value;
            }
        }

        /// <summary>
        /// Specifies the index supporting the constraint.
        /// </summary>
        public IDbObjectReference TargetIndex
        {
            get
            {
                // The supporting index is stored in the references map under the "Index" key.
                return references["Index"];
            }
            set
            {
                references["Index"] = value;
            }
        }

        /// <summary>
        /// Specifies the definition text of the constraint.
        /// </summary>
        [SnapshotSerializable]
        public string DefinitionText
        {
            get
            {
                // Stored in the Properties bag under slot 3; a subclass or sibling that uses slot
                // 3 for another property would overwrite this text.
                return Properties.GetProperty<string>(DefinitionTextProperty);
            }
            set
            {
                Properties.SetProperty(DefinitionTextProperty, value);
            }
        }

        #endregion Properties

        #region IPgSqlConstraintPropertyProvider members

        /// <summary>
        /// Explicit implementation that exposes the inherited Columns collection through the
        /// constraint interface.
        /// </summary>
        IEnumerable<IDbObjectReference> IPgSqlConstraintPropertyProvider.Columns
        {
            get { return Columns; }
        }
        #endregion
    }
}
