using System;

namespace Devart.DbForge
{
  /// <summary>
  /// The kinds of grid cell editors a provider's repository item factory makes.
  /// </summary>
  public enum RepositoryEditorType
  {
    TextEdit,
    MemoEdit,
    ButtonEdit,
    CheckBox,
    SpinEdit,
    DateEdit,
    DateTimeEdit,
    BinaryEdit,
    BinaryString,
    Clob,
    PostgreSqlDateTime,
    Geometry
  }

  /// <summary>
  /// Makes the repository item (a DevExpress RepositoryItem) for an editor kind; type is the column's
  /// data type when known.
  /// </summary>
  public interface IRepositoryItemFactory
  {
    object CreateRepositoryEditor(RepositoryEditorType editorType, Type type);
  }
}
