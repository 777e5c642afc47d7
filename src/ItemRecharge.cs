/*
 * Shows one recharge option: Init keeps the GameData.Recharge, shows its rmb, gold and handsel
 * amounts, and wires the button to BtnRecharge, which chooses a payment route by what the SDK
 * offers.
 */
using UnityEngine;

/// <summary>
/// 充值单元
/// </summary>
public class ItemRecharge : MonoBehaviour
{
    public UILabel rmb_amount;
    public UILabel gold_amount;
    public UILabel handsel_amout;
    public GameObject btn_recharge;
    public bool is91 = false;

    private GameData.Recharge mData;

    public void Init(GameData.Recharge data)
    {
        mData = data;
        // The suffix is appended only when is91 is true; otherwise the label shows the bare rmb
        // value.
        rmb_amount.text = mData.rmb + (is91?"个91豆":string.Empty);
        gold_amount.text = mData.gold.ToString();
        handsel_amout.text = mData.handsel.ToString();
        btn_recharge.GetComponent<MouseEventForward>().SetClick(BtnRecharge);
    }

    void BtnRecharge()
    {
        // Routes are tried in order: with HasFLSDK the amount goes to the recharge-type window,
        // else HasPay pays directly, otherwise OtherPay is used.
        if (SDKComponent.HasFLSDK)
        {
            MainHallManager Manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
            if (Manager != null) Manager.ShowWinForm(WinFormStyle.WinRechargeType, mData.rmb); 
        }
        else if (SDKComponent.HasPay)
        {
            SDKComponent.Pay(mData.rmb, string.Empty);
        }
        else
        {
            SDKComponent.OtherPay(mData.rmb);
        }
    }
}
