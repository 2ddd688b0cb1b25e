using System.Collections.Generic;

namespace SytaRen.Screen
{
    /// <summary>
    /// Something that can be shown and hidden. Both return the length in seconds of the
    /// transition they start.
    /// </summary>
    public interface IShowable
    {
        float Show(bool reset = true, bool refresh = true, IEnumerable<IGuiScreen> subscreens = null);

        /// <summary>
        /// hide true hides at once, without the hide animation.
        /// </summary>
        float Hide(bool hide = false);
    }
}
