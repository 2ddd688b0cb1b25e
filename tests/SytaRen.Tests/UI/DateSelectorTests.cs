/*
 * Checks that DateSelector keeps the day valid as the year or month changes, under a configuration
 * whose culture is da-DK. Its three private dropdown fields are filled through reflection with
 * bare dropdowns, and every date it reports through OnDateChanged is collected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using SytaRen.Services;
using TMPro;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.UI
{
    [Collection("EngineLoop")]
    public class DateSelectorTests
    {
        private class DanishConfiguration : Configuration
        {
            /// <summary>
            /// The culture decides the month names, which the test reads back from the month list.
            /// </summary>
            public override CultureInfo LANGUAGE_CULTURE => CultureInfo.GetCultureInfo("da-DK");
        }

        /// <summary>
        /// The field is looked up by name among private instance fields. A wrong name makes
        /// GetField return null, and the SetValue call then throws.
        /// </summary>
        private static TMP_Dropdown Dropdown(DateSelector selector, string field)
        {
            var dropdown = new GameObject(field).AddComponent<TMP_Dropdown>();
            typeof(DateSelector).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(selector, dropdown);
            return dropdown;
        }

        [Fact]
        public void TheDayIsKeptInsideTheMonthWhenTheYearChanges()
        {
            EngineLoop.Reset();
            var selector = new GameObject("date").AddComponent<DateSelector>();
            selector.Configuration = new DanishConfiguration();
            Dropdown(selector, "ddDay");
            var months = Dropdown(selector, "ddMonth");
            Dropdown(selector, "ddYear");
            var dates = new List<DateTime>();
            selector.OnDateChanged.AddListener(dates.Add);

            // 29 February 2020 exists because 2020 is a leap year. Month option index 1 is the
            // second month.
            selector.SetDate(29, 2, 2020);
            Assert.Equal(new DateTime(2020, 2, 29), selector.GetDate());
            Assert.Equal("Februar", months.options[1].text);

            // 2021 has no 29 February: the day falls back to the month's last day.
            selector.SetYear(2021);
            Assert.Equal(new DateTime(2021, 2, 28), selector.GetDate());
            Assert.Equal(new DateTime(2021, 2, 28), dates[dates.Count - 1]);

            // A month change clamps the day as well: 31 March becomes 30 April.
            selector.SetDate(31, 3, 2021);
            selector.SetMonth(4);
            Assert.Equal(new DateTime(2021, 4, 30), selector.GetDate());

            // A month change that keeps the day is told to the listeners too.
            selector.SetMonth(5);
            Assert.Equal(new DateTime(2021, 5, 30), dates[dates.Count - 1]);
        }
    }
}
