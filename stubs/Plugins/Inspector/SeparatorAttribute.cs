// Stand-in for the inspector-decoration plug-in's [Separator] attribute: keeps its title and height; draws nothing.
using UnityEngine;

public class SeparatorAttribute : PropertyAttribute
{
    public readonly string title;
    public readonly float height;

    public SeparatorAttribute(string title, float height = 20f)
    {
        this.title = title;
        this.height = height;
    }
}
