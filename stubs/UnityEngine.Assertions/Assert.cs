// Stand-in for UnityEngine.Assertions: the game names the namespace but calls nothing in it.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
