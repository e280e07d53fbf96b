/*
 * Holds one definition entry: a category, a sku and a map of string properties, read through typed
 * getters that parse with the invariant culture and fall back to a default. changeValue takes a
 * snapshot of the values before the first change, and ResetToOriginalValues restores it.
 * changeValueByCustomizer writes to both maps, so its values survive a reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class DefinitionNode
{
	public string category = string.Empty;
	public string sku = string.Empty;
	private Dictionary<string, string> values = new Dictionary<string, string>();
	private Dictionary<string, string> original;

	public void SetValue(string key, string value)
	{
		// Setting "sku" also updates the sku field, keeping the two in step.
		values[key] = value;
		if (key == "sku")
		{
			sku = value;
		}
	}

	public bool Has(string key)
	{
		return values.ContainsKey(key);
	}

	public bool ContainsProperty(string key)
	{
		return values.ContainsKey(key);
	}

	public string Get(string key)
	{
		string v;
		// A missing key reads as an empty string.
		return values.TryGetValue(key, out v) ? v : string.Empty;
	}

	public T Get<T>(string key)
	{
		string v = Get(key);
		if (typeof(T) == typeof(string))
		{
			return (T)(object)v;
		}
		if (typeof(T).IsEnum)
		{
			// Enums parse case-insensitively; an empty or unknown value throws, as does an empty
			// value converted to a number type below.
			return (T)Enum.Parse(typeof(T), v, true);
		}
		return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
	}

	public int GetAsInt(string key, int def = 0)
	{
		double d;
		// Parsed as a double and truncated, e.g. "2.7" gives 2; an unparsable or missing value
		// gives def.
		return TryNumber(key, out d) ? (int)d : def;
	}

	public long GetAsLong(string key, long def = 0)
	{
		long l;
		// Whole numbers are parsed as long first, so values beyond a double's exact range keep
		// every digit; other forms such as "1e3" fall back to the double path and give 1000.
		if (long.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
		{
			return l;
		}
		double d;
		return TryNumber(key, out d) ? (long)d : def;
	}

	public float GetAsFloat(string key, float def = 0f)
	{
		double d;
		return TryNumber(key, out d) ? (float)d : def;
	}

	public double GetAsDouble(string key, double def = 0)
	{
		double d;
		return TryNumber(key, out d) ? d : def;
	}

	public bool GetAsBool(string key, bool def = false)
	{
		// Accepts true/1/yes and false/0/no in any case and with surrounding spaces; anything else
		// gives def.
		string v = Get(key).Trim().ToLowerInvariant();
		if (v == "true" || v == "1" || v == "yes")
		{
			return true;
		}
		if (v == "false" || v == "0" || v == "no")
		{
			return false;
		}
		return def;
	}

	private bool TryNumber(string key, out double d)
	{
		return double.TryParse(Get(key).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
	}

	public void changeValue(string key, string value)
	{
		if (original == null)
		{
			original = new Dictionary<string, string>(values);
		}
		SetValue(key, value);
	}

	public void changeValueByCustomizer(string key, string value)
	{
		SetValue(key, value);
		if (original != null)
		{
			original[key] = value;
		}
	}

	public void ResetToOriginalValues()
	{
		if (original != null)
		{
			// The snapshot becomes the live map and is cleared, so a later changeValue takes a new
			// one.
			values = original;
			original = null;
			sku = Get("sku");
		}
	}
}
