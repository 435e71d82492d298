/*
 * Holds small helpers: a counter that turns step counts into percentages, a pair of names, and a
 * dependency record that links a referenced and a referencing name pair with their owners and a
 * dependency kind.
 */
namespace Progress
{
    using Devart.DbForge.Data;

    internal sealed class ProgressCounter
    {
        private readonly int total;
        private int current;

        public ProgressCounter(int total)
        {
            this.total = total;
            this.current = 0;
        }

        /// <summary>
        /// Advances one step and scales by integer division. With total 3, calls return 33, 66 and
        /// 100, and later calls stay at 100. A total of 0 throws DivideByZeroException.
        /// </summary>
        public int NextPercent()
        {
            int scale = 100;
            int percent = ++this.current * scale / this.total;
            if (percent >= 100)
                return 100;
            return percent;
        }
    }
}

namespace NamePairs
{
    internal class NamePair
    {
        public string First;
        public string Second;

        public NamePair(string first, string second)
        {
            this.First = first;
            this.Second = second;
        }
    }
}

namespace Dependencies
{
    using NamePairs;

    internal class DependencyEntry
    {
        public NamePair Referenced;
        public NamePair Referencing;
        public NamePair ReferencedOwner;
        public NamePair ReferencingOwner;
        public Devart.DbForge.DependencyType Kind;

        public DependencyEntry(NamePair referenced, NamePair referencing, NamePair referencedOwner, NamePair referencingOwner, Devart.DbForge.DependencyType kind)
        {
            this.Referenced = referenced;
            this.Referencing = referencing;
            this.ReferencedOwner = referencedOwner;
            this.ReferencingOwner = referencingOwner;
            this.Kind = kind;
        }
    }
}
