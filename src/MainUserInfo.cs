/*
 * Fills the main hall's player panel from Access data and keeps the hall buttons' badges and glows
 * in step with it. OnEnable redraws the panel at once and asks the server for fresh data only when
 * an earlier enable happened at least 3 seconds before. It also listens for UpadteUserInfo so that
 * UpdateExtInfo reruns when new data arrives. UpdateExtInfo adds or removes a number badge, a
 * pulsing glow from AddGlow and a rotate animation on each hall button, according to counters in
 * Access.userUpdate and Access.coldTime. Update reruns UpdateOnlinePrizeShow about every half
 * second to redraw the online-prize countdown and switch the online button's state.
 */
using UnityEngine;
using Debug = UnityDebugger.Debugger;

public class MainUserInfo : MonoBehaviour
{
    public MainHallManager manager;

    public UISprite userIcon;
    public UILabel userName;
    public UILabel level;
    public UILabel merit;
    public UILabel life;
    public UILabel token;
    public UISlider exp;
    public UILabel gold;
    public UILabel copper;
    public GameObject[] treasure;
    public UILabel online_time;
 
    public UIGrid btnGrid;
    public UIGrid leftBtnGrid;    

    private bool canUpdateUserInfo;
    /// <summary>
    /// 0 means no state has been applied yet, which forces the next UpdateOnlinePrizeShow to apply
    /// one.
    /// </summary>
    private int onlinePrizeStatus = 0;  // 1倒计时，2 可领取  3不可领
    private float delta = 0;

    /// <summary>
    /// With a VIP level, the VIP button reads "vip" plus the level, and the left column moves to y
    /// -120 with 60-unit rows. Without one, the button is hidden and the column uses y -135 with
    /// 70-unit rows. UpdateExtInfo repeats this from Access.userUpdate.vipLv.
    /// </summary>
    private void Start()
    {
        GameData.WriteTexture(userIcon, GameData.LoadUserIcon(Access.user.userAvatar, Access.user.vip, false));
        level.GetComponent<MouseEventForward>().SetClick(ClickLevel);
        merit.GetComponent<MouseEventForward>().SetClick(ClickMerit);
        life.GetComponent<MouseEventForward>().SetClick(ClickLife);
        token.GetComponent<MouseEventForward>().SetClick(ClickToken);
        copper.GetComponent<MouseEventForward>().SetClick(ClickCopper);
        gold.GetComponent<MouseEventForward>().SetClick(ClickGold);

        if (Access.user.vip > 0)
        {
            manager.btnVip.transform.FindChild("Label").GetComponent<UILabel>().text = "vip" + Access.user.vip;
            leftBtnGrid.transform.localPosition = new Vector3(-430, -120, 0);
            leftBtnGrid.cellHeight = 60;
            leftBtnGrid.RepositionNow();
        }
        else
        {
            manager.btnVip.SetActiveRecursively(false);
            leftBtnGrid.transform.localPosition = new Vector3(-430, -135, 0);
            leftBtnGrid.cellHeight = 70;
            leftBtnGrid.RepositionNow();
        }
    }

    /// <summary>
    /// canUpdateUserInfo is set only by an Invoke 3 s after an enable. The first enable therefore
    /// shows local data only, and a later one also sends Client.UpdateUserInfo.
    /// </summary>
    private void OnEnable()
    {
        if (canUpdateUserInfo)
        {
            Client.UpdateUserInfo();
            canUpdateUserInfo = false;
        }

        if (!IsInvoking("CanUpdateUserInfo"))
            Invoke("CanUpdateUserInfo", 3);

        UpdateUserInfo();  

        // The listener is added on every enable and removed on disable.
        Messenger.AddListener(MessageType.UpadteUserInfo, UpdateExtInfo);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(MessageType.UpadteUserInfo, UpdateExtInfo);
    }

    private void CanUpdateUserInfo()
    {
        canUpdateUserInfo = true;
    }

