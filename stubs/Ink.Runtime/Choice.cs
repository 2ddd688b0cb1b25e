// Stand-in for the Ink story interpreter (Ink.Runtime), plain: an option at a choice point. The
// story stand-in offers none. Only the members the project calls.
namespace Ink.Runtime
{
    public class Choice
    {
        public string text { get; set; }

        public int index { get; set; }
    }
}
