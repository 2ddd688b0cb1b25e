// Stand-in for the Tobii Stream Engine eye tracker library (plain, headless): a machine with no eye tracker attached.
// The API context can be created and its clock read; the device list is empty, every call on a device answers
// TOBII_ERROR_CONNECTION_FAILED, and the licence calls always refuse with TOBII_ERROR_INSUFFICIENT_LICENSE.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Tobii.StreamEngine
{
	public static class Interop
	{
		public enum tobii_field_of_use_t
		{
			TOBII_FIELD_OF_USE_INTERACTIVE = 1,
			TOBII_FIELD_OF_USE_ANALYTICAL = 2
		}

		private const tobii_error_t NO_DEVICE = tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
		private const tobii_error_t NO_LICENSE = tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE;

		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static long nextContext = 1;

		#region API context

		public static tobii_error_t tobii_api_create(out IntPtr apiContext, tobii_custom_log_t logger)
		{
			apiContext = new IntPtr(System.Threading.Interlocked.Increment(ref nextContext));
			return tobii_error_t.TOBII_ERROR_NO_ERROR;
		}

		public static tobii_error_t tobii_api_destroy(IntPtr apiContext)
		{
			return apiContext == IntPtr.Zero ? tobii_error_t.TOBII_ERROR_INVALID_PARAMETER : tobii_error_t.TOBII_ERROR_NO_ERROR;
		}

		/// <summary>
		/// Always an empty list, whereas the real library lists the URLs of the trackers attached
		/// to the machine.
		/// </summary>
		public static tobii_error_t tobii_enumerate_local_device_urls(IntPtr apiContext, out List<string> urls)
		{
			// No eye tracker is attached.
			urls = new List<string>();
			return tobii_error_t.TOBII_ERROR_NO_ERROR;
		}

		public static tobii_error_t tobii_system_clock(IntPtr apiContext, out long timeStampUs)
		{
			timeStampUs = clock.ElapsedTicks * 1000000L / Stopwatch.Frequency;
			return tobii_error_t.TOBII_ERROR_NO_ERROR;
		}

		/// <summary>
		/// Any non-empty data gives no error but no points, whereas the real library parses the
		/// calibration data into its points; null or empty data gives
		/// TOBII_ERROR_INVALID_PARAMETER.
		/// </summary>
		public static tobii_error_t tobii_calibration_parse(IntPtr apiContext, byte[] data, out List<tobii_calibration_point_data_t> points)
		{
			points = new List<tobii_calibration_point_data_t>();
			return data == null || data.Length == 0 ? tobii_error_t.TOBII_ERROR_INVALID_PARAMETER : tobii_error_t.TOBII_ERROR_NO_ERROR;
		}

		#endregion

		#region Device and licence

		/// <summary>
		/// No device is opened. Every given key is reported invalid, the context stays IntPtr.Zero
		/// and TOBII_ERROR_INSUFFICIENT_LICENSE comes back whatever the url, whereas the real
		/// library opens the device at the url.
		/// </summary>
		public static tobii_error_t tobii_device_create_ex(IntPtr apiContext, string url, tobii_field_of_use_t fieldOfUse, string[] licenseKeys,
			List<tobii_license_validation_result_t> licenseResults, out IntPtr deviceContext)
		{
			deviceContext = IntPtr.Zero;
			if(licenseKeys != null && licenseResults != null)
			{
				foreach(var _ in licenseKeys)
					licenseResults.Add(tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_INVALID);
			}
			return NO_LICENSE;
		}

		public static tobii_error_t tobii_license_key_store(IntPtr deviceContext, byte[] key)
		{
			return NO_LICENSE;
		}

		public static tobii_error_t tobii_device_destroy(IntPtr deviceContext)
		{
			return tobii_error_t.TOBII_ERROR_NO_ERROR;
		}

		public static tobii_error_t tobii_get_device_info(IntPtr deviceContext, out tobii_device_info_t info)
		{
			info = new tobii_device_info_t();
			return NO_DEVICE;
		}

		public static tobii_error_t tobii_device_reconnect(IntPtr deviceContext) => NO_DEVICE;

		public static tobii_error_t tobii_wait_for_callbacks(IntPtr[] deviceContexts) => NO_DEVICE;

		public static tobii_error_t tobii_device_process_callbacks(IntPtr deviceContext) => NO_DEVICE;

		#endregion

		#region Output and subscriptions

		public static tobii_error_t tobii_enumerate_output_frequencies(IntPtr deviceContext, tobii_output_frequency_receiver_t receiver) => NO_DEVICE;

		public static tobii_error_t tobii_set_output_frequency(IntPtr deviceContext, float frequency) => NO_DEVICE;

		public static tobii_error_t tobii_gaze_data_subscribe(IntPtr deviceContext, tobii_gaze_data_callback_t callback) => NO_DEVICE;

		public static tobii_error_t tobii_gaze_data_unsubscribe(IntPtr deviceContext) => NO_DEVICE;

		public static tobii_error_t tobii_user_position_guide_subscribe(IntPtr deviceContext, tobii_user_position_guide_callback_t callback) => NO_DEVICE;

		public static tobii_error_t tobii_user_position_guide_unsubscribe(IntPtr deviceContext) => NO_DEVICE;

		#endregion

		#region Clocks and display area

		public static tobii_error_t tobii_update_timesync(IntPtr deviceContext) => NO_DEVICE;

		public static tobii_error_t tobii_timesync(IntPtr deviceContext, ref tobii_timesync_data_t data) => NO_DEVICE;

		public static tobii_error_t tobii_set_display_area(IntPtr deviceContext, ref tobii_display_area_t displayArea) => NO_DEVICE;

		public static tobii_error_t tobii_get_display_area(IntPtr deviceContext, ref tobii_display_area_t displayArea) => NO_DEVICE;

		public static tobii_error_t tobii_get_geometry_mounting(IntPtr deviceContext, out tobii_geometry_mounting_t geometry)
		{
			geometry = new tobii_geometry_mounting_t();
			return NO_DEVICE;
		}

		public static tobii_error_t tobii_calculate_display_area_basic(IntPtr deviceContext, float widthMm, float heightMm, float offsetMm,
			ref tobii_geometry_mounting_t geometry, out tobii_display_area_t displayArea)
		{
			displayArea = new tobii_display_area_t();
			return NO_DEVICE;
		}

		#endregion

		#region Calibration

		public static tobii_error_t tobii_calibration_start(IntPtr deviceContext, tobii_enabled_eye_t enabledEye) => NO_DEVICE;

		public static tobii_error_t tobii_calibration_collect_data_2d(IntPtr deviceContext, float x, float y) => NO_DEVICE;

		public static tobii_error_t tobii_calibration_discard_data_2d(IntPtr deviceContext, float x, float y) => NO_DEVICE;

		public static tobii_error_t tobii_calibration_compute_and_apply(IntPtr deviceContext) => NO_DEVICE;

		public static tobii_error_t tobii_calibration_retrieve(IntPtr deviceContext, out byte[] data)
		{
			data = new byte[0];
			return NO_DEVICE;
		}

		public static tobii_error_t tobii_calibration_stop(IntPtr deviceContext) => NO_DEVICE;

		#endregion
	}
}
