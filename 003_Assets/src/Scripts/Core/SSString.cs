/*
 * Holds text to show, either literal or a tid read through Localization.Get, and builds the final
 * string again on every read of Text by filling %U<n> placeholders and tag substrings from nested
 * SSStrings. Because the string is rebuilt on each read, a later change to a parameter or the tid
 * shows up in the next read. A static pool reuses temporary instances by slot index.
 */
using System.Collections.Generic;

public class SSString
{
	private const string TAG_COLOR = "[ffd800]";
	private static List<SSString> temps = new List<SSString>();

	private string tid;
	private string text;
	private List<SSString> uParams = new List<SSString>();
	private Dictionary<string, SSString> tags = new Dictionary<string, SSString>();
	public bool UseTagColors;

	public static SSString GetSSString()
	{
		return new SSString();
	}

	/// <summary>
	/// Each call clears and returns the same instance for its slot, so a second caller using one
	/// index wipes what the first caller still holds.
	/// </summary>
	public static SSString GetSSStringTemp(int index = 0)
	{
		while (temps.Count <= index)
		{
			temps.Add(new SSString());
		}
		temps[index].Clear();
		return temps[index];
	}

	public static void ReturnSSString(SSString s)
	{
		if (s != null)
		{
			s.Clear();
		}
	}

	public void Clear()
	{
		tid = null;
		text = null;
		uParams.Clear();
		tags.Clear();
		UseTagColors = false;
	}

	public string Tid
	{
		get { return tid; }
		set { tid = value; text = null; }
	}

	public string Text
	{
		get
		{
			// Literal text wins over the tid. A placeholder whose param is null stays as typed:
			// params {"5", null} turn "%U0/%U1" into "5/%U1".
			string s = text ?? (string.IsNullOrEmpty(tid) ? string.Empty : Localization.Get(tid));
			for (int i = 0; i < uParams.Count; i++)
			{
				if (uParams[i] != null)
				{
					s = s.Replace("%U" + i, uParams[i].Text);
				}
			}
			foreach (KeyValuePair<string, SSString> tag in tags)
			{
				string v = tag.Value != null ? tag.Value.Text : string.Empty;
				s = s.Replace(tag.Key, UseTagColors ? TAG_COLOR + v + "[-]" : v);
			}
			return s;
		}
		set { text = value; tid = null; }
	}

	/// <summary>
	/// Missing slots are padded with nulls, so setting param 2 first leaves params 0 and 1 null,
	/// and Text skips them.
	/// </summary>
	private SSString Param(int index)
	{
		while (uParams.Count <= index)
		{
			uParams.Add(null);
		}
		if (uParams[index] == null)
		{
			uParams[index] = new SSString();
		}
		return uParams[index];
	}

	public void SetUParamText(int index, string value)
	{
		Param(index).Text = value;
	}

	public void SetUParamTid(int index, string value)
	{
		Param(index).Tid = value;
	}

	public string GetUParamAsText(int index)
	{
		return index < uParams.Count && uParams[index] != null ? uParams[index].Text : null;
	}

	public void SetTagParam(string tag, SSString value)
	{
		tags[tag] = value;
	}

	public void SetTagParamText(string tag, string value)
	{
		SSString s = new SSString();
		s.Text = value;
		tags[tag] = s;
	}

	public void SetTagParamTid(string tag, string value)
	{
		SSString s = new SSString();
		s.Tid = value;
		tags[tag] = s;
	}

	public void LoadTransaction(Transaction t)
	{
		Clear();
		string raw = t != null ? t.GetOriginalRaw() : null;
		if (string.IsNullOrEmpty(raw))
		{
			return;
		}
		// Only the first comma-separated entry is shown: its currency picks the TID_REWARD_ tid
		// and its amount fills %U0.
		string first = raw.Split(',')[0];
		string currency = Transaction.GetCurrencyInRawTransaction(first);
		Tid = "TID_REWARD_" + currency.ToUpperInvariant();
		SetUParamText(0, Transaction.GetAmountInRawTransaction(first));
	}
}