    /// <summary>
    /// 更新用户信息中与服务器交互得到的信息
    /// </summary>    
    private void UpdateExtInfo()
    {
        gold.text = Access.user.gold.ToString();
        copper.text = Access.user.copper.ToString();
        // Reactivates every button under btnGrid. The checks below hide again the buttons whose
        // data says so, then reposition the grid.
        btnGrid.gameObject.SetActiveRecursively(true);
        btnGrid.RepositionNow();
        /*--------------------红点提示------------------*/
        // 聊天
        Transform nmb = manager.btnCommunity.transform.FindChild("new_message_num");
        // The badge is a child named new_message_num pinned at the top-right corner of the
        // button's widget bounds. It holds a TopRight-pivot sprite at depth 5 and a label at depth
        // 6, shifted half the sprite's size left and down onto its centre. Later calls only
        // reactivate the badge and update the number, and a zero count destroys it.
        if (Access.userUpdate.newMessageNum > 0)
        {
            if (nmb == null)
            {
                GameObject newMsgNum = NGUITools.AddChild(manager.btnCommunity, "new_message_num");
                newMsgNum.transform.localPosition = NGUIMath.CalculateRelativeWidgetBounds(manager.btnCommunity.transform, manager.btnCommunity.transform).max;
                UISprite us = NGUITools.AddSprite(newMsgNum, userIcon.atlas, "bg_number");
                us.pivot = UIWidget.Pivot.TopRight;
                us.depth = 5;
                UILabel lb = NGUITools.AddWidget<UILabel>(newMsgNum);
                lb.font = userName.font;
                lb.depth = 6;
                lb.maxLineCount = 1;
                lb.cachedTransform.localPosition = new Vector3(-us.cachedTransform.localScale.x * 0.5f, -us.cachedTransform.localScale.y * 0.5f, 0);
                lb.text = Access.userUpdate.newMessageNum.ToString();
                lb.MakePixelPerfect();
            }
            else
            {
                nmb.gameObject.SetActiveRecursively(true);
                nmb.GetComponentInChildren<UILabel>().text = Access.userUpdate.newMessageNum.ToString();
            }
        }
        else if (nmb != null)
            Destroy(nmb.gameObject);


        // boss光效
        Transform glow = manager.btnBoss.transform.FindChild("glow");
        // Each highlighted button follows the same pattern. If its counter is set, the child named
        // glow is added or reactivated and the rotate animation starts once. Otherwise the glow is
        // destroyed and the animation removed.
        if (Access.userUpdate.boss != 0)
        {
            if (glow == null)
            {
                AddGlow(manager.btnBoss, "btn_boss_glow");
            }
            else
            {
                glow.gameObject.active = true;
            }
            if (!ActiveAnima.IsPlaying(manager.btnBoss))
                ActiveAnima.Begin(manager.btnBoss, new Vector3(0, 0, 300), ActiveAnima.Style.Rotate, 2);
        }
        else
        {
            if (glow != null)
                Destroy(glow.gameObject);
            if (ActiveAnima.IsPlaying(manager.btnBoss))
                ActiveAnima.Remove(manager.btnBoss);
            btnGrid.RepositionNow();
        }

        // 活跃光效
        glow = manager.btnActivity.transform.FindChild("glow");
        if (Access.userUpdate.livenessPrizeNum > 0)
        {
            if (glow == null)
            {
                AddGlow(manager.btnActivity, "btn_liveness_glow");
            }
            else
            {
                glow.gameObject.active = true;
            }
            if (!ActiveAnima.IsPlaying(manager.btnActivity))
                ActiveAnima.Begin(manager.btnActivity, new Vector3(0, 0, 300), ActiveAnima.Style.Rotate, 2);
        }
        else
        {
            if (glow != null)
                Destroy(glow.gameObject);
            if (ActiveAnima.IsPlaying(manager.btnActivity))
                ActiveAnima.Remove(manager.btnActivity);
        }


        // Zero matches none of the three states, so the next call always runs
        // ChangeOnlinePrizeStatus and reapplies the online button after the grid reactivation
        // above.
        onlinePrizeStatus = 0;

        UpdateOnlinePrizeShow();      
            
        // 新手转盘
        if (manager.btnDial != null)
        {
            glow = manager.btnDial.transform.FindChild("glow");
            if (Access.coldTime.surplusDialCount > 0)
            {
                if (glow == null)
                {
                    AddGlow(manager.btnDial, "btn_dial_glow");
                }
                else
                {
                    glow.gameObject.active = true;
                }
                if (!ActiveAnima.IsPlaying(manager.btnDial))
                    ActiveAnima.Begin(manager.btnDial, new Vector3(0, 0, 300), ActiveAnima.Style.Rotate, 2);

                manager.btnDial.SetActiveRecursively(true);
            }
            else
            {
                if (glow != null)
                    Destroy(glow.gameObject);
                if (ActiveAnima.IsPlaying(manager.btnDial))
                    ActiveAnima.Remove(manager.btnDial);

                // With no spins left the dial button is hidden and the grid closes the gap.
                manager.btnDial.SetActiveRecursively(false);
                btnGrid.RepositionNow();
            }
        }

        // 首冲红包
        if (manager.btnFirstRecharge != null)
        {
            glow = manager.btnFirstRecharge.transform.FindChild("glow");
            // Any value other than 0 or 1 destroys the red-bag button and nulls the field, so
            // later calls skip this block for good.
            if (Access.userUpdate.firstRecharge == 1 || Access.userUpdate.firstRecharge == 0)
            {
                if (glow == null)
                {
                    AddGlow(manager.btnFirstRecharge, "btn_red_bag_glow");
                }
                else
                {
                    glow.gameObject.active = true;
                }
                if (!ActiveAnima.IsPlaying(manager.btnFirstRecharge))
                    ActiveAnima.Begin(manager.btnFirstRecharge, new Vector3(0, 0, 300), ActiveAnima.Style.Rotate, 2);
            }
            else
            {
                Destroy(manager.btnFirstRecharge);
                manager.btnFirstRecharge = null;
            }
        }

        // VIP
        if (Access.userUpdate.vipLv > 0)
        {
            // Redraws the avatar with the current VIP level, since Start drew it from
            // Access.user.vip.
            GameData.WriteTexture(userIcon, GameData.LoadUserIcon(Access.user.userAvatar, Access.userUpdate.vipLv, false));
            manager.btnVip.SetActiveRecursively(true);
            manager.btnVip.transform.FindChild("Label").GetComponent<UILabel>().text = "vip" + Access.userUpdate.vipLv;
            leftBtnGrid.transform.localPosition = new Vector3(-430, -120, 0);
            leftBtnGrid.cellHeight = 60;
            leftBtnGrid.RepositionNow();
        }
        else
        {
            manager.btnVip.SetActiveRecursively(false);
            leftBtnGrid.transform.localPosition = new Vector3(-430, -135, 0);
            leftBtnGrid.cellHeight = 70;
            leftBtnGrid.RepositionNow();
        }

        // 冲级奖励可领取
        Transform newLvReward = manager.btnBag.transform.FindChild("new_level_reward");
        // Built like the chat badge, but on the bag button and always showing "!" rather than a
        // count.
        if (Access.userUpdate.levelReward > 0)
        {
            if (newLvReward == null)
            {
                GameObject newLevelReward = NGUITools.AddChild(manager.btnBag, "new_level_reward");
                newLevelReward.transform.localPosition = NGUIMath.CalculateRelativeWidgetBounds(manager.btnBag.transform, manager.btnBag.transform).max;
                UISprite us = NGUITools.AddSprite(newLevelReward, userIcon.atlas, "bg_number");
                us.pivot = UIWidget.Pivot.TopRight;
                us.depth = 5;
                UILabel lb = NGUITools.AddWidget<UILabel>(newLevelReward);
                lb.font = userName.font;
                lb.depth = 6;
                lb.maxLineCount = 1;
                lb.cachedTransform.localPosition = new Vector3(-us.cachedTransform.localScale.x * 0.5f, -us.cachedTransform.localScale.y * 0.5f, 0);
                lb.text = "!";
                lb.MakePixelPerfect();
            }
            else
            {
                newLvReward.gameObject.SetActiveRecursively(true);
                newLvReward.GetComponentInChildren<UILabel>().text = "!";                
            }
        }
        else if (newLvReward != null)
            Destroy(newLvReward.gameObject);       
    }

