/*
 * On start, asks Windows for the desktop work area, which is the screen minus the taskbar. It
 * resizes the Unity window to that area in windowed mode and moves the active window to the area's
 * top-left corner. If the query fails, nothing changes.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.App
{
	public class EnsureFullSizeWindowOnDesktop : MonoBehaviour
	{
		private const int SPI_GETWORKAREA = 48;

		protected void Start()
		{
			var wr = new RECT();
			bool success = SystemParametersInfo(SPI_GETWORKAREA, 0, ref wr, 0);
			if(success)
			{
				//max but without taskbar
				int width = wr.right - wr.left;
				int height = wr.bottom - wr.top;
				Screen.SetResolution(width, height, false);

				var hWin = GetActiveWindow();
				SetWindowPos(hWin, IntPtr.Zero, wr.left, wr.top, width, height, 0);
			}
		}

		[DllImport("user32.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
		public static extern bool SystemParametersInfo(int uiAction, int uiParam, ref RECT pvParam, int fWinIni);

		/// <summary>
		/// Field order must match the Win32 RECT layout, since the struct is filled by marshaling
		/// through the ref parameter.
		/// </summary>
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[DllImport("user32.dll")]
		public static extern IntPtr GetActiveWindow();

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
		int X, int Y, int cx, int cy, uint uFlags);
	}
}
