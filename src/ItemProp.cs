/*
 * Fills a shop row with a name, description and price, either for a gold-priced prop or for a
 * spree entry.
 */
using UnityEngine;

public class ItemProp : MonoBehaviour
{
    public UITexture icon;
    public UILabel gName;
    public UILabel intro;
    public UILabel gold;
    public GameObject btnBuy;

    /// <summary>
    /// 初始化购买金币的物品
    /// </summary>
    public void Init(GameData.Props data)
    {
        // Rows with no gold price are destroyed, but Destroy is deferred, so the labels below are
        // still filled.
        if (data.price[1] == 0)
            Destroy(gameObject);

        gName.text = data.name;
        intro.text = data.intro;
        gold.text = data.price[1].ToString();
    }

    /// <summary>
    /// 初始化连胜信息
    /// </summary>
    public void Init(GameData.Spree data)
    {
        gName.text = data.name;
        intro.text = data.intro;
        gold.text = data.price.ToString();
    }
}
