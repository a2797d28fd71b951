/*
 * Registers a Java.Lang.Object subclass under a Java class name; its CallInit method runs the
 * Xamarin Community Toolkit XCT.Init setup.
 */
using System;
using Android.App;
using Android.Runtime;

namespace Xamarin.CommunityToolkit.Initializer
{
	[global::Android.Runtime.RegisterAttribute ("md5ab8c12f0025c833a1eb3b5a40f072c0b.XCTInitCaller", DoNotGenerateAcw=true)]
	internal sealed partial class XCTInitCaller : global::Java.Lang.Object {

		public void CallInit ()
		{
			global::Xamarin.CommunityToolkit.Helpers.XCT.Init ();
		}
	}
}
