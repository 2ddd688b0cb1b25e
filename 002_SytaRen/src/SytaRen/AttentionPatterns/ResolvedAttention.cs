using System;
using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.Session;
using UnityEngine;

namespace SytaRen.AttentionPatterns
{
    /// <summary>
    /// Base for an Attention tied to session data. Subclasses supply its timing, word indices and
    /// color, and this class derives the focus word, page and normalized time from them.
    /// </summary>
    public abstract class ResolvedAttention
    {
        private Attention att;

        /// <summary>
        ///     Something else in the pipeline may not have been able to
        ///     gather up enough information to resolve this Attention
        ///     into something useful.
        /// </summary>
        /// <returns></returns>
        public abstract bool IsValid();

        /// <summary>
        ///     What is the start time of this Attention? What if it's a duration?
        /// </summary>
        /// <returns></returns>
        public abstract float GetStartTime();

        /// <summary>
        ///     Is this Attention active at the given time?
        /// </summary>
        /// <returns></returns>
        public abstract bool IsTimeWithin(float time);

        /// <summary>
        ///     If applicable, returns the WordIndex this highlight renderer is resolved to
        ///     at this moment in time.
        /// </summary>
        /// <returns>The index.</returns>
        /// <param name="time">Time.</param>
        public abstract int? GetWordIndex(float time);

        /// <summary>
        ///     If applicable, returns the Focus Word Index this highlight renderer is resolved to.
        /// </summary>
        /// <returns></returns>
        public abstract int? GetFocusWordIndex();

        /// <summary>
        ///     Gets the color if this AttentionType describes word-level activity
        /// </summary>
        /// <returns></returns>
        public abstract Color GetColor(float time);

        public Attention Attention
        {
            get { return att; }
        }

        protected ISessionData Data { get; private set; }

        /// <summary>
        /// Subclasses read the session through Data and the source through Attention.
        /// </summary>
        public ResolvedAttention(Attention att, ISessionData session)
        {
            this.att = att;
            Data = session;
        }

        /// <summary>
        ///     Get the duration of this attention, 0 if it's not a duration
        ///     attention.
        /// </summary>
        /// <returns>The duration.</returns>
        public virtual float GetDuration()
        {
            return 0;
        }

        /// <summary>
        ///     Gets the Focus word (as a string) if this AttentionType describes word-level activity.
        ///     For optimization purposes, you don't want to do this while the session is playing.
        /// </summary>
        /// <returns></returns>
        public string GetFocusWord()
        {
            int? index = GetFocusWordIndex();
            // Returns null and logs a warning when there is no focus index or the layout at the
            // start time has no word at that index.
            if (index.HasValue && Data.GetBookLayout(GetStartTime()).GetWord((int)index) != null)
            {
                return Data.GetBookLayout(GetStartTime()).GetWord((int)index).Word;
            }
            else
            {
                Debug.LogWarningFormat("Unable to GetFocusWord for Att={0} which points at WordIndex={1}",
                                        this.Attention.Id, index);
                return null;
            }

        }

        /// <summary>
        ///     Given it's start time, what is the previous PageIndex this attention
        ///     was on?
        /// </summary>
        /// <returns>The page index.</returns>
        public int GetPageIndex()
        {
            // Page index taken from the session's previous page change relative to the start time.
            return Data.GetPreviousPageChange(GetStartTime()).GetValueInt();
        }

        public float GetNormalizedStartTime()
        {
            // Start time as a fraction of the session length: 30 s in a 120 s session gives 0.25.
            // A zero length gives infinity or NaN, because this is float division.
            return GetStartTime() / Data.LengthSeconds;
        }

        /// <summary>
        /// Calls GetFocusWord, which does layout lookups and logs a warning when the word cannot be
        /// resolved.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: attType={1}, start={2}, focusWordIdx={3}, focusWord={4}, page={5}",
                                 this.GetType().Name, Attention.TypeId, GetStartTime(), GetFocusWordIndex(), GetFocusWord(),
                                 GetPageIndex());
        }
    }
}
