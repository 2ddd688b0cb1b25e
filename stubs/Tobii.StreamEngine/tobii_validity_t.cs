// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public enum tobii_validity_t
	{
		TOBII_VALIDITY_INVALID = 0,
		TOBII_VALIDITY_VALID = 1
	}
}
