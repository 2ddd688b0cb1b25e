namespace SytaRen.TransferModel.Mask
{
	/// <summary>
	/// Whether a masked entry is sent, and whether the rule reaches its children.
	/// </summary>
	public enum TransferMaskRule
	{
		Exclude = 0,
		Include = 1,
		IncludeRecursive = 2
	}
}
