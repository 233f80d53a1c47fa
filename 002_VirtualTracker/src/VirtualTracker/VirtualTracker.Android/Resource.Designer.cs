#pragma warning disable 1591

namespace VirtualTracker.Droid
{
	public partial class Resource
	{
		
		public partial class Styleable
		{

			static Styleable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Styleable()
			{
			}
		}
		
		public class Xml
		{
			
			public const int image_share_filepaths = 2131820544;
			
			public const int xamarin_essentials_fileprovider_file_paths = 2131820545;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
