/*
 * Serializes transfer-model types with Json.NET and reads them back, pinning the exact text. Rects
 * and vectors are written as plain number arrays, and tuples and word-help keys as bracketed text.
 * Parent links must be rebuilt after loading. RoundTrip returns the copy and hands out the JSON
 * for the text checks.
 */
using System.Linq;
using Newtonsoft.Json;
using PridaVia.JsonConverters;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using Xunit;
using static SytaRen.TransferModel.Book.PageLayout;

namespace SytaRen.Tests.TransferModel
{
    public class JsonTests
    {
        private static T RoundTrip<T>(T value, out string json)
        {
            json = JsonConvert.SerializeObject(value);
            return JsonConvert.DeserializeObject<T>(json);
        }

        [Fact]
        public void RectAndVectorRoundTrip()
        {
            var rect = RoundTrip(new JsonRect(1, 2, 3.5f, 4), out string rectJson);
            var vector = RoundTrip(new JsonVector2(-1, 0.25f), out string vectorJson);

            Assert.Equal(new JsonRect(1, 2, 3.5f, 4), rect);
            Assert.Equal(new JsonVector2(-1, 0.25f), vector);
            // A rect is written as x, y, width, height and a vector as x, y, with whole values
            // still showing ".0".
            Assert.Equal("[1.0,2.0,3.5,4.0]", rectJson);
            Assert.Equal("[-1.0,0.25]", vectorJson);
        }

        [Fact]
        public void RectConverterReadsOnlyArrays()
        {
            var rect = JsonConvert.DeserializeObject<JsonRect>("[5,6,7,8]", new JsonRectConverter());

            Assert.Equal(new JsonRect(5, 6, 7, 8), rect);
            // The rect converter takes only a number array, and an object wrapping the same
            // numbers throws JsonException.
            Assert.Throws<JsonException>(() => JsonConvert.DeserializeObject<JsonRect>("{\"v\":[1,2,3,4]}", new JsonRectConverter()));
        }

        [Fact]
        public void TupleTextRoundTrips()
        {
            var tuple = new JsonTuple<int, int>(-1, 5);
            var triple = new JsonTuple3<int, string, long>(1, "a", 3);

            // The text names each type argument and then the values, each list split by "|".
            // ConvertFrom parses it back into an equal value with no context or culture.
            Assert.Equal("Tuple<System.Int32|System.Int32>(-1|5)", tuple.ToString());
            Assert.Equal(tuple, tuple.ConvertFrom(null, null, tuple.ToString()));
            Assert.Equal(triple, triple.ConvertFrom(null, null, triple.ToString()));
            Assert.Equal(tuple, RoundTrip(tuple, out _));
        }

        [Fact]
        public void PageLayoutKeysWordHelpPairsAsText()
        {
            var page = new PageLayout { TokenBounds = new JsonTuple<int, int>(3, 9), ContentType = PridaVia.Enum.SlotContentType.Buttons };
            var word = new WordMeasure("hej", "hej", 12, 4, 20, true, false, new JsonRect(1, 1, 10, 5), new System.Collections.Generic.List<float> { 3, 3, 4 });
            page.Words.Add(word);
            page.CenterWords[new WordHelpPair(12, ReadingHelpType.Syllables)] = word;

            var copy = RoundTrip(page, out string json);

            // The dictionary key is written in its text form, with the help type as its number, 2
            // for Syllables.
            Assert.Contains("\"WordHelpPair[12|2]\"", json);
            Assert.Equal("hej", copy.CenterWords[new WordHelpPair(12, ReadingHelpType.Syllables)].Word);
            Assert.Same(copy, copy.CenterWords.Values.Single().Parent);
            // After loading, each word's Parent points back at the loaded page, whether reached
            // through CenterWords or through the indexer by word index 12.
            Assert.Same(copy, copy[12].Parent);
            Assert.True(copy.ContainsToken(9));
            // TokenBounds (3, 9) includes both ends, so token 9 is on the page and token 10 is
            // not.
            Assert.False(copy.ContainsToken(10));
            // A page saved as Buttons is expected to load as ChoiceButtons.
            Assert.Equal(PridaVia.Enum.SlotContentType.ChoiceButtons, copy.ContentType);
            // Text that does not parse as a pair gives null rather than an exception.
            Assert.Null(new WordHelpPair().ConvertFrom(null, null, "WordHelpPair[x]"));
        }

        [Fact]
        public void ChoiceProgressFromChoiceValuesRoundTripsItsChoices()
        {
            var copy = RoundTrip(new ChoiceProgress(5, new[] { new MakeChoiceEventValue("door", "1") }), out _);

            Assert.Equal(5, copy.BookId);
            Assert.Equal(("door", "1"), (copy.Choices.Single().ChoiceId, copy.Choices.Single().SelectedIndex));
        }

        [Fact]
        public void SessionDataRoundTripRestoresParentLinks()
        {
            var data = SessionTests.Session(9);
            data.RawScanpath.AddLast(SessionTests.Point(0, 1));
            data.BookLayout = BookLayoutTests.MakeLayout();
            data.Info.MisreadWords[2] = "engang";

            var copy = RoundTrip(data, out string json);

            Assert.Equal(9, copy.Id);
            // Loading has to relink every scanpath point to its session and every page to its
            // layout, and the copied eye vectors must match.
            Assert.All(copy.CleanedScanpath.Concat(copy.RawScanpath), p => Assert.Same(copy, p.Parent));
            Assert.All(copy.BookLayout.data.Values, p => Assert.Same(copy.BookLayout, p.Parent));
            Assert.Equal(data.CleanedScanpath.Select(p => p.LeftEye), copy.CleanedScanpath.Select(p => p.LeftEye));
            Assert.Equal("engang", copy.BookLayout.GetWord(2).Word);
            // Word 2, marked misread, shows up on page 0, the page that holds word 2.
            Assert.Equal(new[] { 2 }, copy.GetMisread(0));
        }
    }
}
