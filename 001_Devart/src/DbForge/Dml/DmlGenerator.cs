using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Controllers;
using Devart.Shell;
using Devart.Shell.Common.Utils;

namespace Devart.DbForge
{
    /// <summary>
    /// One column of a DML statement: its name (already valid SQL), its type and the type its values
    /// are written as, its role in the statement and its values. Values[0] is the value written
    /// (INSERT value, UPDATE SET value); the last value is the one a conditional (key) column is
    /// matched on in WHERE.
    /// </summary>
    public class DmlColumnInfo
    {
        public DmlColumnInfo()
        {
            IsSelectable = true;
            ExtendedProperties = new Dictionary<string, object>();
        }

        public string ColumnName { get; set; }
        public string ColumnType { get; set; }
        public string ConvertType { get; set; }
        public int? ColumnPrecision { get; set; }
        public int? ColumnScale { get; set; }
        /// <summary>
        /// Replaces the column name in a SELECT list when set.
        /// </summary>
        public string Expression { get; set; }
        public bool IsSelectable { get; set; }
        public bool IsOrderable { get; set; }
        /// <summary>
        /// A key column: it goes to the WHERE clause of UPDATE and DELETE.
        /// </summary>
        public bool IsConditional { get; set; }
        /// <summary>
        /// The values are SQL text already and are written as they are.
        /// </summary>
        public bool IsAlreadyFormatted { get; set; }
        public IList Values { get; set; }
        public Dictionary<string, object> ExtendedProperties { get; private set; }
    }

    /// <summary>
    /// Writes SELECT, INSERT, UPDATE and DELETE statements (without a terminator) for a table.
    /// </summary>
    public interface IDmlGenerator
    {
        string GenerateSelect(DmlParameters parameters, IList<DmlColumnInfo> columns);
        string GenerateInsert(DmlParameters parameters, IList<DmlColumnInfo> columns);
        string GenerateUpdate(DmlParameters parameters, IList<DmlColumnInfo> columns);
        string GenerateDelete(DmlParameters parameters, IList<DmlColumnInfo> columns);
        void GenerateInsert(OutputProvider output, DmlParameters parameters, IList<DmlColumnInfo> columns);
        void GenerateUpdate(OutputProvider output, DmlParameters parameters, IList<DmlColumnInfo> columns);
        void GenerateDelete(OutputProvider output, DmlParameters parameters, IList<DmlColumnInfo> columns);
        string FormatValue(DmlParameters parameters, DmlColumnInfo column, object value);
    }
}

namespace Devart.DbForge.DbObjectModels.Controllers
{
    /// <summary>
    /// The table a DML statement works on and the server it is written for.
    /// </summary>
    public class DmlParameters
    {
        public string TableName { get; set; }
        public IServerInformation ServerInformation { get; set; }
    }

    /// <summary>
    /// Where statement text goes.
    /// </summary>
    public class OutputProvider
    {
        public OutputProvider(TextWriter textWriter)
        {
            TextWriter = textWriter;
        }

        public TextWriter TextWriter { get; private set; }

        public void Write(string text)
        {
            TextWriter.Write(text);
        }

        public void Write(char ch)
        {
            TextWriter.Write(ch);
        }

        public void WriteLine()
        {
            TextWriter.WriteLine();
        }
    }

    /// <summary>
    /// Statement text common to the servers; a server's generator formats the values.
    /// </summary>
    public class DmlGenerator : IDmlGenerator
    {
        public DmlGenerator(IIocContainer container)
        {
            Container = container;
        }

        protected IIocContainer Container { get; private set; }

        /// <summary>
        /// FROM clause of a SELECT; {0} is the table.
        /// </summary>
        protected virtual string FromFormat
        {
            get { return " FROM {0}"; }
        }

        public string GenerateSelect(DmlParameters parameters, IList<DmlColumnInfo> columns)
        {
            string list = string.Join(", ", columns.Where(c => c.IsSelectable).Select(c => c.Expression ?? c.ColumnName));
            string result = "SELECT " + list + string.Format(FromFormat, parameters.TableName);
            List<string> order = columns.Where(c => c.IsOrderable).Select(c => c.ColumnName).ToList();
            if (order.Count > 0)
                result += " ORDER BY " + string.Join(", ", order);
            return result;
        }

