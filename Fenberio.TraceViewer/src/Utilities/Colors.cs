/*
 * Holds one shared white background color as a System.Drawing value.
 */
using System.Drawing;

namespace Fenberio.TraceViewer.Utilities
{
	static class Colors
	{
		public static readonly Color Background = Color.FromArgb(255, 255, 255);
	}
}
