namespace LanviVex
{
    /// <summary>
    /// Two values kept together
    /// </summary>
    public class Pair<T1, T2>
    {
        public T1 o1;
        public T2 o2;
    }
}
