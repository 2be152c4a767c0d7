/*
 * The base of the voice chat buffer pools: Get hands out a returned buffer, or a new one from
 * Create when none is free; Return gives a used buffer back.
 */
using System.Collections.Generic;

public abstract class VoiceChatPool<T> where T : class
{
    private Stack<T> pool = new Stack<T>();

    protected abstract T Create();

    public T Get()
    {
        lock (pool)
        {
            if (pool.Count > 0)
            {
                return pool.Pop();
            }
        }
        return Create();
    }

    public void Return(T obj)
    {
        lock (pool)
        {
            pool.Push(obj);
        }
    }
}
