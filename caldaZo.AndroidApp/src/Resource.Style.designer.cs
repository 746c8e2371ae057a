#pragma warning disable 1591

#region Designer generated code

using Android.Runtime;

namespace caldaZo.AndroidApp
{
	public partial class Resource
	{
		
		public partial class Style
		{
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}

#endregion
#pragma warning restore 1591
