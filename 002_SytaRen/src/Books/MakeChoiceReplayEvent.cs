/*
 * Builds a replay record from a session event, copying its choice id, selected index and time, and
 * gives null when the event's value is not a MakeChoiceEventValue.
 */
using JetBrains.Annotations;

namespace Books {
    public class MakeChoiceReplayEvent {
        public string ChoiceId { get; set; }
        public string SelectedIndex { get; set; }
        public float Time { get; set; }

        [CanBeNull]
        public static MakeChoiceReplayEvent Create(SytaRen.TransferModel.Session.SessionData.SessionEvent sessionEvent) {
            MakeChoiceReplayEvent replayEvent = null;
            // The "as" cast yields null for any other value type or for a null value, which is why
            // the result is marked CanBeNull.
            var value = sessionEvent.Value as SytaRen.TransferModel.EventValues.MakeChoiceEventValue;
            if (value != null) {
                replayEvent = new MakeChoiceReplayEvent {
                    ChoiceId = value.ChoiceId,
                    SelectedIndex = value.SelectedIndex,
                    Time = sessionEvent.Time
                };
            }
            return replayEvent;
        }
    }
}
