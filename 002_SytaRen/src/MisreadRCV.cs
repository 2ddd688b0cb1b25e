using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Session;
using SytaRen.Reports;
using SytaRen.Utilities.Extensions;

public class MisreadRCV : ReportComponentView
{
	public override void SetConfig(object componentConfig)
	{
		base.SetConfig(componentConfig);

		//Not ideal, but should be quite minor

		List<string> wordProblemEvidence = GetMisreadWords();

		ReportElementView misreadElement = GetElement("word");
		// The stored element data is one string of words joined by four spaces, the same separator
		// used when writing.
		List<string> elementMisreadWords = (misreadElement.GetData() as string).Split(new[] { "    " }, StringSplitOptions.None).ToList();

		//Check if we have changed anything and are in need of updating
		if(wordProblemEvidence.SequenceEqual(elementMisreadWords)) return;
		misreadElement.SetData(wordProblemEvidence.BuildString("    "));
		NotifyDataChanged();
	}

	private List<string> GetMisreadWords()
	{
		return GetRange()
			.SessionStats
			.WordProblemEvidences
			.Select(w => w.Evidence.Count > 1 ? $"{w.Word} ({w.Evidence.Count})" : w.Word)
			.ToList();
	}
}
