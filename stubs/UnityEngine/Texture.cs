// Stand-in for the Unity engine (plain, headless): the base of textures: size and wrap mode.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public TextureWrapMode wrapMode { get; set; }
    }
}
