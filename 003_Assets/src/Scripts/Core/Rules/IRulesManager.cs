// What PopupPlunder asks of the rules.
public interface IRulesManager
{
    int GetPricePC(DefinitionNode def);
}
