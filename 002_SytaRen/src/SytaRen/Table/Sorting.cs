namespace SytaRen.Table
{
    /// <summary>
    /// Sort state of a table column; None keeps the data in its original order.
    /// </summary>
    public enum Sorting
    {
        None,
        Ascending,
        Descending
    }
}
