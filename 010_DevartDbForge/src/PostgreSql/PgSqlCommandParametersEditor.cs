/*
 * Adapts the generic command-parameter grid to PostgreSQL types. The constructor maps each
 * PgSqlType to an editor kind and a default value. The overrides create PgSqlParameter objects,
 * list the PgSqlType values for selection and read or write a parameter's type.
 * CheckParametersValid pushes pending edits into the parameters and then tries to convert each
 * input value.
 */
using System;
using System.Data;
using System.Linq;
using Devart.Shell;
using DevExpress.XtraEditors.Repository;
using Devart.Data.PostgreSql;

namespace Devart.DbForge.PostgreSql
{
  public class PgSqlCommandParametersEditor : CommandParametersControl
  {
    public PgSqlCommandParametersEditor(IIocContainer container)
      : base(container)
    {
      // One memo editor is registered under the name "TimeRepository" so that Time and TimeTZ can
      // refer to it by name further down.
      RepositoryItem timeRepository = (RepositoryItem)container.Resolve<IRepositoryItemFactory>().CreateRepositoryEditor(RepositoryEditorType.MemoEdit, null);
      RegisterRepositoryItem("TimeRepository", timeRepository, true);

      // Each call pairs a PgSqlType with an editor kind and the value a new parameter of that type
      // starts with.
      RegisterDbType(PgSqlType.Boolean, RepositoryEditorType.CheckBox, false, true);
      RegisterDbType(PgSqlType.Char, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.VarChar, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Text, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Xml, RepositoryEditorType.TextEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Json, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Uuid, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Point, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Line, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.LSeg, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Box, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Path, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Polygon, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Circle, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.MacAddr, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Inet, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.Bit, RepositoryEditorType.MemoEdit, string.Empty, true);
      RegisterDbType(PgSqlType.VarBit, RepositoryEditorType.MemoEdit, string.Empty, true);
      // Binary, composite and array types start as DBNull.Value rather than an empty string.
      RegisterDbType(PgSqlType.ByteA, RepositoryEditorType.BinaryEdit, DBNull.Value, true);
      RegisterDbType(PgSqlType.LargeObject, RepositoryEditorType.BinaryEdit, DBNull.Value, true);
      RegisterDbType(PgSqlType.Row, RepositoryEditorType.ButtonEdit, DBNull.Value, true);
      RegisterDbType(PgSqlType.Array, RepositoryEditorType.ButtonEdit, DBNull.Value, true);
      RegisterDbType(PgSqlType.Cidr, RepositoryEditorType.ButtonEdit, DBNull.Value, true);
      // DateTime.Today and DateTime.Now are read once, when the editor is constructed, so later
      // parameters get that same instant as their default.
      RegisterDbType(PgSqlType.Date, RepositoryEditorType.DateEdit, DateTime.Today, true);
      RegisterDbType(PgSqlType.TimeStamp, RepositoryEditorType.DateTimeEdit, DateTime.Now, true);
      RegisterDbType(PgSqlType.TimeStampTZ, RepositoryEditorType.DateTimeEdit, DateTime.Now, true);
      // Uses the named memo repository from the top of the constructor, with a text default of
      // "00:00:00".
      RegisterDbType(PgSqlType.Time, "TimeRepository", "00:00:00", true);
      RegisterDbType(PgSqlType.TimeTZ, "TimeRepository", "00:00:00", true);
      RegisterDbType(PgSqlType.TsRange, RepositoryEditorType.MemoEdit, DBNull.Value, true);
      RegisterDbType(PgSqlType.TsTzRange, RepositoryEditorType.MemoEdit, DBNull.Value, true);
      RegisterDbType(PgSqlType.DateRange, RepositoryEditorType.MemoEdit, DBNull.Value, true);
      RegisterDbType(PgSqlType.Interval, RepositoryEditorType.MemoEdit, "00:00:00", true);
      RegisterDbType(PgSqlType.NumRange, RepositoryEditorType.MemoEdit, DBNull.Value, true);
      RegisterDbType(PgSqlType.Int4Range, RepositoryEditorType.MemoEdit, DBNull.Value, true);
      RegisterDbType(PgSqlType.Int8Range, RepositoryEditorType.MemoEdit, DBNull.Value, true);
      // Numeric types use a spin editor starting at the boxed int 0, including Real, Double,
      // Numeric and Money.
      RegisterDbType(PgSqlType.SmallInt, RepositoryEditorType.SpinEdit, 0, true);
      RegisterDbType(PgSqlType.Int, RepositoryEditorType.SpinEdit, 0, true);
      RegisterDbType(PgSqlType.BigInt, RepositoryEditorType.SpinEdit, 0, true);
      RegisterDbType(PgSqlType.Real, RepositoryEditorType.SpinEdit, 0, true);
      RegisterDbType(PgSqlType.Double, RepositoryEditorType.SpinEdit, 0, true);
      RegisterDbType(PgSqlType.Numeric, RepositoryEditorType.SpinEdit, 0, true);
      RegisterDbType(PgSqlType.Money, RepositoryEditorType.SpinEdit, 0, true);
    }

    #region CommandParametersControl

    protected override IDataParameter CreateParameter()
    {
      return new PgSqlParameter();
    }

    protected override Array GetDbTypeValues()
    {
      // The values are sorted by enum name, so for example BigInt is listed before Bit and
      // Boolean.
      return Enum.GetValues(typeof(PgSqlType)).Cast<PgSqlType>().OrderBy(value => value.ToString()).ToArray();
    }

    /// <summary>
    /// The casts assume parameters come from CreateParameter; any other IDataParameter would throw
    /// InvalidCastException.
    /// </summary>
    protected override void SetDbType(IDataParameter parameter, Enum dbType)
    {
      ((PgSqlParameter)parameter).PgSqlType = (PgSqlType)dbType;
    }

    protected override Enum GetDbType(IDataParameter parameter)
    {
      return ((PgSqlParameter)parameter).PgSqlType;
    }
    
    /// <summary>
    /// ApplyChanges(true) runs first, so the check sees the values currently typed in the grid
    /// rather than older ones.
    /// </summary>
    public override bool CheckParametersValid()
    {
      ApplyChanges(true);

      foreach (DataRow row in tableParameters.Rows)
      {
        // Column 3 of each parameter row holds the PgSqlParameter object itself.
        PgSqlParameter param = (PgSqlParameter)row[3];
        // Output and return-value parameters get no value from the user, so they are not
        // converted.
        if (param.Direction != ParameterDirection.Output && param.Direction != ParameterDirection.ReturnValue)
        {
          try
          {
            // Reading PgSqlValue forces conversion of the entered value to the chosen PgSqlType;
            // the result is discarded, and only the exception matters.
            object o = param.PgSqlValue;
          }
          catch (InvalidCastException)
          {
            // The error names the target type, and the method returns at the first failing
            // parameter without checking the rest.
            ServiceManager.Messages.ShowError(this, PgSqlSR.CannotConvertParameterValueToType, param.PgSqlType);

            return false;
          }
        }
      }

      // Also reached when the table has no rows.
      return true;
    }

    #endregion
  }
}
