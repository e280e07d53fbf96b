// Stand-in for the outside plug-ins of the Unity project (Assembly-CSharp-firstpass).
