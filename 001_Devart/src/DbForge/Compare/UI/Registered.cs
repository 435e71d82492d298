using System.Windows.Forms;

// Classes the compare module registers that nothing in the program resolves or calls: each has only
// what the registration needs.
namespace Devart.DbForge.Compare
{
  public class CompareController
  {
  }

  public class DifferentCompareController
  {
  }

  public class DataObjectsViewControl : UserControl
  {
  }

  public class DataObjectsViewControlHost : DataObjectsViewControl
  {
  }

  public class CompareHelper
  {
  }

  public class CompareHelperImpl : CompareHelper
  {
  }

  public class DataComparisonDescriber
  {
  }
}
