using System.Collections.Generic;
using Devart.DbForge.Repository.Obsolete;
using Devart.Shell;

namespace Devart.DbForge.LanguageService.StatementExpressions
{
  /// <summary>
  /// The dialect's operators: text to operator name, operator name to priority, and the
  /// comparison and clause operators.
  /// </summary>
  public class Operators
  {
    private static readonly string[] Comparisons = { "Equality", "NotEquality", "Greater", "GreaterOrEqual", "Lesser", "LesserOrEqual" };
    private static readonly string[] Clauses = { "Between", "NotBetween", "Like", "NotLike", "In", "NotIn", "Is", "Is Not", "IsNull", "IsNotNull" };

    protected Dictionary<string, string> operatorConstants = new Dictionary<string, string>();
    protected Dictionary<string, int> operatorPriority = new Dictionary<string, int>();
    protected List<string> comparisonOperators = new List<string>();
    protected List<string> clauseOperators = new List<string>();

    public Operators()
    {
      AllocateOperatorsByType();
    }

    public virtual bool IsMemberAccess(string operators)
    {
      return operators == ".";
    }

    /// <summary>
    /// Sorts the filled operators: the comparisons, and the clause operators (the comparisons,
    /// then between, like, in and is), each only when the dialect has it.
    /// </summary>
    protected virtual void AllocateOperatorsByType()
    {
      foreach (string name in Comparisons)
      {
        if (operatorPriority.ContainsKey(name) && !comparisonOperators.Contains(name))
          comparisonOperators.Add(name);
      }
      foreach (string name in Comparisons)
      {
        if (operatorPriority.ContainsKey(name))
          clauseOperators.Add(name);
      }
      foreach (string name in Clauses)
      {
        if (operatorPriority.ContainsKey(name))
          clauseOperators.Add(name);
      }
    }
  }

  /// <summary>
  /// The dialect's built-in function names.
  /// </summary>
  public class Functions
  {
    protected readonly HashSet<string> functions = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

    protected void FillFunctions(IDeclarationList list)
    {
      foreach (Declaration declaration in list)
        functions.Add(declaration.Name);
    }
  }

  /// <summary>
  /// Generates SQL for the dialect whose container it is bound to.
  /// </summary>
  public class SqlGenerator
  {
    private readonly IIocContainer container;

    public SqlGenerator(IIocContainer container)
    {
      this.container = container;
    }
  }
}
