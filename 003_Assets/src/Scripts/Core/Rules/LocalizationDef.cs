using System.Collections.Generic;

public class LocalizationDef
{
	public string sku;
	public string txtName;
	public string isoCode;
	public string iconName;
	public string tidName;

	public LocalizationDef(DefinitionNode def)
	{
		sku = def.sku;
		txtName = def.Get("txtName");
		isoCode = def.Get("isoCode");
		iconName = def.Get("iconName");
		tidName = def.Get("tidName");
	}

	public static List<string> GetSkuList()
	{
		// The settings ask for the languages at the first frame, before the loading scene loads the definitions.
		if (!DefinitionsManager.Instance.IsReady()) DefinitionsManager.Instance.LoadDefinitions();
		return DefinitionsManager.Instance.GetSkuList("localization");
	}
}
