/*
 * Fills the player's own rank row from a PlayerInfo with rank, nickname and level; the merit label
 * is always set to "0", and the icon and card textures are not touched.
 */
using UnityEngine;

/// <summary>
/// 排行榜item自己
/// </summary>
public class ItemMeRank : MonoBehaviour
{
    public UITexture user_icon;//图标
    public UILabel rank;//当前名次
    public UILabel player_name;//玩家名字
    public UILabel level;//玩家等级
    public UILabel merit_number;//功勋
    public UITexture[] role;//卡牌

    public void Init(PlayerInfo me)
    {
        rank.text = me.rank.ToString();
        player_name.text = me.nickName;
        level.text = me.level.ToString();
        merit_number.text = "0";
    }
}
