// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
namespace Tobii.StreamEngine
{
	public enum tobii_enabled_eye_t
	{
		TOBII_ENABLED_EYE_LEFT,
		TOBII_ENABLED_EYE_RIGHT,
		TOBII_ENABLED_EYE_BOTH
	}
}
