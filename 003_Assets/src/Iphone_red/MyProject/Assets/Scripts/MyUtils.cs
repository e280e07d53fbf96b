using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;

public class MyUtils
{
	static private Dictionary<string, int> vl;

	public MyUtils()
	{
	}

	static readonly DateTime Jan1st1970 = new DateTime
	(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static Vector3 GetVector(string rString)
	{
		string[] temp = rString.Substring(1, rString.Length-2).Split(',');
		float x = float.Parse(temp[0]);
		float y = float.Parse(temp[1]);
		float z = float.Parse(temp[2]);
		Vector3 rValue = new Vector3(x, y, z);
		return rValue;
	}

	public static string GetIP(string hostname)
	{
		IPAddress[] host =  Dns.GetHostAddresses(hostname);
		return host[0].ToString();
	}


	public static string formatTime(float _seconds, int numFields, bool skipZeros = true)
	{
		if(numFields < 1)
		{
			return string.Empty;
		}

		int seconds = (int)(_seconds + 0.5);
        int hours = seconds / 3600;
        seconds -= hours * 3600;

        int minutes = seconds / 60;
        seconds -= minutes * 60;

        List<int> fields = new List<int>();
        fields.Add(hours);
        fields.Add(minutes);
        fields.Add(seconds);

		int start = -1;

		if(skipZeros)
		{
			for(int i = 0; i < fields.Count; ++i)
			{
				if(fields[i] != 0)
				{
					start = i;
					break;
				}
			}
		}
		else
		{
			start = 0;
		}

		if(start == -1)
		{
			return string.Empty;
		}

		int end = Mathf.Min(start + numFields, fields.Count);

        string result = string.Empty;
        for(int i = start; i < end; i++)
        {
            result += fields[i].ToString("00");
			if(i != end - 1)
			{
				result += ":";
			}
        }

        return (result);
	}

	//Deprecated! Use the time formatter above.
	public static string FormatSecondsLeft(float seconds, bool addOneDecimal = false)
	{
		return string.Empty + (int)seconds;
	}

	//Deprecated! Use the time formatter above.
	public static string FormatMinutesLeft(float seconds, bool addOneDecimal = false)
	{
		return string.Empty + (int) seconds / 60;
	}

	//Deprecated! Use the time formatter above.
	public static string FormatHoursLeft(float seconds, bool addOneDecimal = false)
	{
		return string.Empty + (int) seconds / 3600;
	}

	//Deprecated! Use the time formatter above.
	public static string FormatDaysLeft(float seconds, bool addOneDecimal = false)
	{
		return string.Empty + (int) seconds / 86400;
	}

	public static string ColorToHex (Color32 color)
	{
		string hex = color.r.ToString("X2")+color.g.ToString("X2")+color.b.ToString("X2");
		return hex;
	}

	public static Color HexToColor (string hex)
	{
		byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
		byte a = 255;
		if(hex.Length > 6)	{
			a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
		}
		return new Color32(r, g, b, a);
	}

	public static Color Darken(Color _color, float _factor )	{
		float complementary = 1f-_factor;
		float r = _color.r * complementary;
		float g = _color.g * complementary;
		float b = _color.b * complementary;
		return new Color(r, g, b, _color.a);
	}

	public static Color UnDarken(Color _color, float _factor )	{
		float complementary = 1f-_factor;
		float r = _color.r / complementary;
		float g = _color.g / complementary;
		float b = _color.b / complementary;
		return new Color(r, g, b, _color.a);
	}

	public static Color RGBAColor(int r, int g, int b, int a)
	{
		return new Color((float)r / 255f, (float)g / 255f, (float)b / 255f, (float)a / 255f);
	}

	public static Color GetDifficultyColor(int _userShipLevelId, int _enemyLevel)
	{
		Mission.EDifficulty diff = Mission.EDifficulty.Hard;

		if( _enemyLevel < _userShipLevelId )
		{
			diff = Mission.EDifficulty.Easy;
		}

		else if( _enemyLevel == _userShipLevelId )
		{
			diff = Mission.EDifficulty.Mid;
		}

		return Mission.EDifficultyToColor(diff);
	}

	public static Transform FindChildTransformByName(Transform _parent, string _name)
	{
		Transform transform = null;

		if(_parent.name == _name)
		{
			transform = _parent;
		}
		else
		{
			Transform[] childs = _parent.GetComponentsInChildren<Transform>();
			int length = childs.Length;

			for( int i = 0; i < length && transform == null; ++i)
			{
				Transform t = childs[i];
				if(t.name == _name)
				{
					transform = t;
				}
			}
		}

		return transform;
	}

	public static Transform FindChildTransformByTag(Transform _parent, string _tag, bool _checkInactive = false, bool _recursive = false)
	{
		Transform transform = null;

		if(_parent.tag == _tag)
		{
			transform = _parent;
		}
		else
		{
			Transform[] childs = _parent.GetComponentsInChildren<Transform>(_checkInactive);
			int length = childs.Length;

			for(int i = 0; i < length && transform == null; ++i)
			{
				Transform t = childs[i];

				if(t.tag == _tag)
				{
					transform = t;
				}
				else
				{
					if(_recursive && t != _parent)
					{
						transform = FindChildTransformByTag(t, _tag, _recursive);
					}
				}
			}
		}

		return transform;
	}

	public static bool CatmullRom(List<Vector3> inCoordinates, out List<Vector3> outCoordinates, int samples, bool includeEndPoints)
	{
		 if((!includeEndPoints && inCoordinates.Count < 4) || (includeEndPoints && inCoordinates.Count < 2))
		 {
			 outCoordinates = null;
		 	return false;
		 }

		if(includeEndPoints && inCoordinates.Count >= 2)
		{
	      	inCoordinates.Insert(0, inCoordinates[0]);
	      	inCoordinates.Insert(inCoordinates.Count - 1, inCoordinates[inCoordinates.Count - 1]);
		}

		var coordinates = new List<Vector3>();
		for (var index = 1; index < inCoordinates.Count - 2; index++)
		{
			for (var sampleIndex = 0; sampleIndex < samples; sampleIndex++)
			{
				coordinates.Add(PointOnCurve(inCoordinates[index - 1], inCoordinates[index], inCoordinates[index + 1], inCoordinates[index + 2], 1f / samples * sampleIndex));
			}
		}

		coordinates.Add(inCoordinates[inCoordinates.Count - 2]);

		outCoordinates = coordinates;

		return true;
	}

	public static Vector3 PointOnCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		var result = new Vector3();

		var f1 = ((-t + 2) * t - 1) * t * 0.5f;
		var f2 = (((3 * t - 5) * t) * t + 2) * 0.5f;
		var f3 = ((-3 * t + 4) * t + 1) * t * 0.5f;
		var f4 = ((t - 1) * t) * t * 0.5f;

		result.x = p0.x * f1 + p1.x * f2 + p2.x * f3 + p3.x * f4;
		result.y = p0.y * f1 + p1.y * f2 + p2.y * f3 + p3.y * f4;
		result.z = p0.z * f1 + p1.z * f2 + p2.z * f3 + p3.z * f4;

		return result;
	}

