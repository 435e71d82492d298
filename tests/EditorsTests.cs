using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.Data;
using Devart.DbForge.DataEditor;
using Devart.Shell;
using Devart.Shell.Controls;
using DevExpress.XtraEditors.Repository;
using Editors.BitArrayRepository;
using Editors.ClobEdit;
using Editors.DateTimeEdit;
using Editors.DateTimeRepository;
using Editors.GeometryLob;
using Editors.GeometryRepository;
using Editors.TextRepository;
using Xunit;

namespace Tests
{
  // The editors read the shell's options and images: the shell is started first (behind the
  // licence check, directly). Needs a display (xvfb-run) for the WinForms editors.
  [Collection("Shell")]
  public class EditorsTests
  {
    public EditorsTests()
    {
      new ShellHost(new ShellInitParameters(new TestProduct())).Initialize(false);
    }

    private static DataEditorTableAdapter Adapter
    {
      get { return ServiceManager.Container.Resolve<DataEditorTableAdapter>(); }
    }

    [Fact]
    public void AdapterPicksEditorPerColumnType()
    {
      var table = new PgSqlDataTable();
      var schema = new DataTable();
      schema.Columns.Add(SchemaTableColumn.ProviderType, typeof(int));
      foreach (var column in new[] { Tuple.Create("b", typeof(BitArray), PgSqlType.VarBit), Tuple.Create("t", typeof(PgSqlText), PgSqlType.Text),
        Tuple.Create("d", typeof(PgSqlTimeStamp), PgSqlType.Date), Tuple.Create("ts", typeof(PgSqlTimeStamp), PgSqlType.TimeStamp),
        Tuple.Create("l", typeof(PgSqlLine), PgSqlType.Line), Tuple.Create("i", typeof(int), PgSqlType.Int) })
      {
        table.Columns.Add(column.Item1, column.Item2);
        schema.Rows.Add((int)column.Item3);
      }
      table.GetInfo().Schema = schema;

      Adapter.PrepareTable(table);

      Func<string, object> editor = name => table.Columns[name].ExtendedProperties["Editor"];
      Assert.IsType<PgSqlBitArrayRepositoryItem>(editor("b"));
      Assert.IsType<RepositoryItemClobEdit>(editor("t"));
      Assert.Equal("yyyy-MM-dd", ((PgSqlDateTimeRepositoryItem)editor("d")).DisplayFormat.FormatString);
      Assert.Equal("TimeStampFormat", ((PgSqlDateTimeRepositoryItem)editor("ts")).FormatOptionName);
      Assert.IsType<RepositoryItemGeometryEdit>(editor("l"));
      Assert.IsType<RepositoryItemSpinEdit>(editor("i"));
    }

    [Fact]
    public void AdapterAllowsFiltersPerType()
    {
      DataEditorTableAdapter adapter = Adapter;
      Assert.False(adapter.CheckIfColumnCanBeFiltered(typeof(PgSqlLine)));
      Assert.False(adapter.CheckIfColumnCanBeFiltered(typeof(BitArray)));
      Assert.True(adapter.CheckIfColumnCanBeFiltered(typeof(PgSqlTimeStamp)));
      Assert.False(adapter.CheckCommandSupportedForType(typeof(PgSqlInterval), "FilterLess"));
      Assert.True(adapter.CheckCommandSupportedForType(typeof(bool), "FilterEqual"));
      Assert.True(adapter.CheckCommandSupportedForType(typeof(int), "FilterLess"));
      Assert.False(adapter.CheckCommandSupportedForType(typeof(int), "DataViewPopupMenuGenerateAsInsertMenu"));
    }

    [Fact]
    public void DateTimeEditorWritesTimeStamp()
    {
      var item = new PgSqlDateTimeRepositoryItem { FormatOptionName = "TimeStampFormat" };
      var edit = (PgSqlDateTimeEdit)item.CreateEditor();
      edit.EditValue = new PgSqlTimeStamp(new DateTime(2024, 2, 29, 13, 14, 15));
      Assert.Equal("2024-02-29 13:14:15", edit.MaskBox.Text);

      edit.MaskBox.Text = "2025-01-02 03:04:05.25";
      edit.ApplyMaskBoxText();
      var value = Assert.IsType<PgSqlTimeStamp>(item.ConvertToProviderValue(edit.EditValue));
      Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5, 250), value.Value);
      Assert.Null(item.ConvertToProviderValue(null));
    }

    [Fact]
    public void TextEditorWritesPgSqlText()
    {
      var edit = (PgSqlClobEdit)new PgSqlTextRepositoryItem().CreateEditor();
      edit.MaskBox.Text = "edited";
      edit.ApplyMaskBoxText();
      Assert.Equal("edited", Assert.IsType<PgSqlText>(edit.EditValue).Value);
      Assert.Equal(LobFormat.Text, edit.LobData.DetectedFormat);

      var item = new PgSqlTextRepositoryItem { Encoding = Encoding.UTF8 };
      Assert.Equal("ä", Assert.IsType<PgSqlText>(item.ConvertToProviderValue(new byte[] { 0xC3, 0xA4 })).Value);
    }

    [Fact]
    public void TimestampFormatEntryFollowsOption()
    {
      ServiceManager.Options.SetValue("DataEditor", "TimeStampFormat", "dd.MM.yyyy HH:mm");
      DataTypeFormatInfo entry = Assert.Single(ServiceManager.Container.Resolve<IAdditionalDataFormats>().GetAdditionalDataFormats());
      Assert.Equal("TimeStampFormat", entry.OptionName);
      Assert.Equal("dd.MM.yyyy HH:mm", entry.SelectedFormat);
      Assert.Equal(entry.DefaultFormat, Assert.Single(entry.AvailableFormats).Format);
      Assert.Equal("Default timestamp format", entry.AvailableFormats[0].Description);
    }

    [Fact]
    public void LobEditorsTagGeometryAndBits()
    {
      var geometry = Assert.IsType<PgSqlGeometryLobEdit>(new RepositoryItemGeometryEdit().CreateEditor());
      geometry.EditValue = new PgSqlLine(1, 1, -2);
      Assert.Equal(LobFormat.Geometry, geometry.LobData.DetectedFormat);
      Assert.Equal("PgSqlGeometryEdit", new RepositoryItemGeometryEdit().EditorTypeName);

      var bits = new PgSqlBitArrayRepositoryItem().CreateEditor();
      bits.EditValue = new BitArray(new[] { true, false, true });
      Assert.Equal(LobFormat.BitArray, ((ClobEdit)bits).LobData.DetectedFormat);
      Assert.Equal("101", ((ClobEdit)bits).LobData.GetFormattedValue(LobFormat.BitArray));
    }
  }
}
