/*
 * Selects the current or home operator. Values start at 1, so 0 is unnamed.
 */
namespace Nokia.ElneBex
{
    public enum DIAPIOperatorType
    {
        Current = 1,
        Home = 2
    }
}
