using System;
using System.Runtime.InteropServices;

namespace RalsaLio
{
	/// <summary>
	/// Display power through the display driver's SETPOWERMANAGEMENT escape.
	/// </summary>
	public class Video
	{
		private const int SETPOWERMANAGEMENT = 6147;

		[DllImport("coredll.dll")]
		static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("coredll.dll")]
		static extern int ExtEscape(IntPtr hdc, int nEscape, int cbInput, byte[] lpszInData, int cbOutput, IntPtr lpszOutData);

		[DllImport("coredll.dll")]
		static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

		/// <summary>
		/// The 12 bytes are VIDEO_POWER_MANAGEMENT: Length, DPMSVersion and PowerState, each a
		/// little-endian 32-bit value.
		/// </summary>
		public static void PowerOn()
		{
			byte[] vpm = new byte[12];
			BitConverter.GetBytes(vpm.Length).CopyTo(vpm, 0);
			BitConverter.GetBytes(1).CopyTo(vpm, 4);
			BitConverter.GetBytes((uint) VideoPowerState.VideoPowerOn).CopyTo(vpm, 8);

			IntPtr hdc = GetDC(IntPtr.Zero);
			ExtEscape(hdc, SETPOWERMANAGEMENT, vpm.Length, vpm, 0, IntPtr.Zero);
			ReleaseDC(IntPtr.Zero, hdc);
		}
	}//Video
}//namespace
