// Stand-in for the engine's Resources: there is no asset memory to free.
namespace UnityEngine
{
    public static class Resources
    {
        public static void UnloadUnusedAssets()
        {
        }
    }
}
