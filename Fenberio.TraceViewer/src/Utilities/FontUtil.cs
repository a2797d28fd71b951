/*
 * Loads a SkiaSharp typeface from a font embedded in this assembly under the Resources.Fonts
 * resource prefix.
 */
using SkiaSharp;
using System.Reflection;

namespace Fenberio.TraceViewer.Utilities
{
	public static class FontUtil
	{
		public static SKTypeface GetTypeface(string fullFontName)
		{

			var assembly = Assembly.GetExecutingAssembly();

			var m = assembly.GetManifestResourceStream("Fenberio.TraceViewer.Resources.Fonts." + fullFontName);

			// Returns null when no embedded resource has that full name.
			if (m == null)
			{
				return null;
			}

			return SKTypeface.FromStream(m);
		}
	}
}
