// Stand-in for the Unity engine (plain, headless): a rectangle of a texture to draw.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect => rect;

        /// <summary>The pivot (relative to the rectangle) is not used headless.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite
            {
                name = texture.name,
                texture = texture,
                rect = rect
            };
        }
    }
}
