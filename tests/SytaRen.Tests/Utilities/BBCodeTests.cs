/*
 * Exercises the BBCode helpers on literal input. DrasatorBookUtils splits text into words and
 * bracketed tags, joins tokens back, strips the tags and groups words into sentences. BBToken
 * parses single tags and folds open and close tags into a flags value, and BBCodeUtils drops style
 * tags that add nothing.
 */
using System.Linq;
using SytaRen.Utilities.BBCode;
using SytaRen.Utilities.Ejrbook;
using Xunit;

namespace SytaRen.Tests.Utilities
{
    public class BBCodeTests
    {
        [Fact]
        public void TextBecomesTokensAndSentencesAndBack()
        {
            // Tabs, the newline and the doubled space all separate tokens, while the quoted tag
            // value keeps its inner space inside one token.
            var tokens = DrasatorBookUtils.StringToTokens("[h1]Titel[/h1] Hej  med\n\tdig. [img=\"a b\"][/img] Nej, sagde han! [page]").ToList();

            Assert.Equal(new[] { "[h1]", "Titel", "[/h1]", "Hej", "med", "dig.", "[img=\"a b\"]", "[/img]", "Nej,", "sagde", "han!", "[page]" }, tokens);
            // Joining puts one space between every pair of tokens and ends the text with a
            // newline.
            Assert.Equal("[h1] Titel [/h1] Hej med dig. [img=\"a b\"] [/img] Nej, sagde han! [page]\n", DrasatorBookUtils.TokensToString(tokens));
            Assert.Equal(new[] { "Titel", "Hej", "med", "dig.", "Nej,", "sagde", "han!" }, DrasatorBookUtils.GetTextOnly(tokens));

            // The header tags make "Titel" a sentence of its own even without punctuation; the
            // other sentences end at "." and "!".
            var sentences = DrasatorBookUtils.SeparateSentencesBBCode(tokens).Select(s => string.Join(" ", s)).ToList();
            Assert.Equal(new[] { "Titel", "Hej med dig.", "Nej, sagde han!" }, sentences);
        }

        [Fact]
        public void TagEndingInAQuoteWithoutValueIsStillATag()
        {
            // A tag holding a lone quote and no value is still dropped, so the words around it
            // join into one sentence.
            var tokens = DrasatorBookUtils.StringToTokens("Hej [a\"] med dig.");

            Assert.Equal(new[] { "Hej med dig." }, DrasatorBookUtils.SeparateSentencesBBCode(tokens).Select(s => string.Join(" ", s)));
        }

        [Fact]
        public void TokenParsesAndPrintsItsThreeForms()
        {
            var valued = BBToken.Parse("[img=\"a b\"]");
            var closing = BBToken.Parse("[/b]");

            Assert.Equal(("img", "a b", false), (valued.Name, valued.Value, valued.IsClosed));
            Assert.Equal(("b", true), (closing.Name, closing.IsClosed));
            Assert.Equal("[img=\"a b\"]", valued.ToString());
            Assert.Equal("[/b]", closing.ToString());
            Assert.Null(BBToken.Parse("[]"));
            Assert.Null(BBToken.Parse("word"));
        }

        [Fact]
        public void ApplyTokenOpensAndClosesScopesAndIgnoresUnknownNames()
        {
            // Trace: None plus b gives Bold, plus i gives Bold and Italic, closing b removes Bold,
            // and the unknown name leaves the flags unchanged, leaving Italic.
            var tokens = BBToken.ApplyToken(BBToken.Tokens.None, "b", false);
            tokens = BBToken.ApplyToken(tokens, "i", false);
            tokens = BBToken.ApplyToken(tokens, "b", true);
            tokens = BBToken.ApplyToken(tokens, "unknown", false);

            Assert.Equal(BBToken.Tokens.Italic, tokens);
        }

        [Fact]
        public void RepeatedAndEmptyStyleTagsAreRemoved()
        {
            // The second [b] repeats an open scope and [i][/i] wraps nothing, so both go; [img] is
            // kept.
            var tokens = new[] { "[b]", "[b]", "x", "[/b]", "[i]", "[/i]", "y", "[img]" };

            Assert.Equal(new[] { "[b]", "x", "[/b]", "y", "[img]" }, BBCodeUtils.RemoveDuplicateControlTokens(tokens));
        }
    }
}
