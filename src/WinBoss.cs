/*
 * Requests boss data, polls Access.optionFlag for the reply, then fills the background, ranking
 * rows, own rank and score, and boss health from Access.mFightBossInfo. ControlBtn lays out the
 * fight and revive buttons according to me_life, and Update refreshes the countdown labels about
 * every half second. The revive button sends "clear" to Client.ClearCD when autoRevive is set and
 * "get" otherwise. A successful reply runs ReviveAnim, which reveals the fight control, and a
 * failure with jsonResult 1 asks for confirmation of a gold cost.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;

public class WinBoss : WinForm
{
	public UITexture backgroud;
	public Transform[] rank;
	public UILabel my_number;
	public UILabel my_score;

	public MouseEventForward btnHelp;
	public GameObject btn_fight;
	public GameObject btn_revive;

	public UISlider boss_blood;
	public UILabel boss_blood_number;
	public UILabel boss_end_time;
	public UISprite fight;
	public UILabel revive_time;
	public UISprite flag;

	float delta = 0;
	
	void Start ()
	{
		btnHelp.SetClick(Help);
		this.btn_fight.GetComponent<MouseEventForward>().SetClick(Fight);
        // Both buttons start hidden; ControlBtn shows them once data has arrived.
        this.btn_fight.SetActiveRecursively(false);
		this.btn_revive.GetComponent<MouseEventForward>().SetClick(ClickColdTime);
        this.btn_revive.SetActiveRecursively(false);
	}

    public override void Initialization(int value)
    {
        base.CancelInvoke("DestroySelf");
        this.Dispose();

        Manager.StartCoroutine(GetData());
    }

    private IEnumerator GetData()
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");

        float timeout = 0;
        Access.optionFlag = 0;

        Client.GetFightBossInfo();

        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
            {
                if (!Active) this.DestroySelf();
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }

        if (Access.optionFlag > 0)
        {
            ApplyData();
            if (!Active) this.Enter();
        }
        else if (!Active)
        {
            DestroySelf();
        }

        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }

	/// <summary>
	/// Nothing to release here: the ranking rows are fixed transforms whose labels ApplyData
	/// overwrites.
	/// </summary>
	public override void Dispose()
	{

	}
	
	protected override IEnumerator OnEnter()
	{
		yield return new WaitForSeconds(0.11F);
		Manager.ChangeCurWinForm(this);
	}
	
	void ApplyData()
	{
		backgroud.mainTexture = Resources.Load("WinTexture/bg_boss_" + Access.mFightBossInfo.bossInfo.bossSN) as Texture;
		flag.spriteName = Access.mFightBossInfo.cd_flag == 0 ? "begin" : "end";
		flag.MakePixelPerfect();
		
		if(Access.mFightBossInfo.playerInfo != null)
		{
			// Writes one row per returned player into the fixed rank transforms, so rank needs at
			// least as many entries as playerInfo; rows past the returned count keep their
			// previous text.
			for(int i = 0; i < Access.mFightBossInfo.playerInfo.Length; i++)
			{
				rank[i].FindChild("number").GetComponent<UILabel>().text = (i+1) + string.Empty;
				rank[i].FindChild("player_name").GetComponent<UILabel>().text = Access.mFightBossInfo.playerInfo[i].nickName;
				rank[i].FindChild("score").GetComponent<UILabel>().text = Access.mFightBossInfo.playerInfo[i].score + string.Empty;
			}
		}
		
		my_number.text = Access.mFightBossInfo.me_rank + string.Empty;
		my_score.text = Access.mFightBossInfo.me_fight_life + string.Empty;
		
		this.boss_blood_number.text = Access.mFightBossInfo.bossInfo.boss_cur_life + "/" + Access.mFightBossInfo.bossInfo.boss_all_life;
		// Health fraction for the slider: 2500 of 10000 gives 0.25. The float casts make this a
		// floating-point division.
		this.boss_blood.sliderValue = (float)Access.mFightBossInfo.bossInfo.boss_cur_life / (float)Access.mFightBossInfo.bossInfo.boss_all_life;

		Invoke("ControlBtn", 0.01f);
	}

    void ControlBtn()
    {
        // When me_life is 0, the fight button is shown alone at x 0. Otherwise revive sits at x
        // -100 and fight at x 100, with the fight sprite hidden until ReviveAnim shows it.
        if (Access.mFightBossInfo.me_life == 0)
        {
            this.btn_revive.SetActiveRecursively(false);
            this.btn_fight.transform.localPosition = new Vector3(0, this.btn_fight.transform.localPosition.y, this.btn_fight.transform.localPosition.z);
            this.btn_fight.SetActiveRecursively(true);
            this.revive_time.gameObject.SetActiveRecursively(false);
        }
        else
        {
            this.btn_revive.transform.localPosition = new Vector3(-100, this.btn_revive.transform.localPosition.y, this.btn_revive.transform.localPosition.z);
            this.btn_revive.SetActiveRecursively(true);
            this.btn_fight.transform.localPosition = new Vector3(100, this.btn_fight.transform.localPosition.y, this.btn_fight.transform.localPosition.z);
            this.btn_fight.SetActiveRecursively(true);
            this.fight.gameObject.SetActiveRecursively(false);
        }
    }
	
	void Update()
	{
		// UpdateCD runs about every 0.5 s: delta accumulates frame time and resets to 0 after each
		// call.
		if(delta > 0.5f)
		{
			UpdateCD();
			delta = 0;
		}
		else
		{
			delta += Time.deltaTime;
		}
	}
	
	void UpdateCD()
	{
		// While me_life is 1 and the revive timer is shown, a positive me_fight_cd is displayed.
		// Zero or below triggers ReviveAnim, which hides the timer so this branch stops running.
		if(Access.mFightBossInfo.me_life == 1 && this.revive_time.gameObject.active)
		{
			if(Access.mFightBossInfo.me_fight_cd > 0)
			{
				// Splits seconds into hh:mm:ss: 3725 gives hour 1, minute 2 and second 5, shown as
				// 01:02:05.
				int sec = (Access.mFightBossInfo.me_fight_cd % 60);
				int min = Mathf.CeilToInt(Access.mFightBossInfo.me_fight_cd / 60) % 60;
				int hour = Mathf.FloorToInt(Access.mFightBossInfo.me_fight_cd / 3600);
				this.revive_time.text = hour.ToString("d2") + ":" + min.ToString("d2") + ":" + sec.ToString("d2");
			}
			else
			{
				ReviveAnim();
			}
		}

		// bossCD
		if(Access.mFightBossInfo.bossInfo.boss_end_cd > 0)
		{
			int sec = (Access.mFightBossInfo.bossInfo.boss_end_cd % 60);
			int min = Mathf.CeilToInt(Access.mFightBossInfo.bossInfo.boss_end_cd / 60) % 60;
			int hour = Mathf.FloorToInt(Access.mFightBossInfo.bossInfo.boss_end_cd / 3600);
			this.boss_end_time.text = hour.ToString("d2") + ":" + min.ToString("d2") + ":" + sec.ToString("d2");
		}
	}
	
    public MainHallManager Manager
    {
        get
        {
            if (manager != null || !(manager is MainHallManager))
            {
                manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
            }

            return manager as MainHallManager;
        }
    }
	
	void ReviveAnim()
	{
		this.revive_time.gameObject.SetActiveRecursively(false);
		this.fight.gameObject.SetActiveRecursively(true);
		if (this.btn_revive.active) this.btn_revive.SetActiveRecursively(false);
		
		// Slides the fight button to x 0 in world space over 0.2 s, since islocal is false.
		iTween.MoveTo(btn_fight, iTween.Hash("x", 0, "islocal", false, "time", 0.2f, "easetype", iTween.EaseType.easeInOutExpo));
	}
	
	void ClickColdTime()
	{
		if(Access.autoRevive)
		{
			Manager.StartCoroutine(GetRevive("clear"));
		}
		else
		{
			Manager.StartCoroutine(GetRevive("get"));
		}
	}
	
	IEnumerator GetRevive(string opt)
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		
		float timeout = 0;
		Access.optionFlag = 0;
	
		Client.ClearCD("boss_cd", opt);
		while(Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if(timeout > 30f)
			{
				// 加载失败
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		if(Access.optionFlag > 0)
		{
			ReviveAnim();
		}
		else if(Access.optionFlag < 0 && Access.jsonResult == 1)
		{
            // A failure with jsonResult 1 carries the price in clearCdResult.spendGold. Confirming
            // re-sends the request as "clear", and ticking the option sets autoRevive so later
            // clicks skip this box.
            Messenger.Broadcast<string, string, Callback<string, string[]>>(MessageType.SystemBoxEnter, "你确定花费" + Access.clearCdResult.spendGold + "金币立即复活吗?", "确定|取消,不再提示", delegate(string input, string[] select)
            {
                if (input == "确定")
                {
                    if (select.Length > 0)
                    {
                        Access.autoRevive = true;
                    }
                    Manager.StartCoroutine(GetRevive("clear"));
                }
            });
		}
		
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	void Fight()
	{
        // Clicks are ignored while the fight sprite is hidden; the revive layout of ControlBtn
        // keeps it hidden until ReviveAnim shows it.
        if (!fight.gameObject.active)
        {
            return;
        }
        Client.ToBattle(0, "6");
	}

    void Help()
    {
        Manager.Help.Enter("8|2");
    }
    void Return()
    {
        Manager.ToHome();
    }
	
	void Home()
	{
		Manager.ToHome();
	}
}
