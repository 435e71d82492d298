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

  public class DataComparisonCustomColumnMappingForm : Form
  {
  }

  public class CustomQueriesMappingForm : Form
  {
  }

  public class FilterForm : Form
  {
  }

  public class CustomQueryEditControl : UserControl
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
