/*
 * Reads PostgreSQL column values into the comparison cache, extending the generic RecordsReader.
 * Bit-varying and array columns are marked as large objects, so they go through ReadLobBytes.
 * ReadValue uses the typed getters of PgSqlDataReader for provider-specific types and turns every
 * null form into DBNull.Value. ReadLobBytes serves bit-varying values as UTF-16 text of '0' and
 * '1' characters, in chunks addressed by byte offset.
 */
using Devart.Data.PostgreSql;
using Devart.DbForge.Compare.Cache;
using Devart.DbForge.PostgreSql;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;

namespace Devart.DbForge.Compare.PostgreSql
{
    public class PgSqlRecordsReader : RecordsReader
    {
        protected override bool IsLobType(CacheColumnInfo column)
        {
            // Adds bit-varying and array types to the base LOB types so their values are read in
            // chunks.
            return base.IsLobType(column) ||
                   column.DataType == (int) PgSqlDataType.PgSqlVarbit ||
                   column.DataType == (int) PgSqlDataType.PgSqlArray;
        }

        protected override object ReadValue(DbDataReader reader, Record record, int compareColumnIndex,
            int readerColumnIndex, int cacheColumnIndex, int infoColumnOrdinal)
        {
            object value;
            // The reader must be a PgSqlDataReader; any other DbDataReader throws
            // InvalidCastException here.
            PgSqlDataReader adoNetReader = (PgSqlDataReader) reader;
            // The type code comes from the cached column at cacheColumnIndex, but the value is
            // read at readerColumnIndex.
            switch (columnsInfo.Columns[cacheColumnIndex].DataType)
            {
                case (int) PgSqlDataType.PgSqlTime:
                    value = adoNetReader.GetPgSqlTime(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlArray:
                    value = adoNetReader.GetPgSqlArray(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlInet:
                    value = adoNetReader.GetPgSqlInet(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlMacAddr:
                    value = adoNetReader.GetPgSqlMacAddr(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlInterval:
                    value = adoNetReader.GetPgSqlInterval(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlInt4Range:
                    value = adoNetReader.GetPgSqlIntRange(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlInt8Range:
                    value = adoNetReader.GetPgSqlBigIntRange(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlNumRange:
                    value = adoNetReader.GetPgSqlNumericRange(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlTsRange:
                    value = adoNetReader.GetPgSqlTimeStampRange(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlTstzRange:
                    value = adoNetReader.GetPgSqlTimeStampTZRange(readerColumnIndex);
                    break;
                case (int) PgSqlDataType.PgSqlDateRange:
                    value = adoNetReader.GetPgSqlDateRange(readerColumnIndex);
                    break;
                default:
                    value = base.ReadValue(reader, record, compareColumnIndex, readerColumnIndex,
                        cacheColumnIndex, infoColumnOrdinal);
                    break;
            }
            // Provider types report null through INullable.IsNull instead of DBNull, so both forms
            // are folded into DBNull.Value and the comparison sees a single null value.
            INullable nullable = value as INullable;
            if ((nullable != null && nullable.IsNull) || Convert.IsDBNull(value))
            {
                return DBNull.Value;
            }
            else
            {
                return value;
            }
        }

        protected override int ReadLobBytes(DbDataReader reader, int readerColumnIndex, long offset, byte[] buffer,
            int length)
        {
            // Finds the cache column by looking up the reader column's position in DataRowIndexes.
            int cacheColumnIndex = schema.DataRowIndexes.ToList().IndexOf(readerColumnIndex);
            if (columnsInfo.Columns[cacheColumnIndex].DataType == (int) PgSqlDataType.PgSqlVarbit)
            {
                // The whole BitArray is fetched on every chunk request; offset and length are byte
                // counts in the text form.
                var bitArray = reader.GetValue(readerColumnIndex) as BitArray;
                // Each bit becomes one UTF-16 character of two bytes, so byte positions are
                // halved; for example, offset 10 and length 8 give bits 5 to 8, four characters
                // and 8 bytes.
                int bitOffset = (int) offset/2;
                int end = Math.Min(length/2 + bitOffset, bitArray.Count);

                var builder = new StringBuilder();
                for (int bitIndex = bitOffset; bitIndex < end; bitIndex++)
                {
                    builder.Append(Convert.ToInt32(bitArray[bitIndex]));
                }
                // Encoding.Unicode is little-endian UTF-16, so '1' is written as bytes 0x31 0x00
                // at the start of buffer.
                byte[] bytes = Encoding.Unicode.GetBytes(builder.ToString());
                bytes.CopyTo(buffer, 0);

                // Returns the number of bytes written, which is 0 once the offset is past the last
                // bit.
                return builder.Length * 2;
            }
            return base.ReadLobBytes(reader, readerColumnIndex, offset, buffer, length);
        }
    }
}
