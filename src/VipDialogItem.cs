/*
 * Fills one VIP list entry with the level's description and number.
 */
using UnityEngine;

public class VipDialogItem : MonoBehaviour
{

    public UILabel intro;

    public UILabel vip_name;

    public void Init(GameData.VipData data)
    {
        intro.text = data.desc;
        vip_name.text = data.level.ToString();
    }
}
