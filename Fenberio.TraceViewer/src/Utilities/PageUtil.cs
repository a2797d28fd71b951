/*
 * Reports whether a popup may open: true when no popup on the Rg popup stack has a ToString
 * containing the given name.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Xamarin.Forms;

namespace Fenberio.TraceViewer.Utilities
{
	public static class PageUtil
	{
		public static bool CanPopupPageOpen(string pagePopup)
		{
			// This is a substring match on the type name, so "CustomAlertPage" also matches an
			// open CustomAlertPageMobile.
			return PopupNavigation.Instance.PopupStack.FirstOrDefault(w => w.ToString().Contains(pagePopup)) == null;
		}
	}
}
