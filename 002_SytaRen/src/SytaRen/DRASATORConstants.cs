using SytaRen.Extensions;
using UnityEngine;

namespace SytaRen
{
    public static class DRASATORConstants
    {
        #region Helper functions

        /// <summary>
        /// Takes 0–255 channel values, e.g. GetColor(255, 100, 0) gives roughly (1, 0.392, 0, 1).
        /// Values outside that range are not clamped.
        /// </summary>
        public static Color GetColor(int r, int g, int b, int a = 255)
        {
            return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        }

        #endregion

        #region Animation Constants

        public static readonly float TIME_ANIMATE_SCROLL_TABLE = 0.8f;

        // plot reading speed
        public static readonly float PLOT_HOVER_FADE_TIME = 0.5f;
        public static readonly float PLOT_HOVER_DOT_ANIMATE = 1f;
        public static readonly float PLOT_HOVER_FADE_FRACTION = 0.33f;

        #endregion

        #region Color Constants

        /// <summary>
        /// Primary background color for non-book portions of the app. Primary for reading profile page, inactive book words, plotting area, replay words, dialog boxes, reports, profiles.
        /// It is prominent in many of the screens and is the primary color for bold/bigger fonts text.
        /// </summary>
        public static readonly Color COLOR_GRAY_READING_FUTURE = GetColor(244, 244, 244);

        /// <summary>
        /// Color for subtle background areas (top bar of reading page, notes box, premium box, mission status area, help overlay, word boxes in replay, visualization buttons and tooltip,
        /// dividing sepearator line inside table based reports, alternating row colors in list/table reports, patients with recent drops area)
        /// </summary>
        public static readonly Color COLOR_GRAY_READING_PROFILE = GetColor(238, 238, 238);

        /// <summary>
        /// Color for Book Words content and most drasator ui-elements like buttons, texts etc
        /// </summary>
        public static readonly Color COLOR_GRAY_BOOK_WORD = GetColor(70,76,74);

        /// <summary>
        /// Color for Replay Status Text etc
        /// </summary>
        public static readonly Color COLOR_BACKGROUND_HELP = COLOR_GRAY_READING_PROFILE;

        /// <summary>
        /// Secondary button style hover color, selected state. Books reading time counter.
        /// </summary>
        public static readonly Color COLOR_GOLDEN = GetColor(175, 162, 117);

        /// <summary>
        /// Optional color for highlighting
        /// </summary>
        public static readonly Color COLOR_BLUE_HIGHLIGHT = GetColor(0, 155, 255);

        /// <summary>
        /// Color for Number in circle on last page, Book Tutorial - Position Word Numbers, Tutorial Video Description Text
        /// </summary>
        public static readonly Color COLOR_CIRCLENUMBER = GetColor(67, 85, 85);

        /// <summary>
        /// Color for notes edit area, calibration color, premium text, notes highlighting, tutorial video text, inactive profile button, child name/birth date, 
        /// level selection, question mark, settings, uninactive books, white block of text in pdf's, 
        /// </summary>
        public static readonly Color COLOR_GRAY_TEXT = GetColor(169, 204, 206);

        /// <summary>
        /// Color for dimming the background area when a dialog is being displayed behind a gray semi transparent background. Text bg until scrolled down, loading bg, video bg, help overlay bg.
        /// </summary>
        public static readonly Color COLOR_GRAY_BGLOADING = GetColor(80, 80, 80);

        /// <summary>
        /// Color for value text, target wpm/ready to read, plotting area background, settings area, camera diode, etc.
        /// </summary>
        public static readonly Color COLOR_GRAY_SYLLABLE = GetColor(153, 191, 191);

        /// <summary>
        /// Color to signal recognizable letters on syllables (deprecated)
        /// </summary>
        public static readonly Color COLOR_LETTER_CONSONANT = GetColor(27, 117, 187);

        /// <summary>
        /// Color to signal recognizable letters on syllables
        /// </summary>
        public static readonly Color COLOR_LETTER_VOWEL = GetColor(190, 30, 45);

        /// <summary>
        /// Color for Dialog Box Button Text
        /// </summary>
        public static readonly Color COLOR_GRAY_DIALOG_DEFAULT = COLOR_GRAY_SYLLABLE;
        /// <summary>
        /// Aliases copy the colour when the class initializes, so they must be declared after their
        /// source fields. A later source would still be default black when read.
        /// </summary>
        public static readonly Color COLOR_GRAY_DIALOG_HOVER = COLOR_GRAY_TEXT;

        /// <summary>
        /// Color of the Quality caption text in calibration
        /// </summary>
        public static readonly Color COLOR_GRAY_CALIBRATION_QUALITY = COLOR_GRAY_SYLLABLE;

