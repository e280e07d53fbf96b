using UnityEngine;

public static class MyExtensions
{
	public static void SetActiveSelf(this GameObject _go, bool _value)
	{
		if (_go.activeSelf != _value)
		{
			_go.SetActive(_value);
		}
	}

	// Sets the label's plain text; with _refresh the label is laid out at once.
	public static void SetText(this UILabel _label, string _text, bool _refresh = false)
	{
		_label.text = _text;
		if (_refresh)
		{
			_label.ProcessText();
		}
	}

	public static Color HexToColor(this string _hex)
	{
		return MyUtils.HexToColor(_hex);
	}
}
