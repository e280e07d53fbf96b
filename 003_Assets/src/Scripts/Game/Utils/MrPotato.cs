/*
 * Recolours named parts by setting the color of every UIWidget under each part's GameObject. A
 * named FixedConfig supplies exact colours, or a random pick supplies an index into each part's
 * validColors; SetAs chooses between the two. Parts and config entries are matched by name only.
 */
using UnityEngine;
using System.Collections.Generic;

public class MrPotato : MonoBehaviour 
{
	[System.Serializable]
	public class PotatoPart
	{
		public string name;
		public GameObject part;

		/// <summary>
		/// Parts built with the constructor start with white at index 0.
		/// </summary>
		public List<Color> validColors = new List<Color>();

		public PotatoPart(string _name, GameObject _object)
		{
			name = _name;
			part = _object;

			//Init with color white
			validColors.Add(Color.white);
		}
		
		public void SetColor(Color c)
		{
			if (part != null) 
			{
				// Includes widgets on the part object itself. A null part makes this a no-op.
				UIWidget[] objs = part.GetComponentsInChildren<UIWidget>();
				foreach (UIWidget obj in objs) 
				{
					obj.color = c;
				}
			}
		}

		public void SetColor(int index)
		{
			// Indices at or beyond the list size are ignored, and a negative index would throw.
			if (index < validColors.Count) 
			{
				SetColor(validColors[index]);
			}
		}
	}

	[System.Serializable]
	public class ColorByIndex
	{
		public string name;
		public int index;
		public ColorByIndex (string _name, int _index)
		{
			name = _name;
			index =_index;
		}
	}

	[System.Serializable]
	public class ColorConfig
	{
		public string name;
		public Color color;
		public ColorConfig (string _name, Color _color)
		{
			name = _name;
			color =_color;
		}
	}

	[System.Serializable]
	public class FixedConfig
	{
		public string name;
		public List<ColorConfig> colors = new List<ColorConfig>();

		public void Reshape (List<PotatoPart> potatoParts)
		{
			// Rebuilds colors in potatoParts order: entries are kept by name, new parts get white,
			// and entries for removed parts are dropped. For example, [Hat red, Eyes blue] with
			// parts [Eyes, Nose] becomes [Eyes blue, Nose white].
			List<ColorConfig> formerColors = new List<ColorConfig>(colors);
			colors.Clear();

			foreach (PotatoPart part in potatoParts) 
			{
				bool toAdd = false;
				for (int t = formerColors.Count, i = 0; i < t && !toAdd; i++) 
				{
					if (formerColors[i].name == part.name)
					{
						toAdd = true;
						colors.Add(formerColors[i]);
						break;
					}
				}

				if (!toAdd)
				{
					colors.Add(new ColorConfig(part.name, Color.white));
				}
			}
		}

		public FixedConfig GetClone()
		{
			FixedConfig fixedConfigCloned = new FixedConfig ();
			
			fixedConfigCloned.name = name;
			
			fixedConfigCloned.colors = new List<ColorConfig> ();
			
			foreach (var color in colors) 
			{
				// Makes new ColorConfig objects, so editing the clone leaves this config
				// untouched.
				fixedConfigCloned.colors.Add(new ColorConfig (color.name, color.color));
			}

			return fixedConfigCloned;
		}
	}


	public List<PotatoPart> potatoParts = new List<PotatoPart>();

	public List<FixedConfig> configs = new List<FixedConfig>();

	public void SetAs(string _name)
	{

		// "random" is never looked up in configs. An unknown name changes nothing.
		if (_name != "random") 
		{
			foreach (FixedConfig config in configs) 
			{
				if (config.name == _name) {
					SetConfig(config.colors);
					break;
				}
			}
		} 
		else 
		{
			SetRandom ();
		}
	}

	public void SetRandom()
	{
		List<ColorByIndex> colors = new List<ColorByIndex>();
		foreach (PotatoPart part in potatoParts) 
		{
			// The upper bound is exclusive, so the index stays inside validColors. An empty list
			// yields 0, which SetColor(int) then ignores.
			colors.Add(new ColorByIndex(part.name, Random.Range(0, part.validColors.Count)));
		}

		SetConfig (colors);
	}

	public void SetConfig(List<MrPotato.ColorByIndex> colors)
	{
		int t = colors.Count;
		for (int c = 0; c < t; c++) 
		{
			int tt = potatoParts.Count;
			// Every part with a matching name is coloured, so duplicate part names all change.
			// Entries that name no part are ignored.
			for (int cc = 0; cc < tt; cc++) 
			{
				if (potatoParts[cc].name == colors[c].name)
				{
					potatoParts[cc].SetColor(colors[c].index);
				}
			}
		}
	}

	public void SetConfig(List<MrPotato.ColorConfig> colors)
	{
		int t = colors.Count;
		for (int c = 0; c < t; c++) 
		{
			int tt = potatoParts.Count;
			for (int cc = 0; cc < tt; cc++) 
			{
				if (potatoParts[cc].name == colors[c].name)
				{
					potatoParts[cc].SetColor(colors[c].color);
				}
			}
		}
	}

	public void AddPart(GameObject _part)
	{
		PotatoPart part = new PotatoPart(_part.name, _part);
		potatoParts.Add(part);
	}

	public bool HasConfig(string configName)
	{
		foreach (FixedConfig cfg in configs) 
		{
			// Searches configs only, so HasConfig("random") is false even though SetAs accepts it.
			if (cfg.name == configName) 
			{
				return true;
			}
		}
		return false;
	}
}
