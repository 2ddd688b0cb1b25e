/*
 * A day, month and year picker built from three dropdowns whose entries carry integer tags. Start
 * fills default options once and hooks the dropdown listeners. Every setter calls Start first, so
 * a date can be set right after creation, before Unity runs Start. A change of month or year
 * rebuilds the day list for that month and clamps the selected day. Every user change raises
 * OnDateChanged with the full date.
 */
using System;
using System.Globalization;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

using Zenject;

using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;
using SytaRen.Extensions;
using SytaRen.Services;

namespace SytaRen
{
    public class DateSelector : MonoBehaviour
    {
        public class OnDateChangedEvent : UnityEvent<DateTime> { }

        private const int DEFAULT_YEAR_START = 2017;

        [Inject] public Configuration Configuration { private get; set; }

        [SerializeField] TMP_Text label = null;
        [SerializeField] TMP_Dropdown ddDay = null;
        [SerializeField] TMP_Dropdown ddMonth = null;
        [SerializeField] TMP_Dropdown ddYear = null;

        bool started = false;
        bool hasSetOptions = false;

        public OnDateChangedEvent OnDateChanged { get; } = new OnDateChangedEvent();

        private void Start()
        {
            // Guarded so the setters' calls and Unity's own call set up options and listeners only
            // once.
            if (!started)
            {
                started = true;

                if (!hasSetOptions)
                {
                    // Skipped when SetYearRange was called earlier; the default range runs from
                    // 2017 to next year.
                    SetYearRange(DEFAULT_YEAR_START, DateTime.Now.Year + 1);

                    // Sizes the day list for the first month entry.
                    OnMonthChanged(0);
                    hasSetOptions = true;
                }

                ddDay.onValueChanged.AddListener(OnDayChanged);
                // A month change rebuilds the day list before listeners hear of it.
                ddMonth.onValueChanged.AddListener(month => { OnMonthChanged(month); NotifyListeners(); });
                ddYear.onValueChanged.AddListener(OnYearChanged);

            }
        }

        private void Update()
        {

        }

        public void SetYearRange(int yearMin, int yearMax)
        {
            ddYear.SetOptions(PrimitiveUtils.Range(yearMin, yearMax), i => i.ToString());
            ddMonth.SetOptions(PrimitiveUtils.Range(1, 12), MonthToString);
            // The day list starts as Range(1, 28), which fits every month, until OnMonthChanged
            // resizes it.
            ddDay.SetOptions(PrimitiveUtils.Range(1, 28), i => i.ToString());

            hasSetOptions = true;
        }

        public void SetLabel(string text)
        {
            label.SetTextSafe(text);
        }

        public DateTime GetDate()
        {
            // Built from the selected tags; the day list is kept within the month's length.
            return new DateTime(GetYear(), GetMonth(), GetDay());
        }

        public void SetDate(int day, int month, int year)
        {
            // Year and month are set before day because the valid days depend on both.
            SetYear(year);
            SetMonth(month);
            SetDay(day);
        }

        public void SetDate(DateTime date)
        {
            SetDate(date.Day, date.Month, date.Year);
        }

        public int GetDay()
        {
            return (int)ddDay.GetTag();
        }

        public void SetDay(int day)
        {
            Start();
            ddDay.SetValueByTag(day);
        }

        public int GetMonth()
        {
            return (int)ddMonth.GetTag();
        }

        public void SetMonth(int month)
        {
            Start();
            ddMonth.SetValueByTag(month);
        }

        public int GetYear()
        {
            return (int)ddYear.GetTag();
        }

        public void SetYear(int year)
        {
            Start();
            ddYear.SetValueByTag(year);
        }

        private void OnDayChanged(int day)
        {
            NotifyListeners();
        }

        private void OnMonthChanged(int month)
        {
            // month is the zero-based dropdown index, so month + 1 is the calendar month. Example:
            // with day 31 in March, switching to April (index 3) gives DaysInMonth 30, so the list
            // gets 30 entries and the day becomes 30.
            var day = GetDay();
            var daysInMonth = DateTime.DaysInMonth(GetYear(), month + 1);
            ddDay.SetOptions(PrimitiveUtils.Range(1, daysInMonth), i => i.ToString());
            SetDay(daysInMonth < day ? daysInMonth : day);
        }

        private void OnYearChanged(int year)
        {
            // Runs again for the current month, so February gains or loses its 29th day with leap
            // years.
            OnMonthChanged(ddMonth.value);
            NotifyListeners();
        }

        private void NotifyListeners()
        {
            OnDateChanged.Invoke(GetDate());
        }

        private string MonthToString(int index)
        {
            CultureInfo ci = Configuration.LANGUAGE_CULTURE;
            // index is a month number from 1 to 12; the year only completes the date, since month
            // names don't depend on it.
            return (new DateTime(DEFAULT_YEAR_START, index, 1).ToString("MMMM", ci)).ToPascalCase();
        }
    }
}
