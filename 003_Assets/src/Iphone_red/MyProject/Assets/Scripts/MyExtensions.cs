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

	// Makes _child a child of _parent; with _resetTransform its local position, rotation and scale are reset.
	public static void SetParentToChild(this GameObject _parent, GameObject _child, bool _resetTransform = true)
	{
		Transform t = _child.transform;
		t.parent = _parent != null ? _parent.transform : null;
		if (_resetTransform)
		{
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
		}
		if (_parent != null)
		{
			_child.layer = _parent.layer;
		}
	}

	public static void LoadTexture(this string _path, UITexture _target)
	{
		MyUtils.LoadTexture(_path, _target);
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
