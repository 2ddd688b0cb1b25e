using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SmartLocalization;
using SytaRen.Extensions;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using TMPro;
using UnityEngine;

namespace SytaRen
{
	/// <summary>
	/// The profile tab of a student: name and the sums of the student's reading sessions.
	/// </summary>
	public class GuiProfileArea : MonoBehaviour
	{
		[SerializeField] TMP_Text labelName = null;
		[SerializeField] TMP_Text labelSessions = null;
		[SerializeField] TMP_Text labelReadingTime = null;
		[SerializeField] TMP_Text labelBooks = null;
		[SerializeField] TMP_Text labelWpm = null;

		public void SetUser(User user)
		{
			labelName.SetTextSafe(user?.FullName);
		}

		/// <summary>
		/// Shows the number of sessions, the total reading time in minutes, the number of
		/// different books and the mean words per minute seen.
		/// </summary>
		public void SetSessions(IEnumerable<SessionInfo> sessions)
		{
			var list = sessions?.ToList() ?? new List<SessionInfo>();
			float minutes = list.Sum(s => s.LengthSeconds) / 60f;
			float wpm = list.Count == 0 ? 0f : list.Average(s => s.SeenWPM);
			labelSessions.SetTextSafe(LanguageManager.Instance.GetTextValueFormatted("student.profile.sessions", list.Count));
			labelReadingTime.SetTextSafe(LanguageManager.Instance.GetTextValueFormatted("student.profile.time", Mathf.RoundToInt(minutes)));
			labelBooks.SetTextSafe(LanguageManager.Instance.GetTextValueFormatted("student.profile.books", list.Select(s => s.BookId).Distinct().Count()));
			labelWpm.SetTextSafe(LanguageManager.Instance.GetTextValueFormatted("student.profile.wpm", wpm.ToString("0", CultureInfo.CurrentCulture)));
		}
	}
}
