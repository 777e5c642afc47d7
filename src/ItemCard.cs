/*
 * Displays one card in a list. Init copies the card's stats, looks up its name, rarity and skill
 * in GameData, and builds a star row sized to the card's maximum stars. Selecting the card swaps
 * the background sprite and shows a check mark in place of the fight badge. The badge itself is
 * created or removed whenever FightFlag is read, depending on whether Access reports the serial
 * number as in the deck. A click passes the card to onClick when a callback is assigned.
 */
using UnityEngine;

public class ItemCard : MonoBehaviour
{
    public UISprite background;
    public UILabel cardName;
    public UILabel cardLevel;
    public UITexture role;
    /// <summary>
    /// Assigned by the owner; OnClick invokes it with this card and does nothing while it is null.
    /// </summary>
    public Callback<ItemCard> onClick;

    private UISprite select;
    /// <summary>
    /// Created and removed only inside the FightFlag getter, so other members read that getter
    /// first and touch this object only when it returned true.
    /// </summary>
    private GameObject fightFlag;
    private UIRepeat star;

    private ushort dbsn;
    private uint sn;

    // card data
    private int skillValue;
    private int newSkillValue;
    private int curLv;
    private int attack;
    private int damage;
    private int starLv;
    private int maxStar;
    private int rare;

    private bool selected;

    public void Init(CardData data)
    {
        Init(data.dbsn, data.attack, data.damage, data.level, data.starLv, data.skillValue, data.sn);
    }

    public void Init(ushort dbsn, int attack, int damage, int level, int starLv, int skillValue, uint sn)
    {
        this.dbsn = dbsn;
        this.sn = sn;
        // Reading FightFlag adds or removes the badge for the new sn, so it must come after sn is
        // assigned; the returned bool is not needed here.
        var f = FightFlag;
        this.skillValue = skillValue;
        this.attack = attack;
        this.damage = damage;
        this.starLv = starLv;
        this.curLv = level;

        var card = GameData.GetCard(dbsn);
        cardName.text = card.name;
        cardName.color = GameData.GetRareColor(card.rare);
        cardLevel.text = "Lv:" + level;
        rare = card.rare;
        int optionValue = GameData.GetSkill(card.skillSN).optionValue;
        // Gives the stored skill value the sign of the skill's optionValue: 5 with optionValue -2
        // becomes -5. A zero on either side leaves it unchanged.
        if (this.skillValue * optionValue < 0)
        {
            this.skillValue *= -1;
        }
        maxStar = card.maxStar;
        SetStar();
    }

    /// <summary>
    /// Builds the star row once and reuses it on later Init calls; a card with maxStar of 0 or less
    /// drops the row. For maxStar 5 and starLv 3, the row shows 5 slots with 3 lit.
    /// </summary>
    private void SetStar()
    {
        if (maxStar > 0)
        {
            if (star == null)
            {
                GameObject obj = new GameObject("star");
                var trans = obj.transform;
                trans.parent = this.transform;
                trans.localPosition = new Vector3(-23, -21, 0);
                star = obj.AddComponent<UIRepeat>();
                // Uses the background's atlas, so the star sprite names must exist in that atlas.
                star.Atlas = background.atlas;
                star.FrontSpriteName = "card_star_lite";
                star.BackSpriteName = "card_star_lite_gray";
                star.ExtendSpriteName = "card_star_lite";
                star.depth = 2;
                star.pivot = UIWidget.Pivot.Left;
            }
            star.TotalCount = maxStar;
            star.Count = StarLevel;
            star.MakePixelPerfect();
        }
        else if (star != null)
        {
            GameObject.Destroy(star.gameObject);
            star = null;
        }
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(this);
        }
    }

    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            selected = value;
            // The background sprite follows the flag on every set, even when the value does not
            // change.
            if (selected)
            {
                background.spriteName = "bg_item_select";
            }
            else
            {
                background.spriteName = "bg_item";
            }

            if (value)
            {
                // The check mark sits at x 72, next to the badge at x 75, so the badge is hidden
                // while the mark shows.
                if (select == null)
                {
                    if (FightFlag)
                    {
                        fightFlag.active = false;
                    }
                    select = NGUITools.AddSprite(this.gameObject, background.atlas, "check_true");
                    select.cachedTransform.localPosition = new Vector3(72, 0, 0);
                    select.depth = 5;
                }
                else
                {
                    select.gameObject.active = true;
                }
            }
            else
            {
                if (FightFlag)
                {
                    fightFlag.active = true;
                }
                // Deselecting destroys the check mark rather than hiding it, and the badge is
                // shown again.
                if (select != null)
                {
                    GameObject.Destroy(select.gameObject);
                }
            }
        }
    }

    public int Level
    {
        get
        {
            return curLv;
        }
        set
        {
            // Only the level and its label change; stars and stats stay as Init set them.
            curLv = value;
            cardLevel.text = "Lv:" + curLv;
        }
    }

    public int SkillValue
    {
        get
        {
            return skillValue;
        }
    }

    public ushort DBSN
    {
        get
        {
            return dbsn;
        }
    }

    public uint SN
    {
        get
        {
            return sn;
        }
    }

    public int Attack
    {
        get
        {
            return attack;
        }
    }

    public int Damage
    {
        get
        {
            return damage;
        }
    }

    public int StarLevel
    {
        get
        {
            return starLv;
        }
    }

    public int MaxStarLv
    {
        get
        {
            return maxStar;
        }
    }

    public int Rare
    {
        get
        {
            return rare;
        }
    }

    /// <summary>
    /// Each read asks Access whether sn is in the deck, adds the badge sprite at x 75 if it is
    /// missing, or destroys it when the card is no longer in the deck, then returns that answer.
    /// </summary>
    public bool FightFlag
    {
        get
        {

            bool inDeck = Access.CheckCardFightFLag(sn);
            if (inDeck)
            {
                if (fightFlag == null)
                {
                    fightFlag = NGUITools.AddSprite(this.gameObject, background.atlas, "card_fight").gameObject;
                    fightFlag.name = "card_fight";
                    fightFlag.GetComponent<UISprite>().cachedTransform.localPosition = new Vector3(75, 0, 0);
                    fightFlag.GetComponent<UISprite>().depth = 2;
                }
            }
            else if (fightFlag != null)
            {
                GameObject.Destroy(fightFlag);
                fightFlag = null;
            }
            return inDeck;
        }
    }

    /// <summary>
    /// Re-enabling may re-create the badge through FightFlag, so a selected card hides it again to
    /// keep it from showing beside the check mark.
    /// </summary>
    void OnEnable()
    {
        if (FightFlag && selected)
        {
            fightFlag.active = false;
        }
    }
}
