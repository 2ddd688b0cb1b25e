// GuiBookSelection imports a namespace of this name; the helpers themselves are the static class
// SytaRen.DRASATORUtils. Declaring the namespace keeps that import valid.
namespace DRASATORUtils
{
}