        /// <summary>
        /// Color for Button Plotting Dot, Slider Text, Button Text select/mouseOver
        /// </summary>
        public static readonly Color COLOR_GRAY_PLOT_ARROW = COLOR_GRAY_BGLOADING;

        /// <summary>
        /// Color for setting menus, media option menus, report menus 
        /// </summary>
        public static readonly Color COLOR_MENU_ITEM_DEFAULT = COLOR_GRAY_SYLLABLE;
        public static readonly Color COLOR_MENU_ITEM_HOVER = COLOR_GRAY_TEXT;

        public static readonly Color COLOR_PLOT_TITLE = GetColor(71, 89, 89);
        public static readonly Color COLOR_PLOT_TIMESTAMP = COLOR_GRAY_SYLLABLE;
        public static readonly Color COLOR_PLOT_SEEN_WPM = GetColor(175, 148, 91);
        public static readonly Color COLOR_PLOT_PRESENTED_WPM = GetColor(135, 163, 165);

        /// <summary>
        /// Color of profile number in report sidebar
        /// </summary>
        public static readonly Color COLOR_PROFILE_NUMBER = GetColor(122, 153, 153);

        /// <summary>
        /// Color of cursor dot in replay
        /// </summary>
        public static readonly Color COLOR_RED_REPLAY_FOCUS = Color.red;

        /// <summary>
        /// Color of average/target replay cursor dots
        /// </summary>
        public static readonly Color COLOR_GRAY_REPLAY_SECONDARY = Color.grey;

        /// <summary>
        /// Color for hidden report rows/cells
        /// </summary>
        public static readonly Color COLOR_REPORT_HIDDEN = GetColor(204, 204, 204);

        /// <summary>
        /// Color for improvements etc
        /// </summary>
        public static readonly Color COLOR_REPORT_UNHIDDEN = COLOR_PROFILE_NUMBER;

        /// <summary>
        /// Help Overlay Color
        /// </summary>
        public static readonly Color COLOR_UI_HELP = GetColor(255, 100, 0);

        /// <summary>
        /// Color of text and borders in tables
        /// </summary>
        public static readonly Color COLOR_TABLE_CELL = GetColor(76, 82, 80);

        // Survey colors
        public static readonly Color TINT_SURVEY_DISABLED = GetColor(82, 102, 101);
        public static readonly Color TINT_SURVEY_ENABLED = GetColor(209, 232, 230);

        // Report tab colors
        public static readonly Color COLOR_REPORT_TEXT_ENABLED = COLOR_PLOT_TITLE;
        /// <summary>
        /// Derived from COLOR_GRAY_TEXT with alpha set to 0.5, so it follows any change to that
        /// colour.
        /// </summary>
        public static readonly Color COLOR_REPORT_TEXT_DISABLED = COLOR_GRAY_TEXT.WithAlpha(.5f);

        #endregion

        #region Text Constants

        public static readonly string STAR_ON_CODE = "<sprite=\"stars\" index=0>";

        public static readonly string STAR_OFF_CODE = "<sprite=\"stars\" index=1>";

        public static readonly string CHECK_ON_CODE = "<sprite=\"btn_lastpage_check_default\" index=0>";

        // Format strings for timestamps
        public static readonly string TIMESTAMP_FORMAT_LOCALTIME = "f";
        public static readonly string TIMESTAMP_FORMAT_MONTHDAY = "m";
        /// <summary>
        /// Both placeholders use argument 0, so a single DateTime gives month-day followed by a
        /// two-digit year.
        /// </summary>
        public static readonly string TIMESTAMP_FORMAT_MONTHDAYYEAR = "{0:m} {0:yy}";
        public static readonly string TIMESTAMP_FORMAT_MONTHDAY_SHORT = "dd. MMM";
        public static readonly string TIMESTAMP_FORMAT_MONTHDAYYEAR_SHORT = "dd. MMM yy";
        public static readonly string TIMESTAMP_FORMAT_MILLIS = "HH:mm:ss fff";

        /// <summary>
        /// Arguments 2 and 3 are colour values for TextMeshPro rich-text tags, and 0 and 1 are the
        /// two lines of text.
        /// </summary>
        public static readonly string SESSION_TITLE_FORMAT = "<color={2}>{0}</color>\n" + "<color={3}>{1}</color>";

        public static readonly string MISREAD_COUNT_FORMAT = "<color={2}>{0}</color> ({1})";

        public static readonly string SESSIONS_NOW_FORMAT = "{0} <sprite=\"arrow_dark_right\" index=0>";

        /// <summary>
        /// Argument 3 is appended directly after the note text, with no separator.
        /// </summary>
        public static readonly string ATTENTION_NOTE_FORMAT = "<color={2}><b>{0}</b>:</color> {1}{3}";

        #endregion
    }
}
