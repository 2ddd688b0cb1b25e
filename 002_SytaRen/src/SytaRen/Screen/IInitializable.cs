namespace SytaRen.Screen
{
    /// <summary>
    /// A screen that takes an argument before it is shown.
    /// </summary>
    public interface IInitializable<T>
    {
        void Initialize(T argument);
    }

    /// <summary>
    /// A screen that takes two arguments before it is shown.
    /// </summary>
    public interface IInitializable<T1, T2>
    {
        void Initialize(T1 firstArgument, T2 secondArgument);
    }
}
