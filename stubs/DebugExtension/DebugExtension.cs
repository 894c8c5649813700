// Stand-in for the debug-drawing asset's DebugExtension: nothing is drawn.
using UnityEngine;

public static class DebugExtension
{
    public static void DrawArrow(Vector3 position, Vector3 direction, Color color) { }

    public static void DrawPoint(Vector3 position, Color color, float scale) { }

    public static void DrawCylinder(Vector3 start, Vector3 end, Color color, float radius) { }
}