	public static int GetMaxPanelDepth(GameObject _go)
	{
		int result = 0;
		if(_go != null)
		{
			List<UIPanel> panels = new List<UIPanel>(_go.GetComponentsInChildren<UIPanel>(true));
			panels.Sort(new System.Comparison<UIPanel>(UIPanel.CompareFunc));

			int count = panels.Count;
			for(int i = 0; i < count; ++i)
			{
				if (panels[i].depth > result)
				{
					result = panels[i].depth;
				}
			}
		}

		return result;
	}

	public static int GetMaxDepth(GameObject _go)
	{
		int result = 0;

		UIWidget widget = _go.GetComponent<UIWidget>();
		if(widget != null)
		{
			Debug.Log("name = "+ widget.name+ " depth = "+ widget.depth);
			result = widget.depth;
		}

		Transform t = _go.transform;
		int count = t.childCount;
		for(int i = 0; i < count; ++i)
		{
			Transform child = t.GetChild(i);

			int res = GetMaxDepth(child.gameObject);
			if(res > result)
			{
				result = res;
			}
		}

		return result;
	}

	public static int AddDepth(GameObject _go, int off, bool incremental = false)
	{
		UIWidget widget = _go.GetComponent<UIWidget>();
		if(widget != null)
		{
			widget.depth += off;
		}

		int result = off;

		Transform t = _go.transform;
		int count = t.childCount;
		for(int i = 0; i < count; ++i)
		{
			Transform child = t.GetChild(i);
			widget = child.GetComponent<UIWidget>();
			if(widget != null)
			{
				if(incremental)
				{
					widget.depth += off + i;
				}
				else
				{
					widget.depth += off;
				}

				if(widget.depth > result)
				{
					result = widget.depth;
				}
				widget.depth -= off;
			}

			int res = AddDepth(child.gameObject, off, incremental);
			if(res > result)
			{
				result = res;
			}
		}

		return result;
	}

