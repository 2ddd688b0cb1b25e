// Stand-in for the Ink story interpreter (Ink.Runtime), plain: it holds the compiled story JSON
// it is given and plays no story. It can never continue and offers no choices, so a book built on
// it opens without error and has no text. Only the members the project calls.
using System;
using System.Collections.Generic;

namespace Ink.Runtime
{
    public class Story
    {
        private readonly string json;

        public Story(string jsonString)
        {
            json = jsonString;
            currentChoices = new List<Choice>();
            variablesState = new VariablesState();
        }

        public bool canContinue => false;

        public List<Choice> currentChoices { get; }

        public VariablesState variablesState { get; }

        public string Continue()
        {
            throw new InvalidOperationException("Can not continue: this story stand-in plays no story.");
        }

        public void ChooseChoiceIndex(int choiceIdx)
        {
            if (choiceIdx < 0 || choiceIdx >= currentChoices.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(choiceIdx), choiceIdx, "Choice out of range: this story stand-in offers no choices.");
            }
        }
    }
}
