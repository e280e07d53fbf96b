/*
 * Applies shared color sets to up to three NGUI buttons (background, text and icon) once, when the
 * component starts. The twelve colors are static, so every ColorSetUp instance reads the same
 * values. A change made to them before another instance's Start reaches that instance too. Changes
 * made after Start are not pushed to buttons that were already set.
 */
using UnityEngine;


public class ColorSetUp : MonoBehaviour {

	public static Color backNormal = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);

	public static Color backHover = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);

	public static Color backPressed = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);

	public static Color backDisabled = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);



	public static Color textNormal = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);

	public static Color textHover = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);

	public static Color textPressed = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);

	public static Color textDisabled = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);



	public static Color iconNormal = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);

	public static Color iconHover = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);

	public static Color iconPressed = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);

	public static Color iconDisabled = new Color(1.0f/255.0f,1.0f/255.0f,1.0f/255.0f,1.0f/255.0f);


	public UIButton back;

	public UIButton text;

	public UIButton icon;

	// Use this for initialization

	void Start ()
	{
		// Each button slot is optional. An unassigned one is skipped, so a component can style
		// just some of the three buttons.
		if(back != null)
		{
			SetColors(back,backNormal,backHover,backPressed,backDisabled);
		}

		if(text != null)
		{
			SetColors(text,textNormal,textHover,textPressed,textDisabled);
		}

		if(icon != null)
		{
			SetColors(icon,iconNormal,iconHover,iconPressed,iconDisabled);
		}
	}
	
	/// <summary>
	/// Copies the four state colors onto one UIButton. The button must be non-null, which Start
	/// checks before each call.
	/// </summary>
	void SetColors(UIButton b,Color normal,Color hover,Color pressed,Color disabled)
	{
		b.defaultColor = normal;
		
		b.hover = hover;
		
		b.pressed = pressed;
		
		b.disabledColor = disabled;
	}
}
