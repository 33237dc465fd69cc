// Stand-in for the Unity engine: Font and TouchScreenKeyboard (no on-screen keyboard: it is done at once with the text it was given).
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public sealed class Font : Object
    {
        public bool HasCharacter(char c) { return true; }
    }

    public class TouchScreenKeyboard
    {
        TouchScreenKeyboard(string text) { this.text = text; }
        public static TouchScreenKeyboard Open(string text) { return new TouchScreenKeyboard(text ?? ""); }
        public string text { get; set; }
        public bool active { get { return false; } }
        public bool done { get { return true; } }
        public bool wasCanceled { get { return false; } }
    }
}
