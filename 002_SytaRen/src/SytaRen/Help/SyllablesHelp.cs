/*
 * Turns a word into its syllable form by asking the server for the word's syllables in the given
 * language. The result comes back through a callback: on success the syllables joined with a
 * bullet, and on failure the unchanged word after the error is logged. Either way the caller's
 * callback is invoked once per server reply.
 */
using System.Collections.Generic;
using SytaRen.Utilities.Extensions;
using SytaRen.Web;
using System.Net;
using UnityEngine;
using Zenject;

namespace SytaRen.Help
{
    /// <summary>
    /// Replaces a word from statemachine with the word split into syllables by its break symbol for rendering with textmesh.
    /// </summary>
    public class SyllablesHelp : ReadingHelp
    {
        public static byte ID = 2;
        /// <summary>
        /// Separator put between syllables in the text handed back for rendering.
        /// </summary>
        private static readonly string SYLLABLE_SPLIT_SYMBOL = "•";

        [Inject]
        public IServerAPI Server { private get; set; }

        [Inject]
        public IErrorLogger ExceptionLogger { private get; set; }
        public override SytaRen.TransferModel.Planning.ReadingHelpType GetHelpType()
        {
            return SytaRen.TransferModel.Planning.ReadingHelpType.Syllables;
        }

        public override string GetName()
        {
            return "readinghelp.syllables";
        }

        public override string GetSpriteName()
        {
            return "dwellhelp_sylabel";
        }

        /// <summary>
        /// Asynchronous: the result arrives only through the callback, routed by the server call to
        /// the success or error handler below.
        /// </summary>
        public override void TransformWord(string word, string lan, System.Action<string> callback)
        {
            Server.GetWordSyllables(word, lan,
                (r, s) => OnSyllableResponse(r, s, callback),
                (e, s) => OnSyllableError(e, s, callback, word)
            );
        }

        /// <summary>
        /// On failure the original word is still passed back, so the reader sees plain text instead
        /// of waiting for a result that never comes.
        /// </summary>
        private void OnSyllableError(SytaRen.TransferModel.Meta.RequestError error, HttpStatusCode status, System.Action<string> callback, string originalWord)
        {
            string additionalInfo = $"HttpStatus: {status}\nError: {error}\nWord: {originalWord}";
            // Logged under a fixed tag, with the HTTP status, the error and the word in the extra
            // details.
            ExceptionLogger.LogError("NoSyllablesForWord", additionalInfo, LogType.Exception, false, true);
            callback.Invoke(originalWord);
        }

        private void OnSyllableResponse(List<string> syllables, HttpStatusCode status, System.Action<string> callback)
        {
            // BuildString combines the returned syllables using the bullet separator.
            string word = syllables.BuildString(SYLLABLE_SPLIT_SYMBOL);

            callback.Invoke(word);
        }
    }
}
