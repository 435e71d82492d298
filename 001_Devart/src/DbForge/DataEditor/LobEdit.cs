using System;
using System.Drawing;
using System.Text;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;

namespace Devart.DbForge
{
  /// <summary>
  /// Registration of a LOB editor; it holds the data the LOB viewer shows for the editor's value.
  /// </summary>
  public class LobEditorClassInfo : EditorClassInfo
  {
    public LobEditorClassInfo(string name, Type editorType, Type repositoryType, Type viewInfoType, BaseEditPainter painter, bool designTimeVisible, Image image)
      : base(name, editorType, repositoryType, viewInfoType, painter, designTimeVisible, image)
    {
      LobData = new Lob(false);
    }

    public Lob LobData { get; set; }
  }

  /// <summary>
  /// Long text item: text, and bytes decoded with Encoding.
  /// </summary>
  public class RepositoryItemClobEdit : RepositoryItemButtonEdit
  {
    internal static readonly EditorClassInfo ClobEditInfo = new LobEditorClassInfo("ClobEdit", typeof(ClobEdit), typeof(RepositoryItemClobEdit),
      typeof(ClobEditViewInfo), new ClobEditPainter(null), true, null);

    private Encoding encoding = Encoding.UTF8;

    public Encoding Encoding
    {
      get { return encoding; }
      set { encoding = value ?? Encoding.UTF8; }
    }

    protected override EditorClassInfo EditorClassInfo
    {
      get { return ClobEditInfo; }
    }

    public override string GetDisplayText(DevExpress.Utils.FormatInfo format, object editValue)
    {
      byte[] bytes = editValue as byte[];
      if (bytes != null)
        return encoding.GetString(bytes);
      return base.GetDisplayText(format, editValue);
    }
  }

  public class ClobEdit : ButtonEdit
  {
    public new RepositoryItemClobEdit Properties
    {
      get { return (RepositoryItemClobEdit)base.Properties; }
    }

    protected override EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItemClobEdit.ClobEditInfo; }
    }

    /// <summary>
    /// The LOB viewer's data: the registration's LOB holder loaded with the edit value.
    /// </summary>
    public Lob LobData
    {
      get
      {
        LobEditorClassInfo info = EditorClassInfo as LobEditorClassInfo;
        if (info == null)
          return null;
        info.LobData.Value = EditValue;
        return info.LobData;
      }
    }
  }

  /// <summary>
  /// Binary LOB item: shown read-only in the cell (as PostgreSQL's hex form for bytes); the value
  /// is looked at and changed in the LOB viewer.
  /// </summary>
  public class RepositoryItemLobEdit : RepositoryItemClobEdit
  {
    internal static readonly EditorClassInfo LobEditInfo = new LobEditorClassInfo("LobEdit", typeof(LobEdit), typeof(RepositoryItemLobEdit),
      typeof(ClobEditViewInfo), new ClobEditPainter(null), true, null);

    public override bool Editable
    {
      get { return false; }
    }

    protected override EditorClassInfo EditorClassInfo
    {
      get { return LobEditInfo; }
    }

    public override string GetDisplayText(DevExpress.Utils.FormatInfo format, object editValue)
    {
      byte[] bytes = editValue as byte[];
      if (bytes != null)
        return "\\x" + BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
      return base.GetDisplayText(format, editValue);
    }
  }

  public class LobEdit : ClobEdit
  {
    protected override EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItemLobEdit.LobEditInfo; }
    }
  }
}
