/*
 * Covers small helpers through their return values only: Crontab schedule strings, Arguments
 * command-line lookups, PublisherSettings rules per publisher, and FileUtils path helpers. No test
 * shares state with another.
 */
using System;
using SytaRen.Utilities;
using SytaRen.Utilities.CrontTab;
using SytaRen.Utilities.Ejrbook;
using Xunit;

namespace SytaRen.Tests.Utilities
{
    public class UtilitiesTests
    {
        [Fact]
        public void CrontabBuildsFiveFieldsAndPrintsEmptyOnesAsStar()
        {
            // Fields print in the order minute, hour, day of month, month, day of week. Listed
            // values join with commas, a range joins with a dash, and unset or null fields print
            // "*": 30, then 6,18, then * *, then 1-5.
            var tab = new Crontab(min: "30", dayOfMonth: null)
                .SetValues(Crontab.Field.Hour, 6, 18)
                .SetRange(Crontab.Field.DayOfWeek, 1, 5);

            Assert.Equal("30 6,18 * * 1-5", tab.ToString());
        }

        [Fact]
        public void ArgumentsFindFlagsAndValues()
        {
            // "-book" appears twice, and GetIntAfter takes the 12 after the first. "-size" is the
            // last entry and has nothing after it. Index 8 lies past the eight entries.
            var args = new Arguments(new[] { "-book", "12", "-ids", "1,2,3", "-debug", "-book", "99", "-size" });

            Assert.True(args.HasAny("-x", "-debug"));
            // Names match with the dash included, so "debug" without it is not found.
            Assert.False(args.Has("debug"));
            Assert.Equal(12, args.GetIntAfter("-book"));
            Assert.Equal(new[] { 1, 2, 3 }, args.GetIntsAfter("-ids"));
            // An absent flag gives an empty array, not null.
            Assert.Equal(new long[0], args.GetLongsAfter("-missing"));
            Assert.Null(args.GetAfter("-size"));
            Assert.Null(args[8]);
        }

        [Fact]
        public void ArgumentValuesThatDoNotParse()
        {
            var args = new Arguments(new[] { "-n", "x", "-ids", "1,,2" });

            // A single value that doesn't parse gives null, while an empty item inside a comma
            // list throws.
            Assert.Null(args.GetIntAfter("-n"));
            Assert.Throws<FormatException>(() => args.GetIntsAfter("-ids"));
        }

        [Fact]
        public void PublisherSettingsGiveEachPublishersRules()
        {
            // The lookup ignores case ("GYLDENDAL" returns the same instance), and an unknown name
            // gives null.
            var gyldendal = PublisherSettings.GetSettings("Gyldendal");
            var tellerup = PublisherSettings.GetSettings("tellerup.dk");

            Assert.True(gyldendal.IsHeaderClass("x Rubrik-1"));
            Assert.True(gyldendal.IsTextClass("brød_tekst"));
            Assert.False(gyldendal.IsTextClass("note"));
            // Gyldendal counts even the cover file as a chapter, while tellerup excludes it.
            Assert.True(gyldendal.IsRealChapter("cover.xhtml"));
            Assert.True(tellerup.IsRealChapter("chapter12.xhtml"));
            Assert.False(tellerup.IsRealChapter("cover.xhtml"));
            Assert.True(tellerup.IsTextClass("anything"));
            Assert.False(tellerup.IsBoldClass("bold"));
            Assert.Same(gyldendal, PublisherSettings.GetSettings("GYLDENDAL"));
            Assert.Null(PublisherSettings.GetSettings("Unknown Press"));
        }

        [Fact]
        public void FileUtilsWorkOnPaths()
        {
            Assert.Equal("b/c d.txt", global::SytaRen.Utilities.FileUtils.GetRelativePath("/a/b/c d.txt", "/a"));
            // Only the last extension is removed.
            Assert.Equal("/a/b/c.tar", global::SytaRen.Utilities.FileUtils.GetPathWithoutExtension("/a/b/c.tar.gz"));
            // The number is raised past the highest existing one, so page9 and page10 give page11.
            // A name without a number gets 1, and a null list leaves the name unchanged.
            Assert.Equal("page11.txt", global::SytaRen.Utilities.FileUtils.GetNextFilename("page9.txt", new[] { "page9.txt", "page10.txt" }));
            Assert.Equal("notes1.txt", global::SytaRen.Utilities.FileUtils.GetNextFilename("notes.txt", new[] { "notes.txt" }));
            Assert.Equal("new.txt", global::SytaRen.Utilities.FileUtils.GetNextFilename("new.txt", null));
        }
    }
}
