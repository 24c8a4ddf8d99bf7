// Stand-in for Unity (UnityEngine.Input, Touch, TouchPhase, KeyCode): the state the player feeds
// through StandIn.SetTouches, SetMouse, PressKey and TypeText. A pressed key is down for one frame
// and up in the next, typed text is there for one frame; a touch that ended is gone after its frame, one that began or moved is stationary next.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public int tapCount { get; set; }
    }

    // Unity's values.
    public enum KeyCode
    {
        None = 0,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122
    }

    public class Input
    {
        static Touch[] theTouches = new Touch[0];
        static Vector2 theMousePosition;
        static bool theMouseDown, theMouseWasDown;
        static HashSet<KeyCode> theKeysDown = new HashSet<KeyCode>();
        static HashSet<KeyCode> theKeysUp = new HashSet<KeyCode>();
        static string theInputString = "";

        public static int touchCount { get { return theTouches.Length; } }
        public static Touch[] touches { get { return (Touch[])theTouches.Clone(); } }
        public static Touch GetTouch(int index) { return theTouches[index]; }

        public static Vector3 mousePosition { get { return new Vector3(theMousePosition.x, theMousePosition.y, 0f); } }

        // The stand-in's mouse has the left button (0) only.
        public static bool GetMouseButton(int button) { return button == 0 && theMouseDown; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && theMouseDown && !theMouseWasDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !theMouseDown && theMouseWasDown; }

        /// <summary>
        /// GetKey is true only in the frame the key was pressed, just like GetKeyDown. In Unity,
        /// GetKey stays true for every frame the key is held down.
        /// </summary>
        public static bool GetKey(KeyCode key) { return theKeysDown.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return theKeysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return theKeysUp.Contains(key); }
        public static bool GetKey(string name) { return GetKey(ToKeyCode(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(ToKeyCode(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(ToKeyCode(name)); }

        // The characters typed this frame ("\b" deletes, "\n" ends a line).
        public static string inputString { get { return theInputString; } }

        public static bool anyKey { get { return theKeysDown.Count > 0 || theMouseDown; } }
        public static bool anyKeyDown { get { return theKeysDown.Count > 0 || GetMouseButtonDown(0); } }

        static KeyCode ToKeyCode(string theName)
        {
            KeyCode aKey;
            if (!Enum.TryParse(theName, true, out aKey))
            {
                throw new ArgumentException("Input Key named: " + theName + " is unknown");
            }
            return aKey;
        }

        internal static void SetTouches(Touch[] theTouchList) { theTouches = (Touch[])theTouchList.Clone(); }

        internal static void SetMouse(Vector2 thePosition, bool theDown)
        {
            theMousePosition = thePosition;
            theMouseDown = theDown;
        }

        internal static void PressKey(KeyCode theKey) { theKeysDown.Add(theKey); }

        internal static void Type(string theText) { theInputString += theText; }

        internal static void EndFrame()
        {
            theKeysUp = theKeysDown;
            theKeysDown = new HashSet<KeyCode>();
            theInputString = "";
            theMouseWasDown = theMouseDown;
            var aTouches = new List<Touch>();
            foreach (Touch aTouch in theTouches)
            {
                if (aTouch.phase == TouchPhase.Ended || aTouch.phase == TouchPhase.Canceled)
                {
                    continue;
                }
                Touch aNext = aTouch;
                aNext.phase = TouchPhase.Stationary;
                aNext.deltaPosition = Vector2.zero;
                aTouches.Add(aNext);
            }
            theTouches = aTouches.ToArray();
        }

        internal static void Reset()
        {
            theTouches = new Touch[0];
            theMousePosition = Vector2.zero;
            theMouseDown = theMouseWasDown = false;
            theKeysDown.Clear();
            theKeysUp.Clear();
            theInputString = "";
        }
    }
}
