// Stand-in for the Unity engine (UnityEngine.dll): fonts and immediate-mode GUI (nothing is drawn, buttons are never pressed).
using System;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public struct CharacterInfo
    {
        public int glyphWidth;
    }

    public class Font : Object
    {
        public int fontSize = 16;

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            int s = size > 0 ? size : fontSize;
            info = new CharacterInfo();
            // Glyph widths are a fixed 0.3 of the size for a space and 0.6 for any other
            // character, e.g. 10 at size 16, not the font's own metrics as in Unity.
            info.glyphWidth = (int)Math.Round(s * (ch == ' ' ? 0.3 : 0.6));
            return true;
        }
    }

    public class GUIStyle
    {
        public int fontSize;
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle button = new GUIStyle();
        public GUIStyle toggle = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            return value;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
