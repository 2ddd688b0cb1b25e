// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	/// <summary>Optional log sink for tobii_api_create; the callers pass null.</summary>
	public class tobii_custom_log_t
	{
	}
}
