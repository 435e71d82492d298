using System;
using System.Collections.Generic;

namespace SchemaSerialization
{
    /// <summary>
    /// Table definition stored as fixed-order fields after the base record; Read must consume
    /// exactly what Write produced.
    /// </summary>
    internal class TableDefinition : DhCB2pyfhm7QjOx2Dv9.SerializableBase
    {
        private int _majorVersion;
        private int _minorVersion;
        private int _flags;

        private string _tableName;

        List<CyGs8dylXyDfadb1aqR.ColumnInfo> _columns;

        private int _generation;


        public TableDefinition() 
            : base ()
        {
            // Set before any Read or Write so the base part is tagged with this schema version.
            SetSchemaVersion(pmaEgJy3sCXaw9KoeEo.SchemaVersion.Version5);
            // Starts empty so Read can append columns and Write can emit a count of zero.
            _columns = new List<CyGs8dylXyDfadb1aqR.ColumnInfo>();
        }

        #region Serialize 

        public override void Write(DataWriters.IDataWriter writer)
        {
            // The base part comes first on the stream, so Read must also call the base first.
            base.Write(writer);

            writer.WriteInt(GetMajorVersion());
            writer.WriteInt(GetMinorVersion());
            writer.WriteInt(GetFlags());
            writer.WriteString(GetTableName());

            // The count is written ahead of the columns so Read knows how many four-string groups
            // follow.
            writer.WriteInt(GetColumns().Count);

            foreach (CyGs8dylXyDfadb1aqR.ColumnInfo column in GetColumns())
            {
                // Four strings per column; this order must match the four reads in Read.
                writer.WriteString(column.Name);
                writer.WriteString(column.DataType);
                writer.WriteString(column.QBuoBXkJgQ());
                writer.WriteString(column.eTTo1Q2xL8());
            }

            writer.WriteInt(GetGeneration());
        }

        /// <summary>
        /// Appends columns to the current list rather than replacing it, so reading into a
        /// non-empty instance keeps the old columns.
        /// </summary>
        public override void Read(lNHm1Sybxbsx582QbeH.DataReader reader)
        {
            base.Read(reader);

            SetMajorVersion(reader.ReadInt());
            SetMinorVersion(reader.ReadInt());
            SetFlags(reader.ReadInt());
            SetTableName(reader.ReadString());

            // A zero or negative count reads no columns and goes straight on to the generation.
            Int32 columnCount = reader.ReadInt();
            for (Int32 startIndex = 0; startIndex < columnCount; ++startIndex)
            {
                CyGs8dylXyDfadb1aqR.ColumnInfo column;
                column = new CyGs8dylXyDfadb1aqR.ColumnInfo();
                column.Name = reader.ReadString();
                column.DataType = reader.ReadString();
                column.pqsoylj0fW(reader.ReadString());
                column.RXroG6iyjQ(reader.ReadString());

                GetColumns().Add(column);
            }

            // Generation is the last field, after all columns, mirroring Write.
            SetGeneration(reader.ReadInt());
        }
        #endregion

     
        #region Accessors
        public int GetMajorVersion()
        {
            return _majorVersion;
        }

        public void SetMajorVersion(int value)
        {
            _majorVersion = value;
        }

        public int GetMinorVersion()
        {
            return _minorVersion;
        }

        public void SetMinorVersion(int value)
        {
            _minorVersion = value;
        }

        public int GetFlags()
        {
            return _flags;
        }

        public void SetFlags(int value)
        {
            _flags = value;
        }

        public string GetTableName()
        {
            return _tableName;
        }

        public void SetTableName(string value)
        {
            _tableName = value;
        }

        internal List<CyGs8dylXyDfadb1aqR.ColumnInfo> GetColumns()
        {
            return _columns;
        }

        internal void SetColumns(List<CyGs8dylXyDfadb1aqR.ColumnInfo> value)
        {
            _columns = value;
        }

        public int GetGeneration()
        {
            return _generation;
        }

        public void SetGeneration(int value)
        {
            _generation = value;
        }
        #endregion
    }
}