    /// <summary>
    /// Names the sprite "glow" so the FindChild("glow") lookups above find it. The alpha tween runs
    /// from 1 to 0 over 0.5 s in ping-pong, so it pulses until destroyed or deactivated.
    /// </summary>
    private void AddGlow(GameObject btn, string glowSpriteName)
    {
        UISprite us = NGUITools.AddSprite(btn, userIcon.atlas, glowSpriteName);
        us.name = "glow";
        us.depth = 5;
        TweenAlpha ta = us.gameObject.AddComponent<TweenAlpha>();
        ta.duration = 0.5f;
        ta.from = 1;
        ta.to = 0;
        ta.style = UITweener.Style.PingPong;
        ta.Play(true);
    }

    /// <summary>
    /// 更新用户信息
    /// </summary>
    public void UpdateUserInfo()
    {
        userName.text = Access.user.account;
        level.text = "Lv:" + Access.user.level;
        // Fraction of the experience needed for level + 1, computed as floats. For example, 150 of
        // 600 gives 0.25.
        exp.sliderValue = (float)GameData.CurExp / (float)GameData.GetExp(Access.user.level + 1);
        merit.text = "" + Access.user.score;
        life.text = Access.user.life + "";
        token.text = Access.user.token + "";
        UpdateExtInfo();
        UpdateOnlinePrizeShow();   

        // Slot i uses treasure[i] with children t_i and t_i_bg, so treasure needs at least as many
        // entries as Access.user.equip. A treasure sn of 0 marks an empty slot: its icon is
        // hidden, its background becomes treasure_bg_1 and a click opens the treasure window. A
        // filled slot passes its sn to ClickTreasure.
        if (Access.user.equip != null)
        {
            for (int i = 0; i < Access.user.equip.Length; i++)
            {
                if (GameData.GetTreasure(Access.user.equip[i]).sn != 0)
                {
                    treasure[i].transform.FindChild("t_" + i).gameObject.SetActiveRecursively(true);
                    GameData.WriteTexture(treasure[i].transform.FindChild("t_" + i).GetComponent<UISprite>(), GameData.LoadTreasureLiteWithFrame(Access.user.equip[i], false));
                    treasure[i].transform.FindChild("t_" + i + "_bg").GetComponent<UISprite>().spriteName = "treasure_bg_0";                    
                    treasure[i].GetComponent<MouseEventForward>().SetClick(ClickTreasure, Access.user.equip[i]);
                }
                else
                {
                    treasure[i].transform.FindChild("t_" + i).gameObject.SetActiveRecursively(false);
                    treasure[i].transform.FindChild("t_" + i + "_bg").GetComponent<UISprite>().spriteName = "treasure_bg_1";                  
                    treasure[i].GetComponent<MouseEventForward>().SetClick(ClickNoTreasure, i);
                }
            }
        }
    }   

