namespace Placeholders
{
    /// <summary>
    /// Has only a private constructor, so it cannot be created from outside.
    /// </summary>
    sealed class UtilityHolder
    {
        private UtilityHolder()
        {
        }
    }
}
