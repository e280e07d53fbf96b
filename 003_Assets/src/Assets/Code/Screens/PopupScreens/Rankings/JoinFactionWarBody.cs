/*
 * Page for choosing a faction in the next available war. On each state switch it reads that war,
 * sets the countdown target and fills the grid with the war's participants. It then sets the title
 * and widget clickability depending on whether joining is allowed. A click forwards the faction
 * sku to the container only in JOIN_WAR.
 */
using UnityEngine;

public class JoinFactionWarBody : FactionsWarBody
{
    public UILabel titleLabel;
    public UILabel chooseAFactionLabel;

    FactionsManager.War War
    {
        get
        {
            // Read from the manager on every access rather than cached.
            return InstanceManager.FactionsManager.NextAvailableWar_GetWar();
        }
    }

    protected override void ExtendedOnDestroy()
    {
        chooseAFactionLabel = null;
        chooseAFactionLabel = null;
    }

    protected override void SwitchBody(FactionsWarBodyContainer.EBody _oldBody, FactionsWarBodyContainer.EBody _newBody)
    {
        FactionsManager.War war = War;
        if (war == null)
        {
            // Without a war, the page keeps whatever it showed before.
            FactionsManager.LogError("No war found");
        }
        else
        {
            TimeOverAt = war.TimeOverAt;

            // Only the JOIN_WAR to JOIN_WAR_NOT_ALLOWED transition keeps the existing widgets and
            // just disables them; any other transition, e.g. NONE to JOIN_WAR, rebuilds the grid.
            bool participantsHaveAlreadyBeenSet = (_oldBody == FactionsWarBodyContainer.EBody.JOIN_WAR && _newBody == FactionsWarBodyContainer.EBody.JOIN_WAR_NOT_ALLOWED);
            if (!participantsHaveAlreadyBeenSet)
            {
                FactionOptions_SetParticipants(war.GetParticipantInOrderDefinedByWar(), war.GetAllFactionsScore());
            }

            switch (_newBody)
            {
                case FactionsWarBodyContainer.EBody.JOIN_WAR:
                {
                    if (titleLabel != null) titleLabel.Tid = "TID_FACTION_WAR_JOIN";
                    if (chooseAFactionLabel != null) NGUITools.SetActiveSelf(chooseAFactionLabel.gameObject, true);

                    FactionOptions_SetAllWidgetAreClickable(true);

                } break;

                case FactionsWarBodyContainer.EBody.JOIN_WAR_NOT_ALLOWED:
                {
                    if (titleLabel != null) titleLabel.Tid = "TID_FACTION_WAR_JOIN_WAIT";
                    if (chooseAFactionLabel != null) NGUITools.SetActiveSelf(chooseAFactionLabel.gameObject, false);

                    FactionOptions_SetAllWidgetAreClickable(false);

                } break;
            }
        }
    }

    protected override void FactionOptions_OnOptionClicked(string _sku)
    {
        // The state check ignores clicks that arrive after the page switched to
        // JOIN_WAR_NOT_ALLOWED or was hidden.
        if (body == FactionsWarBodyContainer.EBody.JOIN_WAR && FactionsWarBody.Container != null)
        {
            FactionsWarBody.Container.JoinWar_Request(_sku);
        }
    }
}
