/*
 * Builds the five schedule fields of a cron line (minute, hour, day of month, month, day of week)
 * and joins them with spaces. Fields start as "*", and fluent setters overwrite one field each and
 * return the same instance for chaining.
 */
using SytaRen.Utilities.Extensions;
using System.Linq;

namespace SytaRen.Utilities.CrontTab
{
    public class Crontab
    {
        public enum Field
        {
            Minute,
            Hour,
            DayOfMonth,
            Month,
            DayOfWeek
        }

        /// <summary>
        /// Indexed by the integer value of Field, so the enum order must match the slot order set
        /// in the constructor.
        /// </summary>
        private string[] data;

        public Crontab(string min = "*", string hour = "*", string dayOfMonth = "*", string month = "*", string dayOfWeek = "*")
        {
            data = new string[5];
            data[0] = min;
            data[1] = hour;
            data[2] = dayOfMonth;
            data[3] = month;
            data[4] = dayOfWeek;
        }

        public Crontab SetValues(Field field, params int[] values)
        {
            // The values are joined with "," by BuildString into the field's text.
            data[(int)field] = values.BuildString(",");
            return this;
        }

        public Crontab SetRange(Field field, int from, int to)
        {
            // Example: SetRange(Field.DayOfWeek, 1, 5) stores "1-5". Neither bound is checked
            // against the other or against the field's allowed range.
            data[(int)field] = string.Format("{0}-{1}", from, to);
            return this;
        }

        public override string ToString()
        {
            // Each field passes through CheckNull first, so a null or empty field is printed as
            // "*".
            return data.BuildString(CheckNull, " ");
        }

        private string CheckNull(string str)
        {
            return string.IsNullOrEmpty(str) ? "*" : str;
        }
    }


        /*
         * # Example of job definition:
# .---------------- minute (0 - 59)
#  .------------- hour (0 - 23)
#  |  .---------- day of month (1 - 31)
#  |  |  .------- month (1 - 12) OR jan,feb,mar,apr ...
#  |  |  |  .---- day of week (0 - 6) (Sunday=0 or 7) OR sun,mon,tue,wed,thu,fri,sat
#  |  |  |  |
#  *  *  *  *  * user-name command to be executed
         */
}
