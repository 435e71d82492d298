/*
 * Creates each view through the base class, then turns off database switching and makes the view
 * named "Data" read-only. Both settings are applied each time a view control is created.
 */
using System.Text;
using Devart.DbForge.Controls;
using Devart.Shell;

namespace Devart.DbForge.PostgreSql
{
  public class PgSqlDocument : SqlDocument
  {
    public PgSqlDocument(IIocContainer container, string fileName, string initialView, Encoding encoding, IHierarchy hierarchy, INode item)
        : base(container, fileName, initialView, encoding, hierarchy, item)
    {
    }

    protected override void CreateViewControl(Devart.Shell.IDocumentView view)
    {
      base.CreateViewControl(view);

      AllowChangeDatabase = false;
      if (view.Name == "Data")
        ((IDataView)view.Control).ReadOnly = true;
    }
  }
}
