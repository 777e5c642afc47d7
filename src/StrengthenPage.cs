/*
 * Runs the card strengthening screen. On enable it requests option info, and once the reply sets
 * Access.optionFlag it shows the success rate and its trend. ApplyCard fills the labels from a
 * card: stats, skill, clan skill, copper owned, the cost, and the attack and damage after one more
 * strengthening. Update redraws the cooldown from slot 3 of Access.coldTime about twice a second.
 * The cooldown button offers to clear it for gold through ClearCD, which zeroes the local slots
 * when the clear succeeds.
 */
using UnityEngine;
using System.Collections;

public class StrengthenPage : MonoBehaviour
{
    public GameObject btnStrengthen;
    public GameObject btnClearColdTime;
    public ParticleSystem particle;
    public UICheckbox spendGold;
    public UILabel successRate;
    public UILabel successTrend;
    public UILabel cardRare;
    public UILabel cardLv;
    public UILabel cardAtk;
    public UILabel cardDmg;
    public UILabel cardSkill;
    public UILabel cardClanSkill;
    public UILabel coldTimeLabel;
    public UILabel copper;
    public UILabel spend;
    public UILabel strengthrnEffect;
    public Card card;

    /// <summary>
    /// Seconds since the cooldown label was last redrawn.
    /// </summary>
    private float delta;

    void OnEnable()
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        StartCoroutine(GetStrengthenInfo());
        // The gold checkbox is hidden on every enable.
        spendGold.gameObject.SetActiveRecursively(false);
    }

    void Start()
    {
        // Hooked in Start, so the handler is attached once while the info request repeats on each
        // enable.
        btnClearColdTime.GetComponent<MouseEventForward>().SetClick(ClickColdTime);
    }

    IEnumerator GetStrengthenInfo()
    {
        // Disabled while the request is pending and enabled again after a reply arrives.
        btnStrengthen.GetComponent<BoxCollider>().enabled = false;
        float timeout = 0;
        Access.optionFlag = 0;
        Client.GetOptionInfo();
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30)
            {
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            successRate.text = Access.strengthen.successRate.ToString() + "%";
            // A rate above 70 shows green, above 35 up to 70 yellow, and anything lower red;
            // exactly 70 is yellow.
            if (Access.strengthen.successRate > 70)
            {
                successRate.color = Color.green;
            }
            else if (Access.strengthen.successRate > 35)
            {
                successRate.color = Color.yellow;
            }
            else
            {
                successRate.color = Color.red;
            }
            if (Access.strengthen.trend > 0)
            {
                successTrend.color = Color.green;
                successTrend.text = "上升中";
            }
            else if (Access.strengthen.trend < 0)
            {
                successTrend.color = Color.red;
                successTrend.text = "下降中";
            }
            else
            {
                successTrend.color = Color.white;
                successTrend.text = "平稳中";
            }
        }
        // A nonzero cooldown limit in slot 3 turns the label red; Update turns it white once the
        // remaining time reaches zero.
        coldTimeLabel.color = Access.coldTime.coldLimit[3] != 0 ? Color.red : Color.white;
        Messenger.Broadcast(MessageType.AppStatusBarExit);
        btnStrengthen.GetComponent<BoxCollider>().enabled = true;
    }

    void Update()
    {
        // Redraws about every half second; the frame that redraws resets delta without adding its
        // own time.
        if (delta > 0.5f)
        {
            // Slot 3 holds seconds remaining, so 3725 gives 01:02:05. Hours do not wrap, so 100
            // hours prints as 100.
            int s = Access.coldTime.coldTime[3] % 60;
            int m = Access.coldTime.coldTime[3] / 60 % 60;
            int h = Access.coldTime.coldTime[3] / 3600;
            coldTimeLabel.text = h.ToString("d2") + ":" + m.ToString("d2") + ":" + s.ToString("d2");
            if (Access.coldTime.coldTime[3] == 0)
            {
                coldTimeLabel.color = Color.white;
            }
            delta = 0;
        }
        else
        {
            delta += Time.deltaTime;
        }
    }

    public void ApplyCard(CardData data)
    {
        // The old material is released with the same rule as elsewhere: a texture with a positive
        // instance ID is unloaded through Resources, any other is destroyed, then the material
        // itself.
        Material material = card.role.material;
        if (material != null)
        {
            if (material.mainTexture != null)
            {
                if (material.mainTexture.GetInstanceID() > 0)
                {
                    Resources.UnloadAsset(material.mainTexture);
                }
                else
                {
                    Destroy(material.mainTexture);
                }
            }
            Destroy(material);
        }
        material = new Material(Shader.Find("Unlit/Transparent Colored"));
        material.mainTexture = GameData.LoadRole(data.dbsn);

        card.Init(data);
        cardRare.text = GetRareString(card.Rare);
        cardRare.color = GameData.GetRareColor(card.Rare);
        cardLv.text = data.level.ToString();
        cardAtk.text = card.FinalAttack.ToString();
        cardDmg.text = card.FinalDamage.ToString();
        cardSkill.text = card.skillLabel.text;
        // Below the activation level, the clan skill is replaced by a note naming that level.
        cardClanSkill.text = card.Level < GameData.SkillActiveLevel ? "战灵" + GameData.SkillActiveLevel + "级激活" : GameData.GetClan(card.Clan).skill;
        card.role.material = material;

        copper.text = Access.user.copper.ToString();
        // The cost depends on the card's level and rarity.
        spend.text = GameData.GetStrengthSpend(data.level, card.Rare).ToString();
        // The preview adds AtkGrow and DmgGrow to the base attack and damage.
        strengthrnEffect.text = "攻击:" + (card.Attack + card.AtkGrow) + "  伤害:" + (card.Damage + card.DmgGrow);
    }

    public void StrengthenDoneCheck(UpgradeCard data)
    {
        // Only the cooldown colour is refreshed here; Update keeps the label text current.
        coldTimeLabel.color = Access.coldTime.coldLimit[3] != 0 ? Color.red : Color.white;
    }

    private void ClickColdTime()
    {
        // Prompts only while time remains. The quoted price is the minutes rounded up, so 61
        // seconds shows 2 gold.
        if (Access.coldTime.coldTime[3] > 0)
        {
            Messenger.Broadcast(MessageType.SystemBoxEnter, "强化冷却中！是否花费" + Mathf.CeilToInt(Access.coldTime.coldTime[3] / 60.0f) + "金币清除强化冷却时间？", SystemBoxStyle.Choose,
               new Callback<bool>(flag =>
               {
                   // Declining leaves the cooldown as it is.
                   if (flag)
                   {
                       StartCoroutine(ClearCD());
                   }
               }));
        }
    }

    IEnumerator ClearCD()
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        float timeout = 0;
        Access.optionFlag = 0;
        // A reply sets optionFlag, and a positive value means the clear succeeded.
        Client.ClearCD("zqh_cd", "clear");
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30)
            {
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            Messenger.Broadcast<string>(MessageType.TipTool, "强化冷却清除成功，花费" + Access.clearCdResult.spendGold + "金币。");
            // Zeroing both slots locally lets Update show 00:00:00 in white without another
            // request.
            Access.coldTime.coldTime[3] = 0;
            Access.coldTime.coldLimit[3] = 0;
        }
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }

    /// <summary>
    /// Rarity 0 and any value outside 1 to 4 share the first label.
    /// </summary>
    private string GetRareString(int rare)
    {
        switch (rare)
        {
            case 0: default: return "普通";
            case 1: return "精良";
            case 2: return "优秀";
            case 3: return "传说";
            case 4: return "史诗";
        }
    }
}
