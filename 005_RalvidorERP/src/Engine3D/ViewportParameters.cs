/*
 * Holds the window size, full-screen and vertical-sync flags, the host control handle and the
 * background colour for a viewport.
 */
using System;
using SlimDX;

namespace Engine3D
{
	public struct ViewportParameters
	{
		public int WindowHeight;
		public int WindowWidth;
		public bool FullScreen;
		public bool VerticalSync;
		public IntPtr ControlHandle;
		public Color4 BackColor;
	}
}
