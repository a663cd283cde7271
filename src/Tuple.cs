/*
 * A mutable pair of two values; the internal constructor limits creation to this assembly.
 */
using System;

public class Tuple<T1, T2>
{
    internal Tuple(T1 first, T2 second)
    {
        this.First = first;
        this.Second = second;
    }
                  
    public T1 First { get; set; }
    public T2 Second { get; set; }
}
