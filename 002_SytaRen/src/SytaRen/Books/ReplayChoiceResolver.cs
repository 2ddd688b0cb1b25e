/*
 * Replays recorded Ink choices instead of taking input. It is never interactable, ignores
 * MakeChoice, and answers GetChoices from recorded events according to the playback time set by
 * SetRelativeTime. Before a choice's recorded time it returns the initial value, and afterwards
 * the recorded selection.
 */
using System.Collections.Generic;
using System.Linq;
using Books;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.EventValues;

namespace SytaRen.Books
{
    public class ReplayChoiceResolver : IChoiceResolver
    {
        private readonly Dictionary<string, MakeChoiceReplayEvent> _choiceEvents;
        private float _relativeTime;
        private List<MakeChoiceEventValue> _initialChoices;

        public ReplayChoiceResolver(List<MakeChoiceReplayEvent> replayEvents)
        {
            _relativeTime = 0;
            _initialChoices = new List<MakeChoiceEventValue>();
            // Holds one event per choice id; duplicate ids make ToDictionary throw.
            _choiceEvents = replayEvents.ToDictionary(i => i.ChoiceId, i => i);
        }

        public bool IsInteractable => false;

        public void SetInitialChoices(MakeChoiceEventValue[] initialChoices)
        {
            _initialChoices = initialChoices.ToList();
        }

        public InkBookChoiceSelect GetChoices(string id)
        {
            var inkBookChoice = new InkBookChoiceSelect(id, GetValueAtTime(id, _relativeTime));
            return inkBookChoice;
        }

        private string GetValueAtTime(string id, float time)
        {
            if (!_choiceEvents.ContainsKey(id))
                return null;
            var choiceEvent = _choiceEvents[id];
            // With an event at time 12, a relative time of 5 returns the initial selection (or
            // null if there is none), and 12 or later returns the event's selection.
            if (time < choiceEvent.Time)
            {
                var initialvalue = _initialChoices.FirstOrDefault(i => i.ChoiceId == id);
                return initialvalue?.SelectedIndex;
            }
            return choiceEvent.SelectedIndex;
        }

        public void MakeChoice(string id, string index)
        {
            // ignored, we play back what was selected
        }

        public void SetRelativeTime(float time)
        {
            _relativeTime = time;
        }
    }
}
