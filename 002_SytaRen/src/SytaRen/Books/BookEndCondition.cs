namespace SytaRen.Books
{
    /// <summary>
    /// How a page loader tells that the last page of a book is reached.
    /// </summary>
    public enum BookEndCondition
    {
        /// <summary>
        /// The book ends when no token follows the page.
        /// </summary>
        NextPagePresent,
        /// <summary>
        /// The book ends when BookLoadOptions.IsEnd says so and no token follows the page.
        /// </summary>
        CustomCondition
    }
}