	public static void WidgetAppearing (UIWidget w)
	{
		float time = 0.1f;
		float delay = 0.5f;
		TweenAlpha alpha = TweenAlpha.Begin(w.gameObject,time,1);
		w.alpha = 0;
		alpha.from = 0;
		alpha.delay = delay;
	}

	public static void Shuffle<T>(IList<T> _list)
	{
		if(_list != null)
		{
			int n = _list.Count;

			while(n > 1)
			{
				n--;

				int k = UnityEngine.Random.Range(0, n + 1);
				T value = _list[k];
				_list[k] = _list[n];
				_list[n] = value;
			}
		}
	}

	public static Vector3 GetMousePosition()
	{
		Vector3 mouse;
		if (Input.touchCount > 0) {
			mouse = Input.touches[0].position;
		} else {
			mouse = Input.mousePosition;
		}

		mouse.x = Mathf.Clamp01(mouse.x / Screen.width);
		mouse.y = Mathf.Clamp01(mouse.y / Screen.height);

		return mouse;
	}

	public static byte[] Md5Sum(string _strToEncrypt)
	{			
		byte[] bytes = StringToByteArray(_strToEncrypt);

		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] result = md5.ComputeHash(bytes);

		return result;
	}

	public static byte[] Zip(byte[] byteArray)
	{
		MemoryStream memoryStream = new MemoryStream();

		GZipStream zipStream = new GZipStream(memoryStream, CompressionMode.Compress);

		zipStream.Write(byteArray, 0, byteArray.Length);

		// Do not add this "using" statement before "return"!
		zipStream.Close();

		return memoryStream.ToArray();
	}

	public static byte[] UnZip(byte[] byteArray)
	{
		MemoryStream memoryStream = new MemoryStream(byteArray);

		GZipStream zipStream = new GZipStream(memoryStream, CompressionMode.Decompress);

		byte[] buffer = new byte[4096];
		int length = 0;
        MemoryStream outputStream = new MemoryStream();

        do
        {
            length = zipStream.Read(buffer, 0, 4096);
            if(length > 0)
            {
            	outputStream.Write(buffer, 0, length);
            }
        } while(length > 0);

        zipStream.Dispose();
        memoryStream.Dispose();

        return outputStream.ToArray();
	}

	public static long GetRandom(string _seed)
	{
		byte[] bytes = MyUtils.Md5Sum(_seed);
		long random = ByteArrayToLong(bytes);

		return random;
	}

	private static long ByteArrayToLong(byte[] _bytes)
	{
		long result = 0;

		if(_bytes != null)
		{
			int length = _bytes.Length;
			if(length > 8)
			{
				length = 8;
			}

			for(int i = 0; i < 8; ++i)
			{
				if(i == 7)
				{
					result += (_bytes[i] & 0x7FL) << ((8 * i) & 0x3F);
				}
				else
				{
					result += (_bytes[i] & 0xFFL) << ((8 * i) & 0x3F);
				}
			}
		}

		return result;
	}

	public static byte[] StringToByteArray(string _value)
	{
		UTF8Encoding utf8Encoding = new UTF8Encoding();
		return utf8Encoding.GetBytes(_value);
	}

	public static string ByteArrayToStr(byte[] _value)
	{
		UTF8Encoding utf8Encoding = new UTF8Encoding();
		return utf8Encoding.GetString(_value);
	}

	public static void OptimizeImageScale(UIWidget image, Vector2 originalSize)
	{
		float ratio = (float)image.width / (float)image.height;

		//Fit width
		image.width = (int)originalSize.x;
		image.height = (int)(originalSize.x / ratio);

		//Fit to Y
		if(image.height > originalSize.y)
		{
			ratio = originalSize.y / image.height;
			image.width = (int)(image.width * ratio);
			image.height = (int)(image.height * ratio);
		}
	}

	public static void LoadTexture(string path, UITexture target)
	{
		Texture2D tex = Resources.Load(path) as Texture2D;
		LoadTexture(tex, target);
	}

	public static void LoadTexture(Texture2D texture, UITexture target)
	{
		if(texture != null)
		{
			target.mainTexture = texture;
		}
		else
		{
			target.mainTexture = null;
		}
	}

	public static void MoveWorldParticles(GameObject root, Vector3 distance)
	{
		ParticleSystem[] systems = root.GetComponentsInChildren<ParticleSystem>();

		foreach(ParticleSystem system in systems)
		{
			if(system.simulationSpace == ParticleSystemSimulationSpace.World)
			{
				ParticleSystem.Particle[] particles = new ParticleSystem.Particle[system.maxParticles];
				int particleCount = system.GetParticles(particles);

				ParticleSystem.Particle particle;

				for(int i = 0; i < particleCount; i++)
				{
					particle = particles[i];
					Vector3 pos = particle.position;
					pos += distance;
					particle.position = pos;
					particles[i] = particle;
				}

				system.SetParticles(particles, particleCount);
			}
		}
	}

	public static int RoundToFiveOrTen(int amount, int min, int max)
	{
		if(amount < min)
		{
			amount = min;
		}
		else if(amount > max)
		{
			amount = max;
		}

		int  end = amount % 10;
		int rest = amount - end;

		if(end != 0 && end != 5)
		{
			if(end < 5)
			{
				amount = rest;
			}
			else
			{
				amount = rest + 5;
			}

			if(amount > max)
			{
				amount = max;
			}
			else if(amount < min)
			{
				amount = min;
			}

		}

		return amount;
	}

	public static int GetFirstKey(Dictionary<int,int> map)
	{
		Dictionary<int, int>.Enumerator it = map.GetEnumerator();
		it.MoveNext();
		return it.Current.Key;
	}
	
	public static void CopyComponent(Component origin, Component dest)
	{
		BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		FieldInfo[] fields = origin.GetType().GetFields(flags);
	    foreach (FieldInfo field in fields)
	    {
			if (field.IsPublic || field.GetCustomAttributes(typeof(SerializeField), true).Length != 0)
            {
                field.SetValue(dest, field.GetValue(origin));
            }
        }
	}

	/**
	 * 	Return real recttangle that the container uses. This method takes in count pivots.
	 * 
	 */
	public static Rect GetContainerRect(GameObject container, bool useLocal = true)
	{
		UIWidget[] widgets = container.GetComponentsInChildren<UIWidget>();

		float x_min_p = 0;
		float y_min_p = 0;
		float x_max_p = 0; 
		float y_max_p = 0;

		UIWidget widget;
		for(int i = 0, length = widgets.Length; i < length; ++i)
		{
			widget = widgets[i];

			float pos_x = 0;
			float pos_y = 0;

			if(useLocal)
			{
				pos_x = widget.transform.localPosition.x;
				pos_y = widget.transform.localPosition.y;
			}
			else
			{
				pos_x = widget.transform.position.x;
				pos_y = widget.transform.position.y;
			}

			switch(widget.pivot)
			{
			case UIWidget.Pivot.Center:
				pos_x -= widget.width / 2f;
				pos_y -= widget.height / 2f;
				break;
			case UIWidget.Pivot.Right:
				pos_x -= widget.width;
				pos_y -= widget.height / 2f;
				break;
			case UIWidget.Pivot.Left:
				pos_y -= widget.height / 2f;
				break;
			case UIWidget.Pivot.Top:
				pos_x -= widget.width / 2f;
				break;
			case UIWidget.Pivot.TopRight:
				pos_x -= widget.width;
				break;
			case UIWidget.Pivot.Bottom:
				pos_x -= widget.width / 2f;
				pos_y -= widget.height;
				break;
			case UIWidget.Pivot.BottomLeft:
				pos_y -= widget.height;
				break;
			case UIWidget.Pivot.BottomRight:
				pos_x -= widget.width;
				pos_y -= widget.height;
				break;
			}

			float pos_x_max = pos_x + widget.width;
			float pos_y_max = pos_y + widget.height;

			if(i == 0)
			{
				x_min_p = pos_x;
				y_min_p = pos_y;
				x_max_p = pos_x_max;
				y_max_p = pos_y_max;
			}
			else
			{
				if(pos_x < x_min_p)
				{
					x_min_p = pos_x;
				}
				
				if(pos_y < y_min_p)
				{
					y_min_p = pos_y;
				}
				
				if(pos_x_max > x_max_p)
				{
					x_max_p = pos_x_max;
				}
				
				if(pos_y_max > y_max_p)
				{
					y_max_p = pos_y_max;
				}
			}
		}

		return new Rect(
			x_min_p,
			y_min_p,
			x_max_p - x_min_p,
			y_max_p - y_min_p);
	}

	public static Rect GetContainerRectSprite(GameObject container)
	{
		SpriteRenderer[] widgets = container.GetComponentsInChildren<SpriteRenderer>();
		float x_min_p = 0;
		float y_min_p = 0;
		float x_max_p = 0; 
		float y_max_p = 0;
		
		SpriteRenderer widget;
		int length = widgets.Length;

		Transform t = container.transform;
		Vector3 dist = t.position;

		for(int i = 0; i < length; ++i)
		{
			widget = widgets[i];
			
			Vector3 posRelativeToCont = widget.transform.position - dist;
			Vector3 posLocal = t.InverseTransformVector(posRelativeToCont);
			
			float pos_x = posLocal.x;
			float pos_y = posLocal.y;
			
			float pos_x_max = pos_x + widget.sprite.bounds.size.x;
			float pos_y_max = pos_y + widget.sprite.bounds.size.y;
			
			if(pos_x < x_min_p)
			{
				x_min_p = pos_x;
			}
			
			if(pos_y < y_min_p)
			{
				y_min_p = pos_y;
			}
			
			if(pos_x_max > x_max_p)
			{
				x_max_p = pos_x_max;
			}
			
			if(pos_y_max > y_max_p)
			{
				y_max_p = pos_y_max;
			}
		}

		return new Rect(
			x_min_p,
			y_min_p,
			x_max_p - x_min_p,
			y_max_p - y_min_p);
	}

	public static Texture2D GetFlagTexture(string _countryCode)
	{
		UnityEngine.Object flagObject = Resources.Load("Textures/flags/"+_countryCode);
		if(flagObject == null)
		{
			flagObject = Resources.Load("Textures/flags/world");
		}

		if(flagObject != null)
		{
			return flagObject as Texture2D;
		}

		return null;
	}
	
	public static string GetSocialPlatformName()
	{
#if UNITY_IPHONE
		return Localization.Get("TID_UI_GAME_CENTER");
#else
		return Localization.Get("TID_UI_GOOGLE_PLAY");
#endif
	}

	public static string GetSocialPlatformTid()
	{
#if UNITY_IPHONE
		return "TID_UI_GAME_CENTER";
#else
		return "TID_UI_GOOGLE_PLAY";
#endif
	}

	public static void OpenPolicy()
	{
		string userCountry = PlatformUtils.Instance.GetCountryCode().ToUpper();
		SystemLanguage sysLang = Application.systemLanguage;
        string continentCode;
        switch (userCountry) {
            case "DE":
                continentCode = sysLang == SystemLanguage.German ? "PrivacyPolicyDE" : "PrivacyPolicyDEFAULT";
                break;
            case "AU":
                continentCode = sysLang == SystemLanguage.English ? "PrivacyPolicyAU" : "PrivacyPolicyDEFAULT";
                break;
            case "BE":
                if (sysLang == SystemLanguage.French) continentCode = "PrivacyPolicyFRBE";
                else if (sysLang == SystemLanguage.Dutch) continentCode = "PrivacyPolicyNLBE";
                else continentCode = "PrivacyPolicyDEFAULT";
                break;
            case "CA":
                if (sysLang == SystemLanguage.English) continentCode = "PrivacyPolicyENCA";
                else if (sysLang == SystemLanguage.French) continentCode = "PrivacyPolicyFRCA";
                else continentCode = "PrivacyPolicyDEFAULT";
                break;
            case "CN":
                continentCode = sysLang == SystemLanguage.Chinese ? "PrivacyPolicyCN" : "PrivacyPolicyDEFAULT";
                break;
            case "DK":
                continentCode = sysLang == SystemLanguage.Danish ? "PrivacyPolicyDK" : "PrivacyPolicyDEFAULT";
                break;
            case "ES":
                continentCode = sysLang == SystemLanguage.Spanish ? "PrivacyPolicyES" : "PrivacyPolicyDEFAULT";
                break;
            case "US":
                continentCode = sysLang == SystemLanguage.English ? "PrivacyPolicyUS" : "PrivacyPolicyDEFAULT";
                break;
            case "FI":
                continentCode = sysLang == SystemLanguage.Finnish ? "PrivacyPolicyFI" : "PrivacyPolicyDEFAULT";
                break;
            case "FR":
                continentCode = sysLang == SystemLanguage.French ? "PrivacyPolicyFR" : "PrivacyPolicyDEFAULT";
                break;
            case "IE":
                continentCode = sysLang == SystemLanguage.English ? "PrivacyPolicyIRL" : "PrivacyPolicyDEFAULT";
                break;
            case "IT":
                continentCode = sysLang == SystemLanguage.Italian ? "PrivacyPolicyIT" : "PrivacyPolicyDEFAULT";
                break;
            case "JP":
                continentCode = sysLang == SystemLanguage.Japanese ? "PrivacyPolicyJPN" : "PrivacyPolicyDEFAULT";
                break;
            case "NO":
                continentCode = sysLang == SystemLanguage.Norwegian ? "PrivacyPolicyNO" : "PrivacyPolicyDEFAULT";
                break;
            case "NL":
                continentCode = sysLang == SystemLanguage.Dutch ? "PrivacyPolicyNL" : "PrivacyPolicyDEFAULT";
                break;
            case "PL":
                continentCode = sysLang == SystemLanguage.Polish ? "PrivacyPolicyPL" : "PrivacyPolicyDEFAULT";
                break;
            case "GB":
                continentCode = sysLang == SystemLanguage.English ? "PrivacyPolicyUK" : "PrivacyPolicyDEFAULT";
                break;
            case "SE":
                continentCode = sysLang == SystemLanguage.Swedish ? "PrivacyPolicySE" : "PrivacyPolicyDEFAULT";
                break;
            default:
                continentCode = "PrivacyPolicyDEFAULT";
                break;
        }
        string url = "http://policy.example/?a=" + continentCode;
		Application.OpenURL(url);
	}
	
	public static long getCurrentTimeMillis()
	{
		return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
	}
	
	static uint[] crc32Table = null;
	public static long CRC32(byte[] bytes)
	{
		if (crc32Table == null)
		{
			const uint CRC_POLY_CCITT = 0xEDB88320;
			crc32Table = new uint[256];
			uint temp;
			for (uint i = 0; i < crc32Table.Length; i++)
			{
				temp = i;
				for (int j = 8; j > 0; j--)
				{
					if ((temp & 1) == 1)
					{
						temp = (uint)((temp >> 1) ^ CRC_POLY_CCITT);
					}
					else
					{
						temp >>= 1;
					}
				}
				crc32Table[i] = temp;
			}
		}
		int l = bytes.Length;

		uint crc = 0xFFFFFFFF;
		byte index;

		for(int i = 0; i < l; ++i)
		{
			index = (byte)(crc & 0xFF ^ bytes[i]);
			crc = (uint)((crc >> 8) ^ crc32Table[index]);
		}

		return ~crc;
	}
	
    /**
     * Pretty hours/minutes/days for logs string
     * 
     * @param 	long 	millis								
     * @return 	string 	from since which milliseconds ago
     */
    public static string millisToReadable(long millis, bool hideSecondsIfPossible = false)
    {
        string reverseOutput = string.Empty;
        {   // SECONDS FROM EPOCH
            millis /= 1000; // Secs since epoch
            long _secs = millis % 60;
            if (!hideSecondsIfPossible || millis < 3600)
            {
                if (_secs > 0 || millis == 0)
                {
                    reverseOutput = _secs + " seg" + reverseOutput;
                }
            }
        }

        if (millis >= 60)
        {   // MINUTES FROM EPOCH
            millis /= 60; // Mins since epoch
            long _mins = millis % 60;
            if (_mins > 0)
            {
                reverseOutput = _mins + " min" + (reverseOutput.Length > 0 ? ", " + reverseOutput : string.Empty);
            }

            if (millis >= 60)
            {   // HOURS FROM EPOCH
                millis /= 60; // Hours since epoch
                long _hours = millis % 24;
                if (_hours > 0)
                {
                    reverseOutput = _hours + " hour" + (reverseOutput.Length > 0 ? ", " + reverseOutput : string.Empty);
                }

                if (millis >= 24)
                {   // DAYS FROM EPOCH
                    millis /= 24; // Days since epoch
                    reverseOutput = millis + " day" + (reverseOutput.Length > 0 ? ", " + reverseOutput : string.Empty);
                }
            }
        }

        return "(" + reverseOutput + ")";
    }
	
	public static int millisToDays(double millis)
    {
        return Mathf.FloorToInt((float)(millis / 86400000));
    }
	
	public static int secondsToDays(float seconds)
    {
        return Mathf.FloorToInt((seconds) / 86400);
    }
	
	public static float millisToSeconds(double millis)
    {
        return (float)(millis / 1000.0);
    }
	
	public static void DownloadImage(string url, Action<Texture> callback) {
		InstanceManager.Instance.StartChildCoroutine(DownloadImageCoroutine(url, callback));
	}
	
	private static IEnumerator DownloadImageCoroutine(string url, Action<Texture> callback) {
		WWW www = new WWW(url);
		yield return www;
		callback(www.texture);
	}
	
		public static byte[] ConvertToUnicodeByteArray(string strText)
	{	
		List<byte> lstBytes = new List<byte>();
		
		lstBytes.Capacity = strText.Length;

		char[] charLetters = strText.ToCharArray();

		UInt32[] utf8Code = new UInt32[3] { 0, 0, 0 };
		for (int i=0; i < charLetters.Length; i++)
		{
			UInt32 UnicodeCode = charLetters[i] & 0xFFFFu;
			
			if ((UnicodeCode & 0xF000) > 0)
			{
				utf8Code[0] = 0xE0 + ((UnicodeCode & 0xF000) >> 12);
				utf8Code[1] = 0x80 + ((UnicodeCode & 0xFC0) >> 6);
				utf8Code[2] = 0x80 + (UnicodeCode & 0x3F);
				lstBytes.Add((byte) utf8Code[0]);
				lstBytes.Add((byte) utf8Code[1]);	        
				lstBytes.Add((byte) utf8Code[2]);	        
			}
			else if (((UnicodeCode & 0xFC0) > 0) && (UnicodeCode > 0x7F))
			{
				utf8Code[0] = 0xC0 + ((UnicodeCode & 0xFC0) >> 6);
				utf8Code[1] = 0x80 + (UnicodeCode & 0x3F);
				lstBytes.Add((byte) utf8Code[0]);
				lstBytes.Add((byte) utf8Code[1]);	        
			}
			else
			{
				utf8Code[0] = UnicodeCode;
				lstBytes.Add((byte) utf8Code[0]);	        
			}
			
		}
		
		return lstBytes.ToArray();
	}
	
	public static float iOSVersion
	{
		get
		{
			float result = -1;
			
			string version = UnityEngine.SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
			try
			{
				result = float.Parse(version);
			}
			catch(Exception)
			{}
			
			return result;
		}
	}

	public enum TimeStringMode
	{
		HOURS_MINUTES
	}

	public enum FormatTimeParams
	{
		Vh_Vm_Vs
	}

	public static string formatTime(float _seconds)
	{
		return formatTime(_seconds, 3);
	}

	public static string formatTime(float _seconds, TimeStringMode _mode, bool skipZeros = true)
	{
		int seconds = (int)(_seconds + 0.5);
		int hours = seconds / 3600;
		int minutes = (seconds - hours * 3600) / 60;
		if (skipZeros && hours == 0)
		{
			return minutes.ToString("00");
		}
		return hours.ToString("00") + ":" + minutes.ToString("00");
	}

	public static string formatTime(float _seconds, FormatTimeParams _params)
	{
		int seconds = (int)(_seconds + 0.5);
		int hours = seconds / 3600;
		seconds -= hours * 3600;
		int minutes = seconds / 60;
		seconds -= minutes * 60;
		return hours + "h " + minutes + "m " + seconds + "s";
	}

	public static Color Darken(Color _color)
	{
		return Darken(_color, 0.5f);
	}

	public static Color UnDarken(Color _color)
	{
		return UnDarken(_color, 0.5f);
	}
}
