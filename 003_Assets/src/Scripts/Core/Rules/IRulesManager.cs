/// <summary>
/// Declares one lookup, GetPricePC, giving an int for a DefinitionNode.
/// </summary>
public interface IRulesManager
{
	int GetPricePC(DefinitionNode def);
}