        public string GenerateInsert(DmlParameters parameters, IList<DmlColumnInfo> columns)
        {
            return Write(output => GenerateInsert(output, parameters, columns));
        }

        public string GenerateUpdate(DmlParameters parameters, IList<DmlColumnInfo> columns)
        {
            return Write(output => GenerateUpdate(output, parameters, columns));
        }

        public string GenerateDelete(DmlParameters parameters, IList<DmlColumnInfo> columns)
        {
            return Write(output => GenerateDelete(output, parameters, columns));
        }

        public void GenerateInsert(OutputProvider output, DmlParameters parameters, IList<DmlColumnInfo> columns)
        {
            output.Write("INSERT INTO " + parameters.TableName + "(");
            output.Write(string.Join(", ", columns.Select(c => c.ColumnName)));
            output.Write(") VALUES (");
            for (int i = 0; i < columns.Count; i++)
            {
                if (i > 0)
                    output.Write(", ");
                FormatValue(output, parameters, columns[i], columns[i].Values[0]);
            }
            output.Write(")");
        }

        public void GenerateUpdate(OutputProvider output, DmlParameters parameters, IList<DmlColumnInfo> columns)
        {
            output.Write("UPDATE " + parameters.TableName + " SET ");
            bool first = true;
            foreach (DmlColumnInfo column in columns.Where(c => !c.IsConditional))
            {
                if (!first)
                    output.Write(", ");
                first = false;
                output.Write(column.ColumnName + " = ");
                FormatValue(output, parameters, column, column.Values[0]);
            }
            WriteWhere(output, parameters, columns);
        }

        public void GenerateDelete(OutputProvider output, DmlParameters parameters, IList<DmlColumnInfo> columns)
        {
            output.Write("DELETE FROM " + parameters.TableName);
            WriteWhere(output, parameters, columns);
        }

        public string FormatValue(DmlParameters parameters, DmlColumnInfo column, object value)
        {
            return Write(output => FormatValue(output, parameters, column, value));
        }

        /// <summary>
        /// Writes a value as an SQL literal: NULL, a number or boolean as it is, anything else quoted.
        /// </summary>
        protected virtual void FormatValue(OutputProvider output, DmlParameters dmlParams, DmlColumnInfo dmlColumn, object value)
        {
            if (MiscUtils.IsNull(value))
                output.Write("NULL");
            else if (value is bool)
                output.Write((bool)value ? "true" : "false");
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal)
                output.Write(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            else
                output.Write("'" + value.ToString().Replace("'", "''") + "'");
        }

        private void WriteWhere(OutputProvider output, DmlParameters parameters, IList<DmlColumnInfo> columns)
        {
            bool first = true;
            foreach (DmlColumnInfo column in columns.Where(c => c.IsConditional))
            {
                output.Write(first ? " WHERE " : " AND ");
                first = false;
                object value = column.Values[column.Values.Count - 1];
                if (MiscUtils.IsNull(value))
                {
                    output.Write(column.ColumnName + " IS NULL");
                    continue;
                }
                output.Write(column.ColumnName + " = ");
                FormatValue(output, parameters, column, value);
            }
        }

