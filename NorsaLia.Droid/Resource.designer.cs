#pragma warning disable 1591

namespace NorsaLia.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "13.1.99.65")]
	public partial class Resource
	{
		static Resource ()
		{
			Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}
	}
}
#pragma warning restore 1591
