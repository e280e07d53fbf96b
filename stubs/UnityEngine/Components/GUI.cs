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
        public int index;
        public int size;
        public FontStyle style;
        public int glyphWidth;
        public int glyphHeight;
        public int advance;
    }

    public class Font : Object
    {
        public int fontSize = 16;
        public bool dynamic = true;
        public Material material;

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            int s = size > 0 ? size : fontSize;
            info = new CharacterInfo();
            info.index = ch;
            info.size = s;
            info.style = style;
            info.glyphWidth = (int)Math.Round(s * (ch == ' ' ? 0.3 : 0.6));
            info.glyphHeight = s;
            info.advance = info.glyphWidth;
            return true;
        }
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle button = new GUIStyle();
        public GUIStyle toggle = new GUIStyle();
        public GUIStyle label = new GUIStyle();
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
        public Color color = Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
    }
}