    /// <summary>
    /// 点击玩家身上装备栏上的特战
    /// </summary>
    private void ClickTreasure(MouseEventForward mef)
    {
        // Param holds the sn set in UpdateUserInfo. attribute[0] picks the title's rarity colour
        // and attribute[2] the type text.
        int sn = (int)mef.Param;
        GameData.Treasure t = GameData.GetTreasure(sn);
        string title = GameData.GetRareColorString(t.attribute[0]) + t.name;     
        string content = "类型:" + GameData.GetTreasueType(t.attribute[2]) + "\n效果:" + t.intro;
        Messenger.Broadcast<string, string>(MessageType.TipTool, title, content);
    }

    /// <summary>
    /// 点击空装备栏
    /// </summary>
    private void ClickNoTreasure(MouseEventForward mef)
    {
        manager.ShowWinForm(WinFormStyle.WinTreasure);
    }

    private void ClickLevel()
    {
        // Shows the same numbers as the exp bar, for example "[@]150/600".
        Messenger.Broadcast<string>(MessageType.TipTool, "[@]" + GameData.CurExp + "/" + GameData.GetExp(Access.user.level + 1));
    }

    private void ClickGold()
    {
        Messenger.Broadcast<string>(MessageType.TipTool, "[@]金币");
    }

    private void ClickCopper()
    {
        Messenger.Broadcast<string>(MessageType.TipTool, "[@]铜币");
    }

