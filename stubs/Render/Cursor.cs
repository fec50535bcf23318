// Stand-in for the engine's Cursor: whether the pointer is shown.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
