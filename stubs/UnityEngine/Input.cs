// Stand-in for the Unity engine: Input (no touches, a mouse position, a key pressed by the start), Touch, KeyCode.

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // No touches; the mouse stays where it is put, and its button or a key goes down only when the start presses it.
    public class Input
    {
        static int s_PressFrame = -1;
        static int s_KeyFrame = -1;
        static KeyCode s_Key;

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool anyKey { get { return false; } }
        public static bool anyKeyDown { get { return false; } }
        public static Vector3 acceleration { get { return new Vector3(0f, 0f, -1f); } }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_PressFrame >= 0 && Time.frameCount == s_PressFrame; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_PressFrame >= 0 && Time.frameCount == s_PressFrame + 1; }

        // A press of the left button at a screen position: down during the next frame, up the frame after.
        public static void Press(Vector3 screenPosition)
        {
            mousePosition = screenPosition;
            s_PressFrame = Time.frameCount + 1;
        }

        // A press of a key: down during the next frame.
        public static void PressKey(KeyCode key)
        {
            s_Key = key;
            s_KeyFrame = Time.frameCount + 1;
        }

        internal static void ResetPress() { s_PressFrame = -1; s_KeyFrame = -1; }
        public static bool GetKeyDown(KeyCode key) { return key == s_Key && s_KeyFrame >= 0 && Time.frameCount == s_KeyFrame; }
    }

    public enum KeyCode { Escape = 27 }
}