    private void ClickMerit()
    {
        Messenger.Broadcast<string>(MessageType.TipTool, "[@]战功，可在商城兑换道具和战灵");
    }

    private void ClickToken()
    {
        Messenger.Broadcast<string>(MessageType.TipTool, "[@]战令，某些战斗是需要消耗战令的");
    }

    private void ClickLife()
    {
        Messenger.Broadcast<string>(MessageType.TipTool, "[@]血魂，战斗胜负的关键，升级、使用魂元丹可增加魂值");
    }

    /// <summary>
    /// Refreshes once more than 0.5 s of frame time has gathered, then restarts the count from
    /// zero.
    /// </summary>
    private void Update()
    {
        if (delta > 0.5f)
        {
            UpdateOnlinePrizeShow();
            delta = 0;
        }
        else
        {
            delta += Time.deltaTime;
        }
    }

    /// <summary>
    /// onlinePrizeStatus only keeps ChangeOnlinePrizeStatus from rerunning every tick. The
    /// countdown text is rewritten on each call while time remains.
    /// </summary>
    private void UpdateOnlinePrizeShow()
    {
        if (Access.coldTime.onlineColdTIme > 0)
        {
            if (onlinePrizeStatus != 1)
            {
                onlinePrizeStatus = 1;
                ChangeOnlinePrizeStatus();
            }
            // The division is done on ints, so CeilToInt does not round up. For example, 125 s
            // gives s = 5 and m = 2, shown as "02:05".
            int s = Access.coldTime.onlineColdTIme % 60;
            int m = Mathf.CeilToInt(Access.coldTime.onlineColdTIme / 60);
            online_time.text = m.ToString("d2") + ":" + s.ToString("d2");
        }
        else if (Access.coldTime.onlineColdTIme == 0 && onlinePrizeStatus != 2)
        {
            onlinePrizeStatus = 2;
            ChangeOnlinePrizeStatus();
        }
        else if (onlinePrizeStatus != 3)
        {
            onlinePrizeStatus = 3;
            ChangeOnlinePrizeStatus();
        }
    }

    /// <summary>
    /// Chooses the visuals from the timer value itself, not from onlinePrizeStatus. While counting
    /// down, the button shows without a glow and the time is orange. At zero it glows, rotates and
    /// shows the claim text in green. Below zero the glow and text are cleared, the button is
    /// hidden and the grid is repositioned.
    /// </summary>
    private void ChangeOnlinePrizeStatus()
    {
        Transform glow = manager.btnOnline.transform.FindChild("glow");
        if (Access.coldTime.onlineColdTIme > 0)
        {
            manager.btnOnline.SetActiveRecursively(true);
            if (glow != null)
                Destroy(glow.gameObject);
            if (ActiveAnima.IsPlaying(manager.btnOnline))
                ActiveAnima.Remove(manager.btnOnline);

            online_time.color = new Color(0.9f, 0.61f, 0.04f);
        }
        else if (Access.coldTime.onlineColdTIme == 0)
        {
            manager.btnOnline.SetActiveRecursively(true);
            if (glow == null)
            {
                AddGlow(manager.btnOnline, "spree_glow");
            }
            else
            {
                glow.gameObject.active = true;
            }
            if (!ActiveAnima.IsPlaying(manager.btnOnline))
                ActiveAnima.Begin(manager.btnOnline, new Vector3(0, 0, 300), ActiveAnima.Style.Rotate, 2);

            online_time.color = Color.green;
            online_time.text = "可领取";
        }
        else
        {
            if (glow != null)
                Destroy(glow.gameObject);
            if (ActiveAnima.IsPlaying(manager.btnOnline))
                ActiveAnima.Remove(manager.btnOnline);

            online_time.text = "";
            manager.btnOnline.SetActiveRecursively(false);
            btnGrid.RepositionNow();
        }
    }
}
