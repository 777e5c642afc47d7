/*
 * Runs a card shop window with three offers. Initialization runs GetShopCards on the manager; on
 * success it enters the window, and ApplyData fills the currency labels, the card slots and one
 * merged portrait atlas. Update shows the refresh countdown and, when it reaches zero, requests a
 * new list once, with sysRefresh blocking repeats for 5 s. A buy button sends OnBuy with force 1;
 * if the server reports full card slots, a confirmation box resends it with force 2. Refresh sends
 * a normal or card-based refresh chosen by the checkboxes, and Dispose frees the atlas.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class WinBuyCard : WinForm
{
    public MouseEventForward btnHelp;
    public UILabel userGold;
    public UILabel userCopper;
    public UILabel about;
    public Card[] cards;
    public ParticleSystem[] particles;
    public UILabel[] prices;
    public GameObject[] buyBtns;
    public GameObject btnRefresh;
    public UILabel coldTime;
    public UILabel refreshTimes;

    /// <summary>
    /// Owns the merged portrait texture, which is replaced on each ApplyData and freed in Dispose.
    /// </summary>
    Material mergeMat;
    /// <summary>
    /// 0 means a normal refresh and 1 or 2 a card refresh; OnActivate sets it.
    /// </summary>
    int curRefresh;
    /// <summary>
    /// The 1-based slot of the card being bought, from 1 to 3.
    /// </summary>
    int selectCard;

    float delta;
    /// <summary>
    /// Set while an automatic refresh is running, so a zero countdown triggers it only once.
    /// </summary>
    bool sysRefresh;

    void Start()
    {
        btnHelp.SetClick(Help);

        for (int i = 0; i < buyBtns.Length; i++)
        {
            // Passes i + 1, so the buttons map to slots 1, 2 and 3.
            buyBtns[i].GetComponent<MouseEventForward>().SetClick(ClickBuyCard, i + 1);            
        } 

        btnRefresh.GetComponent<MouseEventForward>().SetClick(ClickRefresh);
    }

    void Update()
    {
        // Redraws the countdown about twice a second rather than every frame.
        if (delta > 0.5f)
        {
            // coldTime / 60 is integer division, so CeilToInt receives a whole value. For example,
            // 3725 shows 01:02:05.
            int seconds = Access.shopCardList.coldTime % 60;
            int minutes = Mathf.CeilToInt(Access.shopCardList.coldTime / 60) % 60;
            int hours = Mathf.FloorToInt(Access.shopCardList.coldTime / 3600);

            coldTime.text = hours.ToString("d2") + ":" + minutes.ToString("d2") + ":" + seconds.ToString("d2");
            delta = 0f;

            if (Access.shopCardList.coldTime <= 0 && !sysRefresh)
            {
                sysRefresh = true;
                // ResetSystemRefresh runs after 5 s and allows another attempt if the countdown is
                // still zero.
                Manager.StartCoroutine(GetShopCards());
                Invoke("ResetSystemRefresh", 5f);
            }
        }
        else
        {
            delta += Time.deltaTime;
        }
    }

    void ResetSystemRefresh()
    {
        sysRefresh = false;
    }

    public override void Initialization(int value)
    {
        CancelInvoke("DestroySelf");
        Manager.StartCoroutine(GetShopCards());
    }

    IEnumerator GetShopCards()
    {
        float timeout = 0f;
        Access.optionFlag = 0;
        Messenger.Broadcast(MessageType.AppStatusBarEnter, "努力加载中...");
        Client.GetShopCard();

        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
            {
                // On timeout, a window that never became visible removes itself, and the manager's
                // current form is set again.
                if (!Active)
                {
                    DestroySelf();
                    Manager.ChangeCurWinForm(Manager.CurWinForm);
                }
                yield break;
            }

            yield return new WaitForSeconds(0.1f);
        }

        if (Access.optionFlag > 0)
        {
            Enter();
            ApplyData();
            sysRefresh = false;
        }
        else if (Access.optionFlag < 0)
        {
            if (!Active)
            {
                DestroySelf();
                Manager.ChangeCurWinForm(Manager.CurWinForm);
            }
        }

        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }

    void ApplyData()
    {
        userGold.text = Access.user.gold.ToString();
        userCopper.text = Access.user.copper.ToString();

        // Shown in red while coldLimit[2] is nonzero.
        coldTime.color = Access.coldTime.coldLimit[2] == 0 ? Color.white : Color.red;
        refreshTimes.text = Access.shopCardList.refreshNum.ToString();

        Texture2D[] textures = new Texture2D[3];        

        for (int i = 0; i < 3; i++)
        {
            // A slot with dbsn 0 is empty: its parent is hidden and its texture entry stays null.
            if (Access.shopCardList.cards[i].dbsn == 0)
            {
                cards[i].transform.parent.gameObject.SetActiveRecursively(false);
                continue;
            }
            else
            {
                cards[i].transform.parent.gameObject.SetActiveRecursively(true);
            }

            cards[i].Init(Access.shopCardList.cards[i].dbsn, Access.shopCardList.cards[i].attack, Access.shopCardList.cards[i].damage, 0, 0, 0, 0);
            prices[i].text = Access.shopCardList.cards[i].gold.ToString();
            textures[i] = GameData.LoadRole(Access.shopCardList.cards[i].dbsn);
        }

        Texture2D atlas = new Texture2D(512, 512, TextureFormat.RGB24, false);
        // The rects come back in texture order, so rects[i] is the portrait for slot i.
        Rect[] rects = atlas.PackTextures(textures, 1);
        atlas.wrapMode = TextureWrapMode.Clamp;
        atlas.filterMode = FilterMode.Bilinear;
        atlas.anisoLevel = 4;

        foreach (Texture2D tex in textures)
        {
            if (tex != null)
            {
                // The source textures are released once packed: those with a positive instance ID
                // go through Resources.UnloadAsset, and the rest are destroyed.
                if (tex.GetInstanceID() > 0)
                    Resources.UnloadAsset(tex);
                else
                    Destroy(tex);
            }
        }

        // The previous atlas and material are destroyed before the new ones replace them.
        if (mergeMat != null)
        {
            if (mergeMat.mainTexture != null)
                Destroy(mergeMat.mainTexture);

            Destroy(mergeMat);
        }

        mergeMat = new Material(Shader.Find("Unlit/Transparent Colored"));
        mergeMat.mainTexture = atlas;

        for (int i = 0; i < 3; i++)
        {
            if (Access.shopCardList.cards[i].dbsn == 0)
                continue;

            cards[i].role.material = mergeMat;
            cards[i].role.uvRect = rects[i];
        }
    }

    protected override IEnumerator OnEnter()
    {
        yield return new WaitForSeconds(0.2f);
        Manager.ChangeCurWinForm(this);
    }

    public override void Dispose()
    {
        Transform popup = transform.FindChild("pop_buy_card");

        if (popup != null)
        {
            Destroy(popup.gameObject);
        }

        if (mergeMat != null)
        {
            if (mergeMat.mainTexture != null)
                Destroy(mergeMat.mainTexture);

            Destroy(mergeMat);
            mergeMat = null;
        }
    }

    void OnActivate(bool check)
    {
        if (check)
        {
            try
            {
                // Reads the number from the checkbox name. For example, "check_2" gives 2,
                // "check_7" is clamped to 2, and a name that does not parse falls back to 0.
                curRefresh = int.Parse(UICheckbox.current.gameObject.name.Replace("check_", string.Empty));
                curRefresh = Mathf.Clamp(curRefresh, 0, 2);    //0 表示普通刷新，1，2表示战灵刷新（5分钟或者一小时)
            }
            catch
            {
                curRefresh = 0;
            }
        }
    }

    void ClickBuyCard(MouseEventForward mef)
    {
        selectCard = (int)mef.Param;
        StartCoroutine(OnBuy(1));
    }

    void BuyCardForce(bool confirmed)
    {
        if (!confirmed)
            return;

        StartCoroutine(OnBuy(2));
    }

    /// <summary>
    /// 购买卡牌
    /// </summary>
    IEnumerator OnBuy(int force)
    {
        if (selectCard < 1 || selectCard > 3)
            yield break;

        float timeout = 0f;
        Access.optionFlag = 0;
        Messenger.Broadcast(MessageType.AppStatusBarEnter, "请稍候...");
        Client.BuyCard(selectCard, force);

        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
                yield break;

            yield return new WaitForSeconds(0.1f);
        }

        

            if (Access.optionFlag > 0)
            {
                userGold.text = Access.user.gold.ToString();
                userCopper.text = Access.user.copper.ToString();
                // The bought slot stays hidden until the next list arrives.
                cards[selectCard - 1].transform.parent.gameObject.SetActiveRecursively(false);

                // force 1 is a normal purchase that shows the new card. force 2, sent after
                // confirming the full-slot warning, grants the prop whose serial number is the
                // card's rarity plus 1, e.g. rarity 2 gives prop 3.
                if (force == 1)
                {
                    CardData card = new CardData();
                    card.dbsn = Access.buyCardResult.cardDBSN;
                    card.sn = Access.buyCardResult.cardSN;
                    card.attack = Access.buyCardResult.attack;
                    card.damage = Access.buyCardResult.damage;
                    Manager.CardOption.ShowNewCard(card);  //打开新牌演出
                    Manager.CardOption.DisableBtns();
                }
                else if (force == 2)
                {
                    Messenger.Broadcast(MessageType.SystemBoxEnter, "您获得" + GameData.GetProps(cards[selectCard - 1].Rare + 1).name + "×1");
                }
            }
            else if (Access.optionFlag < 0 && Access.jsonResult == (int)ErrorCode.CardSlotFull)
            {
                // The box's answer goes to BuyCardForce, which resends the purchase only on
                // confirmation.
                Messenger.Broadcast(MessageType.SystemBoxEnter, Access.error.content, SystemBoxStyle.Choose,
                    new Callback<bool>(BuyCardForce));
            } 


        Messenger.Broadcast(MessageType.AppStatusBarExit);

    }

    /// <summary>
    /// 刷新战灵库
    /// </summary>
    void ClickRefresh()
    {
        // Normal refreshes stop when none remain; card refreshes still go to the server.
        if (curRefresh == 0 && Access.shopCardList.refreshNum == 0)
        {
            Messenger.Broadcast(MessageType.SystemBoxEnter, "您今日普通刷新的次数已使用完，可使用战灵刷新卡继续刷新！");
        }
        else
        {
            StartCoroutine(OnRefresh());
        }
    }

    IEnumerator OnRefresh()
    {
        float timeout = 0f;
        Access.optionFlag = 0;
        Messenger.Broadcast(MessageType.AppStatusBarEnter, "请稍候...");
        // Sends "coin" for a normal refresh and "card|1" or "card|2" otherwise.
        Client.RefreshCard(curRefresh == 0 ? "coin" : "card|" + curRefresh);

        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
                yield break;

            yield return new WaitForSeconds(0.1f);
        }

        if (Access.optionFlag > 0)
        {
            // A status other than 1 means the refresh was refused because of the cooldown.
            if (Access.shopCardList.status == 1)
            {
                ApplyData();
                
                if (Access.effect)
                {
                    foreach (ParticleSystem p in particles)
                    {
                        p.Play();
                    }
                }
            }
            else
            {
                Messenger.Broadcast(MessageType.TipTool, "[FF0000]刷新冷却中！");
            }
        }
        else
        {
            if (Access.error.errCode == ErrorCode.MoneyNotEnough)
            {
                // Only card refreshes offer a purchase: the prop with serial number 8 + curRefresh
                // (9 or 10), bought with gold. The gold label is updated after a successful
                // purchase.
                if (curRefresh > 0)
                {
                    Messenger.Broadcast(MessageType.SystemBoxEnter, Access.error.content, "购买|取消",
                        new Callback<string>((string input) =>
                        {
                            if (input == "购买")
                            {
                                Manager.BuyOption.Init(8 + curRefresh, "gold",
                                    (bool success, string type, int sn) =>
                                    {
                                        if (success)
                                        {
                                            userGold.text = Access.user.gold.ToString();
                                        }
                                    });
                            }
                        }));
                }
            }
        }

        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }

    void Help()
    {
        Manager.Help.Enter("5|2");
    }

    void Return()
    {
        Manager.ToHome();
    }

    void Home()
    {
        Manager.ToHome();
    }

    public MainHallManager Manager
    {
        get
        {
            // Looks the manager up again only when the cached one is missing or of another type.
            if (manager == null || !(manager is MainHallManager))
            {
                manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
            }

            return (manager as MainHallManager);
        }
    }
}
