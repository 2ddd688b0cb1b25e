/*
 * Checks how words are classed by type: a list type read from a text file under the resources
 * root, and calculated types that match spelling patterns such as consonant clusters and double
 * consonants. The list test points Resources.RootPath at a new temporary folder and puts the old
 * root back in finally, so later tests in the shared EngineLoop collection see the usual root.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.Books
{
    [Collection("EngineLoop")]
    public class WordTypeTests
    {
        [Fact]
        public void WordTypeUtils_LoadsAListWordTypeFromResources()
        {
            // A GUID in the folder name keeps each run's folder separate, so no earlier
            // fruitnames.txt can be picked up.
            string root = Path.Combine(Path.GetTempPath(), "sytaren-resources-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "WordTypes"));
            // The asserts below show that lookup ignores case and trailing punctuation: "apple,"
            // and "PEAR" both match the listed words.
            File.WriteAllText(Path.Combine(root, "WordTypes", "fruitnames.txt"), "Apple\npear\n\nplum-tree\n");
            string oldRoot = Resources.RootPath;
            Resources.RootPath = root;
            try
            {
                IWordType fruit = WordTypeUtils.Get("fruitnames");

                Assert.Equal("fruitnames", fruit.GetName());
                Assert.True(fruit.ContainsWord("apple,"));
                Assert.True(fruit.ContainsWord("PEAR"));
                Assert.True(fruit.ContainsWord("plum-tree."));
                Assert.False(fruit.ContainsWord("fox"));
                // Asking again by the same name returns the same object, so a loaded type is
                // cached.
                Assert.Same(fruit, WordTypeUtils.Get("fruitnames"));
            }
            finally
            {
                Resources.RootPath = oldRoot;
            }
        }

        [Fact]
        public void WordTypeUtils_FallsBackToTheCalculatedClusterTypeThatSkipsVowelRuns()
        {
            // "strong" opens with the cluster "str", while "beautiful" has only single consonants
            // between vowel runs such as "eau", so it is not matched.
            IWordType cluster = WordTypeUtils.Get("wordtype.consonantcluster");

            Assert.True(cluster.ContainsWord("strong"));
            Assert.False(cluster.ContainsWord("beautiful"));
        }

        [Theory]
        [InlineData("wordtype.startmulticonsonant", "Strong", true)]
        [InlineData("wordtype.startmulticonsonant", "apple", false)]
        [InlineData("wordtype.doubleconsonant", "Letter,", true)]
        [InlineData("wordtype.doubleconsonant", "book", false)]
        [InlineData("wordtype.consonantcluster", "strong", true)]
        [InlineData("wordtype.consonantcluster", "letter", false)]
        public void CalcWordType_FindsSpellingPatterns(string type, string word, bool contained)
        {
            Assert.Equal(contained, CalcWordType.Get(type).ContainsWord(word));
        }
    }
}