        private static string Write(Action<OutputProvider> write)
        {
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                write(new OutputProvider(writer));
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// Builds the column infos and parameters of DML statements from table and column models.
    /// </summary>
    public interface IDmlGeneratorHelper
    {
        IServerInformation ServerInformation { get; set; }
        DmlColumnInfo CreateDmlColumnInfo(bool forSource, string name, IDbColumnType columnType, IDbColumnType convertType, IList values, bool isConditional, bool isOrderable, bool isSelectable, IOptionGroup options);
        IList<DmlColumnInfo> CreateDmlColumns(bool isSource, IList<IDbColumn> columns, IList<IDbColumn> mappedColumns, IList<object[]> values, bool isConditional, bool isOrderable, bool isSelectable, IOptionGroup options);
        DmlParameters CreateDmlParameters(IDbObject table, bool isUseFullName = true);
        IDbColumnType FormColumnType(bool forSource, bool forSynchronization, IDbColumnType sourceType, IDbColumnType targetType, IOptionGroup options);
        void UpdateValues(bool isSource, IList<IDbColumn> columns, IList<IDbColumn> mappedColumns, IList<DmlColumnInfo> dmlColumns, IList<object[]> values);
    }

    /// <summary>
    /// Column infos from column models: the name, the column's type and the type its values are written
    /// as (the mapped column's type when one is given), and the column's values taken from each row.
    /// </summary>
    public class DmlGeneratorHelper
    {
        public DmlGeneratorHelper(IIocContainer container)
        {
            Container = container;
        }

        protected IIocContainer Container { get; private set; }

        public IServerInformation ServerInformation { get; set; }

        public DmlColumnInfo CreateDmlColumnInfo(bool forSource, string name, IDataTypeModel columnType, IDataTypeModel convertType, IList values, bool isConditional, bool isOrderable, bool isSelectable, IOptionGroup options)
        {
            return CreateDmlColumnInfo(forSource, true, name, columnType, convertType, values, isConditional, isOrderable, isSelectable, options);
        }

        public IList<DmlColumnInfo> CreateDmlColumns(bool isSource, IList<IColumnModel> columns, IList<IColumnModel> mappedColumns, IList<object[]> values, bool isConditional, bool isOrderable, bool isSelectable, IOptionGroup options)
        {
            List<DmlColumnInfo> result = new List<DmlColumnInfo>(columns.Count);
            for (int i = 0; i < columns.Count; i++)
            {
                IDataTypeModel columnType = (IDataTypeModel)columns[i].DataType.Object;
                IDataTypeModel convertType = mappedColumns != null ? (IDataTypeModel)mappedColumns[i].DataType.Object : columnType;
                result.Add(CreateDmlColumnInfo(isSource, true, columns[i].ModelName.ValidName, columnType, convertType, GetValues(values, i), isConditional, isOrderable, isSelectable, options));
            }
            return result;
        }

        public void UpdateValues(bool isSource, IList<IColumnModel> columns, IList<IColumnModel> mappedColumns, IList<DmlColumnInfo> dmlColumns, IList<object[]> values)
        {
            for (int i = 0; i < dmlColumns.Count; i++)
                dmlColumns[i].Values = GetValues(values, i);
        }

        public static DmlParameters CreateDmlParameters(IDbObjectModel table, IServerInformation serverInformation, bool isUseFullName)
        {
            return new DmlParameters
            {
                TableName = table is DbCustomQueryModel ? ((DbCustomQueryModel)table).GetQuery() : isUseFullName ? table.ModelName.ValidFullName : table.ModelName.ValidName,
                ServerInformation = serverInformation
            };
        }

        protected virtual DmlColumnInfo CreateDmlColumnInfo(bool forSource, bool forSynchronization, string name, IDataTypeModel columnType, IDataTypeModel convertType, IList values, bool isConditional, bool isOrderable, bool isSelectable, IOptionGroup options)
        {
            return new DmlColumnInfo
            {
                ColumnName = name,
                ColumnType = GetTypeName(columnType),
                ConvertType = GetTypeName(convertType),
                ColumnPrecision = convertType != null ? convertType.Precision : null,
                ColumnScale = convertType != null ? convertType.Scale : null,
                Values = values,
                IsConditional = isConditional,
                IsOrderable = isOrderable,
                IsSelectable = isSelectable
            };
        }

        /// <summary>
        /// The type's name, with "[]" for an array type.
        /// </summary>
        private static string GetTypeName(IDataTypeModel type)
        {
            if (type == null)
                return string.Empty;
            return type.IsArray ? type.Name + "[]" : type.Name;
        }

        private static IList GetValues(IList<object[]> values, int index)
        {
            List<object> result = new List<object>();
            if (values != null)
                foreach (object[] row in values)
                    result.Add(row[index]);
            return result;
        }
    }
}
