namespace SytaRen.Books
{
    /// <summary>
    /// Looks up a book image by its key. The answer may come at once or later, and the sprite may
    /// be null.
    /// </summary>
    public interface IImageResolver
    {
        void GetImageAsync(string id, SpriteDelegate onResponse);
    }
}
