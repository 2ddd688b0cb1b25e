// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
using System;

namespace Tobii.StreamEngine
{
	public delegate void tobii_output_frequency_receiver_t(float output_frequency, IntPtr user_data);
}
