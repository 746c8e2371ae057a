// Stand-in for Android.Runtime.ResourceIdManager (Mono.Android, which exists only on a phone):
// the head's generated Resource class calls it so that the resource ids of the libraries it uses
// are brought up to date with the app's.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// No library here carries Android resources, so there are no ids to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
