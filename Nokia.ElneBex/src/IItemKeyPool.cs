/*
 * Pool of keys that are pushed and popped, with SyncRoot available for locking.
 */
namespace Nokia.ElneBex
{
    public interface IItemKeyPool<T>
    {
        object SyncRoot { get; }

        int Count { get; }

        void Push(T key);

        T Pop();
    }
}
