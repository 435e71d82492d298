// Stand-in for DevExpress.XtraEditors.Registrator, .Drawing and .ViewInfo (DevExpress WinForms, a
// commercial library that can't be had here): the editor registration an editor and its repository
// item share, and the painter/view-info classes it names.
using System;
using System.Drawing;
using DevExpress.XtraEditors.Drawing;

namespace DevExpress.XtraEditors.Registrator
{
  public class EditorClassInfo
  {
    public EditorClassInfo(string name, Type editorType, Type repositoryType, Type viewInfoType, BaseEditPainter painter, bool designTimeVisible, Image image)
    {
      Name = name;
      EditorType = editorType;
      RepositoryType = repositoryType;
      Image = image;
    }

    public string Name { get; private set; }

    public Type EditorType { get; private set; }

    public Type RepositoryType { get; private set; }

    public Image Image { get; private set; }
  }
}

namespace DevExpress.XtraEditors.Drawing
{
  public class BaseEditPainter
  {
  }

  public class ButtonEditPainter : BaseEditPainter
  {
  }
}

namespace DevExpress.XtraEditors.ViewInfo
{
  public class BaseEditViewInfo
  {
  }

  public class DateEditViewInfo : BaseEditViewInfo
  {
  }
}
