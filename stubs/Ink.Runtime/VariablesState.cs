// Stand-in for the Ink story interpreter (Ink.Runtime), plain: the story's global variables. The
// story stand-in has none, so every name answers null. Only the members the project calls.
namespace Ink.Runtime
{
    public class VariablesState
    {
        public object this[string variableName]
        {
            get { return null; }
        }
    }
}
