// Stand-in for Unity's API (UnityEngine): only the members the mod calls, so it builds and runs
// outside the game.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public static Color gray, white;
    }

    public static class GUI
    {
        public static Color color = Color.white;
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public class Event
    {
        /// <summary>The event being handled; the host sets it while it passes a key press on.</summary>
        public static Event current;

        public bool used;

        public void Use() => used = true;
    }

    public class Texture2D
    {
        public string name;
    }
}
