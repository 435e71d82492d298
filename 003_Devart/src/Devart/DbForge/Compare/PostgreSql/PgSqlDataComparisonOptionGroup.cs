/*
 * Holds the PostgreSQL data comparison options by adding IgnoreSerialColumns to the base option
 * set and relabelling IgnoreBlobColumns with PostgreSQL strings. Options are also read and written
 * by name through IsOptionSupported, GetValue and SetValue, and "IgnoreSerialColumns" is the name
 * PgSqlComparisonObjectMapper asks for. Computed columns are reported as unsupported, yet their
 * value always reads as true.
 */
using Devart.DbForge.PostgreSql;
using Devart.Shell;
using System;
using System.ComponentModel;

namespace Devart.DbForge.Compare.PostgreSql
{
    /// <summary>
    /// Represents data comparison option group for PostgreSql databases.
    /// </summary>
    [OptionGroup(Name = "PgSqlDataComparison")]
    [OptionGroupController(typeof(PgSqlDataComparisonOptionGroupController))]
	internal sealed class PgSqlDataComparisonOptionGroup : DataComparisonOptionGroup
	{
        #region Public Properties

        /// <summary>
        /// Overridden only to attach PostgreSQL display text and sort order 5; storage stays an
        /// auto-property with default false.
        /// </summary>
        [SortOrder(5)]
        [Persistent]
        [Category("MappingOptions")]
        [DefaultValue(false)]
        [FullDescription(typeof(PgSqlCompareSR), "DataComparisonOptionDesc_IgnoreBlobColumns")]
        [Name(typeof(PgSqlCompareSR), "DataComparisonOption_IgnoreBlobColumns")]
        public override bool IgnoreBlobColumns { get; set; }

        /// <summary>
        /// Sort order 6 places it right after IgnoreBlobColumns in the mapping options; it is
        /// persisted and defaults to false.
        /// </summary>
        [SortOrder(6)]
        [Persistent]
        [Category("MappingOptions")]
        [DefaultValue(false)]
        [FullDescription(typeof(PgSqlCompareSR), "DataComparisonOptionDesc_IgnoreSerialColumns")]
        [Name(typeof(PgSqlCompareSR), "DataComparisonOption_IgnoreSerialColumns")]
        public bool IgnoreSerialColumns { get; set; }

        #endregion

        /// <summary>
        /// IgnoreComputedColumns is reported as unsupported, while every other name except
        /// IgnoreSerialColumns is decided by the base group.
        /// </summary>
        public override bool IsOptionSupported(string optionName)
        {
            switch (optionName)
            {
                case "IgnoreSerialColumns":
                    return true;
                case "IgnoreComputedColumns":
                    return false;
                default:
                    return base.IsOptionSupported(optionName);
            }
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        #region IXtraSetting

        public override void SetValue(string optionName, object value)
        {
            switch (optionName)
            {
                // Writes to HideSystemSchemas are discarded, so GetValue keeps returning whatever
                // the base property holds.
                case "HideSystemSchemas":
                    break;
                case "IgnoreSerialColumns":
                    this.IgnoreSerialColumns = (bool)value;
                    break;
                default:
                    base.SetValue(optionName, value);
                    break;
            }
        }

        public override object GetValue(string optionName)
        {
            switch (optionName)
            {
                case "HideSystemSchemas":
                    return this.HideSystemSchemas;
                case "IgnoreSerialColumns":
                    return this.IgnoreSerialColumns;
                // Returns a constant true regardless of any stored setting.
                case "IgnoreComputedColumns":
                    return true;
                default:
                    return base.GetValue(optionName);
            }
        }

        #endregion
    }
}
