using System;

public class SessionSurvey
{
	public enum AnswerType
	{
		Thumbs			= 1,
		Smileys			= 2
	}

	public long Id { get; set; }
	public string QuestionKey { get; private set; }
	public AnswerType Answer { get; private set; }

	public SessionSurvey(){ }

	public SessionSurvey(long id, string question, AnswerType answerType)
	{
		Id = id;
		QuestionKey = question;
		Answer = answerType;
	}

	/// <summary>
	/// Puts the answer object into a human interpretable icon
	/// </summary>
	public string GetAnswerIcon(object answer)
	{
		// The returned index selects from GetAnswerIcons, so it must lie within that array's
		// range.
		int index = AnswerObjectToIndex(answer);
		
		return GetAnswerIcons()[index];
	}

	/// <summary>
	/// Gets an array of sprite IDs of length depending on the type of answer
	/// </summary>
	public string[] GetAnswerIcons()
	{
		switch(Answer)
		{
			case AnswerType.Thumbs:
			// Index 0 means a negative answer and index 1 a positive one, matching
			// AnswerIndexToObject, which returns true only for 1.
			return new[] {"thumbs_down_large", "thumbs_up_large"};
			case AnswerType.Smileys:
			return new[] {"Icon_Smiley_01", "Icon_Smiley_02", "Icon_Smiley_03", "Icon_Smiley_04"};

			default:
			return null;
		}
	}

	/// <summary>
	/// Converts a 0-based index of an object in a list into an object describing an answer.
	/// </summary>
	public object AnswerIndexToObject(int index)
	{
		switch(Answer)
		{
			case AnswerType.Thumbs:
			// Thumbs answers are stored as bools; Convert.ToInt32 turns them back into 0 or 1.
			return index == 1;

			case AnswerType.Smileys:
			return index;

			default:
			return null;
		}
	}

	/// <summary>
	/// Converts an object describing an answer into a 0-based index for an object in a list.
	/// </summary>
	public int AnswerObjectToIndex(object obj)
	{
		switch(Answer)
		{
			case AnswerType.Thumbs:
			return Convert.ToInt32(obj);

			case AnswerType.Smileys:
			return Convert.ToInt32(obj);

			default:
			return -1;
		}
	}

	public static SessionSurvey GenerateSurvey(long id)
	{
		switch(id)
		{
			// Survey IDs 1 and 2 are the only ones defined; any other ID returns null.
			case 1: return new SessionSurvey {Id = id, QuestionKey = "booksurvey.questions1", Answer = AnswerType.Thumbs};
			case 2: return new SessionSurvey { Id = id, QuestionKey = "booksurvey.questions2", Answer = AnswerType.Smileys };
			default: return null;
		}
	}
}
