/*
 * Popup showing what a premium-currency payment converts into. Setup writes the text and the PC
 * price on the buy button, then shows a group for SC and for each resource R1 to R3 with its
 * amount. Groups with zero or less are hidden, and DistributeArea lays out the rest. OnBuy makes
 * no purchase itself; it calls onResponseBuy once and closes.
 */
using UnityEngine;

public class PopupBuySC : Popup
{
	// -------------------------------------------
	// Constants
	// -------------------------------------------

	// -------------------------------------------
	// Inspector parameters
	// -------------------------------------------
	public UILabel m_title;
	public UILabel m_text;
	public UILabel m_buyButtonLabel;

	public GameObject m_packSCGroup;
	public UILabel m_packSCAmount;
    public GameObject m_packR1Group;
    public UILabel m_packR1Amount;
	public GameObject m_packR2Group;
    public UILabel m_packR2Amount;
	public GameObject m_packR3Group;
    public UILabel m_packR3Amount;
    public DistributeArea m_distributeArea;

    public delegate void ResponseBuy();
    public ResponseBuy onResponseBuy;

	// -------------------------------------------
	// Private variables
	// -------------------------------------------
	bool canBuy = true;

	// -------------------------------------------
	// Public methods
	// -------------------------------------------
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_title = null;
		m_text = null;
		m_buyButtonLabel = null;
	}


	// -------------------------------------------
	// Callbacks
	// -------------------------------------------
	public void OnClose()
	{
		Close();
	}

	public void OnBuy()
	{
		if (!canBuy)
		{
			return;
		}
		canBuy = false;

		if (onResponseBuy != null)
		{
			onResponseBuy();
		}

		Close();
    }

	// -------------------------------------------
	// Public methods
	// -------------------------------------------
	public void Setup(SSString text, long pcPrice, long scConvertion, long r1Convertion, long r2Convertion, long r3Convertion)
	{
		m_text.ssString = text;

		m_buyButtonLabel.text = pcPrice.ToString();

		SetupGroup(scConvertion, m_packSCGroup, m_packSCAmount);
		SetupGroup(r1Convertion, m_packR1Group, m_packR1Amount);
        SetupGroup(r2Convertion, m_packR2Group, m_packR2Amount);
        SetupGroup(r3Convertion, m_packR3Group, m_packR3Amount);

        // Runs after every group's visibility is set, so the layout sees the final set of groups.
        m_distributeArea.Distribute();
    }

	/// <summary>
	/// A positive amount shows the group with that number, for example 250 shows "250"; zero or a
	/// negative amount hides the group.
	/// </summary>
	private void SetupGroup(long convertion, GameObject group, UILabel text)
    {
        if (convertion > 0)
        {
            group.SetActive(true);
            text.text = convertion.ToString();
        }
        else
        {
            group.SetActive(false);
        }
    }
}
