/*
 * Fills one exchange-list row with an item's name, description and required score, and colours
 * role items by rarity.
 */
using UnityEngine;

public class ItemExchange : MonoBehaviour
{
    public UITexture icon;
    public UILabel gName;
    public UILabel intro;
    public UILabel condition;
    public GameObject btnExchange;

    /// <summary>
    /// 初始化兑换物品
    /// </summary>
    public void Init(GameData.ScoreProps data)
    {
        gName.text = data.name;

        if (data.type == "char" || data.type == "rare")
        {
            // For "char" the rarity comes from the card data; for "rare" the value is the rarity
            // itself. A nonzero rarity that maps to white is drawn black with no shadow; every
            // other case gets a black shadow.
            int rareValue = data.type == "char" ? GameData.GetCard((ushort)data.value).rare : data.value;
            gName.color = GameData.GetRareColor(rareValue);

            if (gName.color == Color.white && rareValue != 0)
                gName.color = Color.black;
            else
            {
                gName.effectStyle = UILabel.Effect.Shadow;
                gName.effectColor = Color.black;
                gName.effectDistance = new Vector2(0.5f, 0.5f);
            }
        }

        intro.text = data.intro;

        condition.text = "战功:" + data.score;
    }
}
