/*
 * Sets up the PostgreSQL data grid. It decides which column types and filter commands are allowed,
 * which repository editor each column type gets, and how a table's metadata row is selected. The
 * constructor fills three lookup lists, and the two Check methods read them. CreateCustomEditors
 * walks the columns and calls CreateRepositoryEditor for each PostgreSQL-specific type. It stores
 * each result under the column's "Editor" extended property, then lets the base class finish.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Devart.Shell;
using DevExpress.XtraEditors.Repository;
using Devart.DbForge;
using Devart.DbForge.Data;
using Devart.DbForge.DataEditor;
using Devart.DbForge.Utils;
using Devart.Shell.Controls;
using Devart.Data.PostgreSql;
using Devart.Data;
using Devart.Common;
using Editors.BitArrayRepository;
using Editors.DateTimeRepository;
using Editors.GeometryRepository;

namespace DataEditor.Adapters
{
    internal sealed class PgSqlDataEditorTableAdapter : Devart.DbForge.DataEditor.DataEditorTableAdapter
    {
        /// <summary>
        /// Column types whose ordering comparisons and condition filter are turned off, while the
        /// equality filters stay available.
        /// </summary>
        private List<Type> _typesToRestrictInclusion;
        /// <summary>
        /// Filter commands that CheckCommandSupportedForType turns off for the types in
        /// _typesToRestrictInclusion. FilterEqual and FilterNotEqual are not in it, so they stay
        /// enabled for those types.
        /// </summary>
        private List<string> _filterCommands;
        /// <summary>
        /// Column types whose columns cannot be filtered at all. Contains matches the exact Type,
        /// so only these types are blocked.
        /// </summary>
        private List<Type> _typesToRestrictColumnFilter;

        public PgSqlDataEditorTableAdapter(IIocContainer container)
            : base(container)
        {
            _typesToRestrictInclusion = new List<Type>
            {typeof(bool), typeof(PgSqlInterval)};
            _typesToRestrictColumnFilter = new List<Type> { typeof(PgSqlInet), typeof(PgSqlMacAddr), typeof(PgSqlCircle), 
                typeof(PgSqlPath), typeof(PgSqlBox), typeof(PgSqlLSeg), typeof(PgSqlLine), typeof(PgSqlPoint),typeof(PgSqlPolygon), typeof(BitArray), typeof(PgSqlArray), typeof(PgSqlRow), typeof(PgSqlBlob) }; 
            _filterCommands = new List<string> { "FilterMore", "FilterMoreOrEqual", 
                "FilterLess", "FilterLessOrEqual", "FilterCondition"};
        }

        public override bool CheckIfColumnCanBeFiltered(Type columnType)
        {
            return !_typesToRestrictColumnFilter.Contains(columnType);
        }

        public override bool CheckCommandSupportedForType(Type dataType, string command)
        {
            switch (command)
            {
                case "FilterEqual":
                case "FilterNotEqual":
                case "FilterMore":
                case "FilterMoreOrEqual":
                case "FilterLess":
                case "FilterLessOrEqual":
                case "FilterCondition":
                    // Only types in _typesToRestrictInclusion are restricted. For bool, FilterMore
                    // gives false while FilterEqual gives true; for any other type every filter
                    // command is supported.
                    return _typesToRestrictInclusion.Contains(dataType) ? !_filterCommands.Contains(command) : true;
                // This popup menu command is reported unsupported for every type, while any
                // command not listed here is supported.
                case "DataViewPopupMenuGenerateAsInsertMenu":
                    return false;
                default:
                    return true;
            }
        }

        public override DataTable RetrieveSchemaTable(IDbDataTable table)
        {
            // The table must be a DbDataTable, or the cast throws InvalidCastException.
            return ((DbDataTable)table).SchemaTable;
        }

        public override object CreateRepositoryEditor(RepositoryEditorType editorType, Type type)
        {
            // Only these four editor kinds are built here, and the type argument is not used for
            // them. Every other kind goes to the base implementation.
            switch (editorType)
            {
                case RepositoryEditorType.BinaryString:
                    return new PgSqlBitArrayRepositoryItem();
                case RepositoryEditorType.Clob:
                    return new RepositoryItemClobEdit();
                case RepositoryEditorType.PostgreSqlDateTime:
                    return new PgSqlDateTimeRepositoryItem();
                case RepositoryEditorType.Geometry:
                    return new RepositoryItemGeometryEdit();
            }
            return base.CreateRepositoryEditor(editorType, type);
        }      

        protected override string GetTableFilter(string database, string schema, string name)
        {
            // The filter matches on schema and table name only. Each name has its single quotes
            // doubled first so that it stays inside its quoted literal.
            return string.Format(CultureInfo.InvariantCulture, "schema_name = '{0}' AND table_name = '{1}'", EscapeLiteral(schema), EscapeLiteral(name));
        }

        private static string EscapeLiteral(string value)
        {
            // Doubles every single quote, so O'Brien becomes O''Brien; null comes back as null.
            return value == null ? null : value.Replace("'", "''");
        }

        protected override void CreateCustomEditors(IDbDataTable table)
        {
            // Schema rows are read with the same index as table columns, so the schema table must
            // list the columns in column order.
            DataTable schemaTable = table.GetInfo().Schema;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                Type columnType = table.Columns[i].DataType;
                // Types are compared exactly and the first matching branch wins. A column that
                // matches no branch gets no editor from this loop.
                if (columnType == typeof(BitArray))
                {
                    var editor = CreateRepositoryEditor(RepositoryEditorType.BinaryString, null);
                    table.Columns[i].ExtendedProperties["Editor"] = editor;
                }
                else if (columnType == typeof(PgSqlBlob))
                {
                    // Blob, row, string and PgSqlText columns all share the Clob editor.
                    var editor = CreateRepositoryEditor(RepositoryEditorType.Clob, null);
                    table.Columns[i].ExtendedProperties["Editor"] = editor;
                }
                else if (columnType == typeof(PgSqlRow))
                {
                    var editor = CreateRepositoryEditor(RepositoryEditorType.Clob, null);
                    table.Columns[i].ExtendedProperties["Editor"] = editor;
                }
                else if (columnType == typeof(string))
                {
                    var editor = CreateRepositoryEditor(RepositoryEditorType.Clob, null);
                    table.Columns[i].ExtendedProperties["Editor"] = editor;
                }
                else if (columnType == typeof(PgSqlText))
                {
                    var editor = CreateRepositoryEditor(RepositoryEditorType.Clob, null);
                    table.Columns[i].ExtendedProperties["Editor"] = editor;
                }
                else if (columnType == typeof(PgSqlTimeStamp) || columnType == typeof(DateTime))
                {
                    // For timestamp and DateTime columns, the provider type in the schema row
                    // chooses the display format. The cast needs that cell to hold a PgSqlType.
                    PgSqlType type = (PgSqlType)schemaTable.Rows[i][SchemaTableColumn.ProviderType];
                    if (type == PgSqlType.Date)
                    {
                        var editor = (RepositoryItemDateTimeEdit)CreateRepositoryEditor(RepositoryEditorType.PostgreSqlDateTime, null);
                        editor.FormatOptionName = "DateEditFormat";
                        table.Columns[i].ExtendedProperties["Editor"] = editor;
                    }
                    else if (type == PgSqlType.TimeStamp || type == PgSqlType.TimeStampTZ)
                    {
                        // TimeStamp and TimeStampTZ share the "TimeStampFormat" option that
                        // TimestampDataFormats publishes. Any other provider type, apart from
                        // Date, leaves the column without a custom editor.
                        var editor = (RepositoryItemDateTimeEdit)CreateRepositoryEditor(RepositoryEditorType.PostgreSqlDateTime, null);
                        editor.FormatOptionName = "TimeStampFormat";
                        table.Columns[i].ExtendedProperties["Editor"] = editor;
                    }                    
                }
                else if (IsGeometryColumn(columnType))
                {
                    table.Columns[i].ExtendedProperties["Editor"] = CreateRepositoryEditor(RepositoryEditorType.Geometry, null);
                }
            }
            // The base method runs once, after every column's editor is set.
            base.CreateCustomEditors(table);
        }

        private bool IsGeometryColumn(Type type)
        {
            // The seven geometric types here are the same ones PgSqlLobData.IsGeometryValue
            // recognises.
            return type == typeof(PgSqlPoint) || type == typeof(PgSqlLine) || type == typeof(PgSqlLSeg) || type == typeof(PgSqlPath)
                || type == typeof(PgSqlBox) || type == typeof(PgSqlPolygon) || type == typeof(PgSqlCircle);
        }
    }
}
