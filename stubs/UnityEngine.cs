// Stand-in of the game's engine types (UnityEngine): plain values, no drawing.
namespace UnityEngine
{
    public struct Rect
    {
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Color
    {
        public static Color white => default;
    }

    public class Texture2D
    {
        public string name;
    }

    public class Shader
    {
        public string name;
    }
}
