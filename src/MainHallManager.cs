/*
 * Runs the main hall screen. Start binds each hall button to a handler that opens a feature window
 * or popup. The single open feature window is kept in curWin. ShowWinForm finds or loads a WinForm
 * and initializes it, and ChangeCurWinForm swaps it in: it hides or shows mainPanel, switches the
 * background status and exits the old form. ChangeCurWinForm calls BtnSelect(false) before curWin
 * changes and BtnSelect(true) after, so the old tab dims and the new one lights. Popups are
 * created from Resources prefabs on first access through property getters. Most getters also set
 * the popup's z depth by whether battle or a window is showing. Battle and return-key messages
 * arrive through Messenger listeners that exist only while this component is enabled.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 大厅界面管理控制器
/// </summary>
public class MainHallManager : MonoBehaviour {
	public const float WinLifeTime = 10f;
	/// <summary>
	/// tab按钮预设
	/// </summary>
	public GameObject btnPrefab;
	//全局字体
	public UIFont mainFont;
	//卡牌字体
	public UIFont cardFont;
	/// <summary>
	/// 版本号标签
	/// </summary>
	public UILabel version;
	/// <summary>
	/// 战斗界面管理器
	/// </summary>
	public BattleManager battle;
	/// <summary>
	/// 界面主面板
	/// </summary>
	public GameObject mainPanel;
	/// <summary>
	/// 用户信息面板
	/// </summary>
	public MainUserInfo userInfo;
	/// <summary>
	/// home按钮
	/// </summary>
	public GameObject btnHome;
	/// <summary>
	/// 关卡副本按钮
	/// </summary>
	public GameObject btnBattle;
	/// <summary>
	/// 召唤战魂按钮
	/// </summary>
	public GameObject btnSummon;
	/// <summary>
	/// 竞技场按钮
	/// </summary>
	public GameObject btnContest;
	/// <summary>
	/// 宝物秘境按钮
	/// </summary>
	public GameObject btnTreasure;
	/// <summary>
	/// 无尽深渊按钮
	/// </summary>
	public GameObject btnHell;
	/// <summary>
	/// 宿命副本按钮
	/// </summary>
	public GameObject btnFate;
	/// <summary>
	/// 背包按钮
	/// </summary>
	public GameObject btnBag;
	/// <summary>
	/// 社交按钮
	/// </summary>
	public GameObject btnCommunity;
	/// <summary>
	/// 商店按钮
	/// </summary>
	public GameObject btnShop;
	/// <summary>
	/// 图鉴按钮
	/// </summary>
	public GameObject btnAtlas;
	/// <summary>
	/// 投神按钮
	/// </summary>
	public GameObject btnCast;
	/// <summary>
	/// 远征按钮
	/// </summary>
	public GameObject btnCampaign;
	/// <summary>
	/// 首充按钮
	/// </summary>
	public GameObject btnFirstRecharge;
	/// <summary>
	/// 充值按钮
	/// </summary>
	public GameObject btnRecharge;
	/// <summary>
	/// 老虎机按钮
	/// </summary>
	public GameObject btnLottery;
	/// <summary>
	/// 用户活动按钮
	/// </summary>
	public GameObject btnActivity;
	/// <summary>
	/// 在线奖励按钮
	/// </summary>
	public GameObject btnOnline;
	/// <summary>
	/// 爱贝按钮
	/// </summary>
	public GameObject btnPartner;
	/// <summary>
	/// 魔头按钮
	/// </summary>
	public GameObject btnBoss;
	/// <summary>
	/// 转盘按钮
	/// </summary>
	public GameObject btnDial;
	/// <summary>
	/// 竞签按钮
	/// </summary>
	public GameObject btnSign;
	/// <summary>
	/// 竞公告按钮
	/// </summary>
	public GameObject btnAnno;
	/// <summary>
	/// VIP按钮
	/// </summary>
	public GameObject btnVip;
	/// <summary>
	/// 设置按钮
	/// </summary>
	public GameObject btnSetting;
	/// <summary>
	/// 帮助按钮
	/// </summary>
	public GameObject btnHelp;
	/// <summary>
	/// 账户管理按钮
	/// </summary>
	public GameObject btnAccManage;
	/// <summary>
	/// 聊天按钮
	/// </summary>
	public GameObject btnChat;
	/// <summary>
	/// 聊天tip提示
	/// </summary>
	public GameObject chatTip;
	/// <summary>
	/// 背景动画
	/// </summary>
	public MainBackAnim backAnim;
	/// <summary>
	/// 当前打开的界面
	/// </summary>
	private WinForm curWin;
	/// <summary>
	/// 购买道具确认弹出框
	/// </summary>
	private BuyProps buyOption;
	/// <summary>
	/// 卡牌操作弹出窗口
	/// </summary>
	private PopCardOption cardOption;
	/// <summary>
	/// 设置窗口
	/// </summary>
	private SetDialog setting;
	/// <summary>
	///  帮助窗口
	/// </summary>
	private HelpDialog mHelpDialog;
	/// <summary>
	/// 账户管理窗口
	/// </summary>
	private AccountManage accManage;
	/// <summary>
	/// 转盘
	/// </summary>
	private GameObject dial;
	/// <summary>
	/// 老虎机小游戏窗口
	/// </summary>
	private SlotMachine slot;
	/// <summary>
	/// 累充窗口
	/// </summary>
	private FirstRecharge firstRecharge; 
	/// <summary>
	/// 签到窗口
	/// </summary>
	private Sign mSign;
	/// <summary>
	/// 公告窗口
	/// </summary>
	private WinAnnouncement anno;
	/// <summary>
	/// 轮盘小游戏窗口
	/// </summary>
	private Gamble gamble;
	/// <summary>
	/// VIP升级奖励窗口
	/// </summary>
	private VipDialog vipDialog;
	/// <summary>
	/// 新手引导人名称
	/// </summary>
	private Subtitle subtitle;
	private static Callback<bool> fw;
	// Use this for initialization
	void Start () {
		// Clears any leftover status bar, then binds every button's click through its
		// MouseEventForward component. Each bound button must carry that component, or
		// GetComponent returns null and SetClick throws.
		Messenger.Broadcast(MessageType.AppStatusBarExit);
		version.text = string.Empty;
		curWin = null;
		btnHome.GetComponent<MouseEventForward>().SetClick(ToHome);
		btnBattle.GetComponent<MouseEventForward>().SetClick(ToBattleWin);
		btnSummon.GetComponent<MouseEventForward>().SetClick(ToSummon);
		btnContest.GetComponent<MouseEventForward>().SetClick(ToContest);
		btnTreasure.GetComponent<MouseEventForward>().SetClick(ToTreasure);
		btnHell.GetComponent<MouseEventForward>().SetClick(ToHell);
		btnFate.GetComponent<MouseEventForward>().SetClick(ToFate);
		btnBag.GetComponent<MouseEventForward>().SetClick(ToBag);
		btnCommunity.GetComponent<MouseEventForward>().SetClick(ToCommunity);
		btnShop.GetComponent<MouseEventForward>().SetClick(ToShop);
		btnAtlas.GetComponent<MouseEventForward>().SetClick(OnAtlas);
		btnCast.GetComponent<MouseEventForward>().SetClick(OnCast);
		// The campaign button and the battle button both open the map window.
		btnCampaign.GetComponent<MouseEventForward>().SetClick(ToBattleWin);
		// Without a platform SDK the partner button is deactivated and destroyed, and the button
		// grid is repositioned to close its slot.
		if (SDKComponent.HasPlatform == false) {
			btnPartner.SetActiveRecursively(false);
			Destroy(btnPartner);
			userInfo.btnGrid.Reposition();
		}else{
			btnPartner.GetComponent<MouseEventForward>().SetClick(Partner);
		}
		
		// The first-recharge button may be unassigned in the scene, so it is bound only when
		// present.
		if(btnFirstRecharge!=null)
			btnFirstRecharge.GetComponent<MouseEventForward>().SetClick(OnFirstRecharge);
		btnRecharge.GetComponent<MouseEventForward>().SetClick(OnRecharge);
		
		// The lottery and dial buttons exist only when their GameData switches are on; otherwise
		// their objects are destroyed rather than hidden. The lottery button opens the Gamble
		// widget.
		if (GameData.slotStatus) {
			btnLottery.GetComponent<MouseEventForward>().SetClick(OnLottery);
		}else{
			Destroy(btnLottery.gameObject);
		}
		
		btnActivity.GetComponent<MouseEventForward>().SetClick(OnUserActivity);
		btnOnline.GetComponent<MouseEventForward>().SetClick(OnOnlinePrize);
		btnBoss.GetComponent<MouseEventForward>().SetClick(OnBoss);
		
		//如果转盘功能的开关为开，就正常显示，为关就屏蔽掉。
		if (GameData.dialStatus) {
			btnDial.GetComponent<MouseEventForward>().SetClick(ShowDial);
		}else{
			Destroy(btnDial.gameObject);
		}
		
		btnSign.GetComponent<MouseEventForward>().SetClick (ShowSign);
		btnAnno.GetComponent<MouseEventForward>().SetClick (ShowAnno);
		btnVip.GetComponent<MouseEventForward>().SetClick (ShowVIP);
		btnSetting.GetComponent<MouseEventForward>().SetClick(OnSetting);
		btnHelp.GetComponent<MouseEventForward>().SetClick(OnHelp);
		btnAccManage.GetComponent<MouseEventForward>().SetClick(OnAccountManage);
		// Starts the background animation. CheckMainEvent may then queue the tutorial,
		// announcement or sign-in. BtnSelect(false) with curWin still null makes the home tab
		// glow.
		backAnim.Begin(MainBackAnim.Style.DarkDragon);
		CheckMainEvent();
		BtnSelect(false);
		
	}

	//所有控件停留状态开关
	void ClickEvent(bool enable){
		// GetComponentsInChildren is called without includeInactive, so only colliders on active
		// objects are toggled.
		BoxCollider[] all = GetComponentsInChildren<BoxCollider>();
		foreach (var part in all) {
			part.enabled = enable;
		}
	}
	
	void OnAtlas(){
		ShowWinForm(WinFormStyle.WinCard);
	}
	
	void OnCast(){
		ShowWinForm(WinFormStyle.WinGroup);
	}
	
	void OnSoul(){
		ShowWinForm(WinFormStyle.WinUpSoul);
	}
	
	void Partner(){
		SDKComponent.EnterPlatform();
	}
	
	void OnFirstRecharge(){
		FirstRecharge.Enter();
	}
	
	void OnRecharge(){
		ShowWinForm(WinFormStyle.WinRecharge);
	}
	
	void OnLottery(){
		// Passes Client.UpdateUserInfo as the completion callback so user data refreshes after the
		// gamble.
		GambleWidget.Enter(0, Client.UpdateUserInfo);
	}
	
	void OnRank(){
		ShowWinForm(WinFormStyle.WinBillboard);
	}
	
	void OnUserActivity(){
		ShowWinForm(WinFormStyle.WinLiveness);
	}
	
	void OnSlotMachine(){
		SlotMachineWidget.Enter(0, userInfo.UpdateUserInfo);
	}
	//魔头界面
	void OnBoss(){
		ShowWinForm(WinFormStyle.WinBoss);
	}
	
	void ShowSign(){
		SignWidget.Enter();
	}
	
	void ShowAnno(){
		Anno.Enter();
	}
	
	void ShowVIP(){
		VipDialog.Enter();
	}
	
	void OnSetting(){
		Setting.Enter();
	}
	
	void OnHelp(){
		Help.Enter(string.Empty);
	}
	
	void OnAccountManage(){
		AccManage.Enter();
	}
	
	void OnOnlinePrize(){
		// The reward request is sent only when the cooldown has reached zero or below; otherwise
		// an orange tip tells the player to wait.
		if (Access.coldTime.onlineColdTIme <= 0) {
			StartCoroutine(GetOnlineReward());
		}else{
			Messenger.Broadcast(MessageType.TipTool, "[FFA600]奖励冷却时间未到，请稍候再领！[-]");
		}
	}
	
	//领取在线奖励
	IEnumerator GetOnlineReward(){
		// Shows a status bar, resets Access.optionFlag to 0 and sends the request. It then polls
		// every 0.1 s until the network side sets the flag non-zero.
		Messenger.Broadcast(MessageType.AppStatusBarEnter, "领取在线奖励");
		
		float timeout = 0;
		Access.optionFlag = 0;
		//领取在线奖励通信
		Client.GetOnlineReward();
		while(Access.optionFlag==0){
			// Time is counted by loop passes, not real time. Each pass adds 0.1, so the coroutine
			// stops once timeout exceeds 30, after about 300 waits.
			timeout+=0.1f;
			if(timeout>30)
				yield break;
			yield return new WaitForSeconds(0.1f);
		}
		// A positive flag means the reward arrived. A negative flag skips the display and only
		// closes the status bar.
		if(Access.optionFlag>0){
			// If the liveness window is open, it refreshes itself through a GetOnlinePrize
			// message; otherwise only the user info panel is updated.
			if (curWin!=null && curWin.FormStyle==WinFormStyle.WinLiveness) {
				curWin.SendMessage("GetOnlinePrize");
			}else{
				userInfo.UpdateUserInfo();
			}
			//显示获得的东西
			string str = "[00FF00]";
			if (Access.mOnlineReward.gold > 0) {
				str += (str == "[00FF00]" ? string.Empty : "\n")+"获得:金币×"+Access.mOnlineReward.gold;
			}
			if (Access.mOnlineReward.coin > 0) {
				str += (str == "[00FF00]" ? string.Empty : "\n")+"获得:铜板×"+Access.mOnlineReward.coin;
			}
			if (Access.mOnlineReward.score > 0) {
				str += (str == "[00FF00]" ? string.Empty : "\n")+"获得:战功×"+Access.mOnlineReward.score;
			}
			// An item line needs both a positive quantity and a positive serial. The item name
			// comes from GameData.GetProps.
			if (Access.mOnlineReward.prop_val > 0 && Access.mOnlineReward.prop_sn > 0) {
				str += (str == "[00FF00]" ? string.Empty : "\n")+"获得:"+GameData.GetProps(Access.mOnlineReward.prop_sn).name+ "×" + Access.mOnlineReward.prop_val;
			}
			// If every reward value is zero, the tip holds only the opening and closing colour
			// tags.
			Messenger.Broadcast(MessageType.TipTool, str+"[-]");
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	/// <summary>
	/// 返回主界面
	/// </summary>
	public void ToHome(){
		// Clears the recorded window so ShowRecordWin will not reopen it. ChangeCurWinForm(null)
		// then exits the current form and restores the main panel before events are rechecked.
		Access.winRecord = WinFormStyle.Non;
		ChangeCurWinForm(null);
		CheckMainEvent();
	}
	
	/// <summary>
	/// 战役界面
	/// </summary>
	void ToBattleWin(){
		ShowWinForm(WinFormStyle.WinMap);
	}

	/// <summary>
	/// 召唤战魂
	/// </summary>
	void ToSummon(){
		ShowWinForm(WinFormStyle.WinBuyCard);
	}
	
	/// <summary>
	/// 竞技场
	/// </summary>
	void ToContest(){
		ShowWinForm(WinFormStyle.WinRank);
	}

	/// <summary>
	/// 宝物秘境
	/// </summary>
	void ToTreasure(){
		ShowWinForm(WinFormStyle.WinTreasure);
	}
	
	/// <summary>
	/// 无尽深渊
	/// </summary>
	void ToHell(){
		ShowWinForm(WinFormStyle.WinBabel);
	}

	/// <summary>
	/// 宿命副本
	/// </summary>
	void ToFate(){
		ShowWinForm(WinFormStyle.WinMaze);
	}

	/// <summary>
	/// 背包
	/// </summary>
	void ToBag(){
		ShowWinForm(WinFormStyle.WinBackpack);
	}

	/// <summary>
	/// 社交
	/// </summary>
	void ToCommunity(){
		ShowWinForm(WinFormStyle.WinSocial);
	}

	/// <summary>
	/// 商店
	/// </summary>
	void ToShop(){
		// The shop opens with init parameter 1; every other tab uses the default 0.
		ShowWinForm(WinFormStyle.WinShop,1);
	}
	
	/// <summary>
	/// 选择选项卡
	/// </summary>
	/// <param name="flag"></param>
	void BtnSelect(bool flag){
		// With no window open, only the home sprite is set to glow. Otherwise home is first reset
		// to its plain sprite, then the tab matching curWin.FormStyle is set to glow or plain
		// according to flag.
		UISprite btn = null;
		if (curWin==null) {
			btn = btnHome.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = "btn_home_glow";
			
			if(btn!=null)
			{
				btn.MakePixelPerfect();
			}
			
  			return;
		}
		
		btn = btnHome.transform.GetChild(0).GetComponent<UISprite>();
		btn.spriteName = "btn_home";
		
		if(btn!=null)
		{
			btn.MakePixelPerfect();
		}
		
		switch (curWin.FormStyle) {
		// A window whose style is Non drives the home tab like any other tab.
		case WinFormStyle.Non :
			btn = btnHome.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_home_glow":"btn_home";
			break;
		case WinFormStyle.WinMap :
			btn = btnBattle.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_battle_glow":"btn_battle";
			break;

		case WinFormStyle.WinBuyCard :
			btn = btnSummon.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_summon_glow":"btn_summon";
			break;
			
		case WinFormStyle.WinRank :
			btn = btnContest.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_contest_glow":"btn_contest";
			break;
			
		case WinFormStyle.WinTreasure :
		// Treasure and grab windows share the treasure tab.
		case WinFormStyle.WinGrab :
			btn = btnTreasure.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_treasure_glow":"btn_treasure";
			break;

		case WinFormStyle.WinBabel :
			btn = btnHell.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_hell_glow":"btn_hell";
			break;

		case WinFormStyle.WinMaze :
			btn = btnFate.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_fate_glow":"btn_fate";
			break;
			
		case WinFormStyle.WinBackpack :
			btn = btnBag.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_bag_glow":"btn_bag";
			break;
			
		case WinFormStyle.WinSocial :
			btn = btnCommunity.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_community_glow":"btn_community";
			break;
			
		case WinFormStyle.WinShop :
			btn = btnShop.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = flag ? "btn_shop_glow":"btn_shop";
			break;
		// Styles without a tab, such as the boss or recharge windows, make home glow whatever flag
		// is.
		default :
			btn = btnHome.transform.GetChild(0).GetComponent<UISprite>();
			btn.spriteName = "btn_home_glow";
			break;
		}

		// MakePixelPerfect resizes the sprite to its new art.
		if(btn!=null)
		{
			btn.MakePixelPerfect();
		}
	}
	
	/// <summary>
	/// 新窗口开启关闭
	/// </summary>
	/// <param name="win">打开的窗口</param>
	public void ChangeCurWinForm(WinForm win){
		// When the same form is passed again, three cases apply. With null and a hidden panel, the
		// panel is shown and execution continues as a normal switch to home. An inactive form is
		// re-entered. Anything else is left unchanged.
		if (curWin==win) {
			if (curWin==null && !mainPanel.active) {
				mainPanel.SetActiveRecursively(true);
			}else if (curWin!=null && !curWin.Active) {
				curWin.Enter();
				return;
			}else return;
		}
		
		if (win==null) {
			if (!mainPanel.active) {
				mainPanel.SetActiveRecursively(true);
			}
			btnChat.active = true;
			backAnim.ChangeStatus(MainBackAnim.Status.Main);
		}else{
			// The incoming form gets depth -5 and the main panel is hidden behind it.
			win.Depth = -5;
			mainPanel.SetActiveRecursively(false);
			backAnim.ChangeStatus(MainBackAnim.Status.WinForm);
		}
		
		// The outgoing form goes back to depth 0 and exits before curWin is replaced.
		if (curWin!=null) {
			curWin.Depth = 0;
			curWin.Exit();
		}
		BtnSelect(false);
		
		// curWin is reassigned between the two BtnSelect calls, so the first call dims the old tab
		// and the second lights the new one.
		curWin = win;
		BtnSelect(true);
	}
	
	/// <summary>
	/// 切换帐号，刷新用户信息
	/// </summary>
	public void ChangeNewUserInfo(){
		// Reloads the avatar for the current account and VIP level, then refreshes the user info
		// panel.
		GameData.WriteTexture(userInfo.userIcon, GameData.LoadUserIcon(Access.user.userAvatar,Access.user.vip,false,false), true);
		userInfo.UpdateUserInfo();
		if(accManage != null){
			accManage.userName.text = Access.user.account;
			accManage.serverName.text = GameData.GetServerName(Access.user.serverSN);
			//销毁账户管理面板
			if (Access.user.level == 1 || (Access.user.exp == 0 && GameData.User.novice_chest == 0)){
				Destroy (accManage.gameObject);
			}
  		}
		
		// A brand-new user with an unopened novice chest sees zeroed currency labels, and the
		// NoviceChest prefab is added in front at z -2.
		if (Access.user.exp == 0) {
			if (GameData.User.novice_chest == 0) {
				userInfo.gold.text = "0";
				userInfo.copper.text = "0";
				userInfo.merit.text = "0";
				GameObject chest = NGUITools.AddChild(gameObject, Resources.Load("Prefab/NoviceChest") as GameObject, "NoviceChest");
				chest.transform.localPosition = new Vector3(0,0,-2);
			}
		}
		
		CheckMainEvent();
	}
	
	/// <summary>
	/// 检查新手教程等设计开启等触发条件
	/// </summary>
	public void CheckMainEvent(){
		// Tutorial step 0 starts the subtitle after 0.5 s. Steps 13 to 15 and 28 to 30 trigger
		// nothing.
		switch (GameData.User.tutorial) {
		case 0:
			// Invoke looks the method up by its string name, so renaming SubtitleEnter silently
			// breaks this call.
			Invoke("SubtitleEnter", 0.5f);
			break;
		case 13:
		case 14:
		case 15:
		case 28:
		case 29:
		case 30:
			break;
		default :
			//这里的逻辑不能颠倒顺序吆
			if (!WinAnnouncement.IsShow) {
				Anno.Enter();
			}else if (Access.userUpdate.loginTimes == 1 && !Access.seeLoginAward) {
				ShowSign();
			}
			break;
		}
	}
	
	void SubtitleEnter(){
		Subtitle.Enter(StartTutorial);
	}
	
	void StartTutorial(){
		// Tutorial is checked again because the subtitle calls back later, by which time the step
		// may have changed. The tutorial then points at the NPC and the campaign button.
		if (GameData.User.tutorial == 0) {
			StartCoroutine(Tutorial.PlayTutorial(gameObject, new Transform[]{GameData.GetTutorialNpc("npc"), btnCampaign.transform}));
		}
	}
	
	//窗口关闭结束执行
	void WinFormRemoved(){
		// Does nothing while battle is active. Otherwise a form that has become inactive is
		// destroyed and cleared, and the main panel comes back if no form remains.
		if (battle.gameObject.active) {
			return;
		}
		
		if (curWin!=null && !curWin.Active) {
			Destroy(curWin.gameObject);
			curWin = null;
		}
		
		if (curWin==null && !mainPanel.active) {
			mainPanel.SetActiveRecursively(true);
		}
	}
	
	/// <summary>
	/// 手机返回键处理
	/// </summary>
	void OnReturn(){
		// The back key closes the innermost layer first: card popup, then buy popup, then the
		// window's own Return handler. Only on the bare hall does it ask whether to quit.
		if (cardOption!=null && cardOption.gameObject.active) {
			cardOption.Close();
		}else if (buyOption!=null && buyOption.gameObject.active){
			buyOption.Exit();
		}else if (curWin!=null && curWin.Active) {
			curWin.SendMessage("Return");
		}else{
			Messenger.Broadcast<string, SystemBoxStyle, Callback<bool>>(MessageType.SystemBoxEnter, "是否退出游戏？", SystemBoxStyle.Choose,
				delegate(bool flag) {
				if (flag) {
					Application.Quit();
				}
			});
		}
	}
	
	/// <summary>
	/// 打开指定窗体
	/// </summary>
	/// <param name="win">打开的窗口类型</param>
	/// <param name="initParam">窗口初始化参数</param>
	public void ShowWinForm(WinFormStyle win, int initParam = 0){
		// Style Non means go home. A different style reuses an existing form from
		// WinForm.GetWinForm or loads a new one, initializes it with initParam and sets depth -10.
		if (win == WinFormStyle.Non) {
			ToHome();
			return;
		}
		if (curWin==null || curWin.FormStyle!=win) {
			WinForm form = WinForm.GetWinForm(win);
			// If loading also returns null, the request is dropped without any message.
			if (form==null) {
				form = WinForm.LoadWinForm(this, win);
			}
			//设置窗口参数
			if (form != null) {
				form.Initialization(initParam);
				form.Depth = -10;
			}
		}else{
			// The same style already open is only re-entered; initParam is ignored in this branch.
			curWin.Enter();
			curWin.Depth = -10;
		}
	}
	
	public void ShowRecordWin(){
		// Reopens the recorded window with its recorded value, then clears both fields so the
		// reopening happens once.
		if (Access.winRecord == WinFormStyle.Non) 
			return;
		ShowWinForm(Access.winRecord, Access.winRecordValue);
		Access.winRecord = WinFormStyle.Non;
		Access.winRecordValue=0;
	}
	
	//战斗返回主界面
	public void BattleReturn(){
		// A window recorded on battle loss takes priority and is cleared after use. Otherwise the
		// current window is reinitialized by style: the map with 1, the others with 0.
		if (Access.battleLost != WinFormStyle.Non) {
			ShowWinForm(Access.battleLost);
			Access.battleLost = WinFormStyle.Non;
		}else if (curWin!=null) {
			switch (curWin.FormStyle) {
			case WinFormStyle.WinMap:
				curWin.Initialization(1);
				break;
			case WinFormStyle.WinPVP:
				curWin.Initialization(0);
				break;
			case WinFormStyle.WinRank:
				curWin.Initialization(0);
				break;
			case WinFormStyle.WinGrab:
				// Grab returns to the treasure window with parameter 1 instead of reinitializing
				// itself.
				ShowWinForm(WinFormStyle.WinTreasure, 1);
				break;
			case WinFormStyle.WinBabel:
				curWin.Initialization(0);
				break;
			case WinFormStyle.WinBoss:
				curWin.Initialization(0);
				break;
			default :
				curWin.Enter();
				break;
			}
		}else{
			mainPanel.SetActiveRecursively(true);
		}
		
		// Restarts the background animation, with the window status if a form is still open and
		// the main status otherwise.
		backAnim.Begin(MainBackAnim.Style.DarkDragon);
		backAnim.ChangeStatus((curWin!=null)?MainBackAnim.Status.WinForm : MainBackAnim.Status.Main);
	}
	
	//战斗
	void ToBattle(){
		// On first entry the battle object is enabled and the background switches to battle. After
		// 0.5 s EnBattle hides the current form and main panel and starts the fight. If battle is
		// already active, it begins at once.
		Messenger.Broadcast(MessageType.AppStatusBarExit);
		if (!battle.gameObject.active) {
			battle.gameObject.active = true;
			backAnim.ChangeStatus(MainBackAnim.Status.Battle);
			Invoke("EnBattle", 0.5f);
		}else{
			battle.Begin (false);
		}
	}
	void EnBattle(){
		if (curWin!=null) {
			curWin.Active = false;
		}
		mainPanel.SetActiveRecursively(false);
		battle.Begin (false) ;
	}
	
	/// <summary>
	/// 设置窗口属性访问器
	/// </summary>
	public SetDialog Setting {
		// The settings dialog is created once from its prefab as a child of this object and
		// reused. Its position is set only at creation.
		get {
			if (setting==null) {
				setting = NGUITools.AddChild(gameObject, Resources.Load("Prefab/SetDialog") as GameObject, "SetDialog").GetComponent<SetDialog>();
				setting.transform.localPosition = new Vector3(0,-540,-5);
			}
			return setting;
		}
	}
	//转盘
	public void ShowDial(){
		// Requires remaining dial uses. An active dial is left alone, while an inactive one is
		// destroyed and replaced by a new instance under mainPanel.
		if (Access.coldTime.surplusDialCount > 0) {
			if (dial!=null) {
				if (!dial.active) {
					Destroy(dial);
				}else return;
			}
			dial = NGUITools.AddChild(mainPanel, Resources.Load("Prefab/Dial") as GameObject, string.Empty);
			dial.name = "Dial";
		}
	}

	/// <summary>
	/// 帮助窗口属性访问器
	/// </summary>
	public HelpDialog Help {
		// Created once at y -540. Its z is recomputed on every access: 50 less than the battle's z
		// during battle, otherwise -5 on the bare hall and -20 over a window.
		get {
			if(mHelpDialog == null) {
				mHelpDialog = NGUITools.AddChild(gameObject, Resources.Load("Prefab/HelpDialog") as GameObject, "HelpDialog").GetComponent<HelpDialog>();
				mHelpDialog.CacheTransform.localPosition = new Vector3(0,-540,0);
			}
			Vector3 vec = mHelpDialog.CacheTransform.localPosition;
			if (battle.gameObject.active) {
				mHelpDialog.CacheTransform.localPosition = new Vector3(vec.x, vec.y, battle.transform.localPosition.z-50);			
			}else{
				mHelpDialog.CacheTransform.localPosition = new Vector3(vec.x, vec.y, (curWin==null) ? -5 : -20);
			}
			return mHelpDialog;
		}	
	
	}
	
	/// <summary>
	/// 购买卡牌确认窗口属性访问器
	/// </summary>
	public BuyProps BuyOption{
		// Same lazy creation and depth rule as Help, but at the origin. BuyOption, CardOption and
		// AccManage all follow this pattern.
		get{
			if (buyOption==null) {
				buyOption = NGUITools.AddChild(gameObject, Resources.Load("Prefab/pop_buy_props") as GameObject, "pop_buy_props").GetComponent<BuyProps>();
			}
			if (battle.gameObject.active) {
				buyOption.transform.localPosition = new Vector3(0,0,battle.transform.localPosition.z-50);
			}else{
				buyOption.transform.localPosition = new Vector3(0,0,(curWin==null) ? -5 : -20);
			}
			return buyOption;
		}
	}
	
	/// <summary>
	/// 卡牌操作选项弹出窗口属性访问器
	/// </summary>
	public PopCardOption CardOption{
		get{
			if (cardOption==null) {
				cardOption = NGUITools.AddChild(gameObject, Resources.Load("Prefab/pop_card_option") as GameObject, "pop_card_option").GetComponent<PopCardOption>();
			}
			if (battle.gameObject.active) {
				cardOption.transform.localPosition = new Vector3(0,0,battle.transform.localPosition.z-50);
			}else{
				cardOption.transform.localPosition = new Vector3(0,0,(curWin==null) ? -5 : -20);
			}
			return cardOption;
		}
	}
	
	/// <summary>
	/// 账户管理面板
	/// </summary>
	public AccountManage AccManage{
		get{
			if (accManage==null) {
				accManage = NGUITools.AddChild(gameObject, Resources.Load("Prefab/AccountManage") as GameObject, "AccountManage").GetComponent<AccountManage>();
			}
			if (battle.gameObject.active) {
				accManage.transform.localPosition = new Vector3(0,0,battle.transform.localPosition.z-50);
			}else{
				accManage.transform.localPosition = new Vector3(0,0,(curWin==null) ? -5 : -20);
			}
			return accManage;
		}
	}
	
	/// <summary>
	/// 老虎机界面
	/// </summary>
	public SlotMachine SlotMachineWidget{
		get{
			if (slot==null) {
				slot = NGUITools.AddChild(gameObject, Resources.Load("Prefab/SlotMachine") as GameObject, "SlotMachine").GetComponent<SlotMachine>();
			}
			// The slot machine, like the gamble widget below, is always placed at z -20 regardless
			// of battle or window.
			slot.transform.localPosition = new Vector3(0,0,-20);
			return slot;
		}
	}
	
	/// <summary>
	/// 轮盘抽奖界面
	/// </summary>
	public Gamble GambleWidget{
		get{
			if (gamble==null) {
				gamble = NGUITools.AddChild(gameObject, Resources.Load("Prefab/Gamble") as GameObject, "Gamble").GetComponent<Gamble>();
			}
			gamble.transform.localPosition = new Vector3(0,0,-20);
			return gamble;
		}
	}
	
	/// <summary>
	/// 首充界面
	/// </summary>
	public FirstRecharge FirstRecharge{
		// Created on first access; no position is set here.
		get{
			if (firstRecharge==null) {
				firstRecharge = NGUITools.AddChild(gameObject, Resources.Load("Prefab/FirstRecharge") as GameObject, "FirstRecharge").GetComponent<FirstRecharge>();
			}
			return firstRecharge;
		}
	}

	/// <summary>
	/// 公告窗口属性访问器
	/// </summary>
	public WinAnnouncement Anno{
		get{
			if (anno == null) {
				anno = NGUITools.AddChild(gameObject, Resources.Load ("Prefab/WinAnno") as GameObject, "WinAnno").GetComponent<WinAnnouncement>();
				// The announcement window is positioned at x -960 only when first created.
				anno.transform.localPosition = new Vector3(-960,0,-20);
			}
			return anno;
		}	
	}
	
	/// <summary>
	/// 签到窗口属性访问器
	/// </summary>
	public Sign SignWidget{
		get{
			if (mSign == null) {
				mSign = NGUITools.AddChild(gameObject, Resources.Load ("Prefab/Sign") as GameObject, "Sign").GetComponent<Sign>();
			}
			return mSign;
		}	
	}

	/// <summary>
	/// vip窗口属性访问器
	/// </summary>
	public VipDialog VipDialog{
		get {
			if (vipDialog == null) {
				// Parented to mainPanel rather than this object, so the VIP dialog is hidden
				// whenever mainPanel is deactivated.
				vipDialog = NGUITools.AddChild(mainPanel, Resources.Load ("Prefab/VipDialog") as GameObject, "VipDialog").GetComponent<VipDialog>();
			}
			vipDialog.transform.localPosition = new Vector3(0,0,-5);;
			return vipDialog;
		}
	}
	
	/// <summary>
	/// 场景字幕属性访问器
	/// </summary>
	public Subtitle Subtitle{
		get{
			if (subtitle==null) {
				// The subtitle is placed under this object's parent, not this object, at scale
				// 0.01. mainPanel's layer is copied so the same camera renders it.
				GameObject go = Instantiate(Resources.Load ("Prefab/Subtitle")) as GameObject;
				go.name = "Subtitle";
				Transform trans = go.transform;
				trans.parent = transform.parent.transform;
				trans.localPosition = new Vector3(0, 0, -20);
				trans.localRotation = Quaternion.identity;
				trans.localScale = new Vector3(0.01f, 0.01f, 1);
				
				go.layer = mainPanel.layer;
				subtitle = go.GetComponent<Subtitle>();
			}
			return subtitle;
		}
	}
	/// <summary>
	/// 当前的窗体类型
	/// </summary>
	public WinForm CurWinForm{
		get{
			return curWin;
		}
	}
	
	void OnEnable() {
		// Clears both fonts' expanded characters and subscribes to the return-key and battle
		// messages. OnDisable removes the same two listeners, so handlers never outlive this
		// component.
		cardFont.ClearExpandChar(false);
		mainFont.ClearExpandChar(false);
		Messenger.AddListener(MessageType.ReturnKey, OnReturn);
		Messenger.AddListener(MessageType.Battle, ToBattle);
	}

	void OnDisable() {
		// Saves app parameters before clearing fonts and unsubscribing.
		GameData.SaveAppParams();
		cardFont.ClearExpandChar(false);
		mainFont.ClearExpandChar(false);
		Messenger.RemoveListener(MessageType.ReturnKey, OnReturn);
		Messenger.RemoveListener(MessageType.Battle, ToBattle);
	}
}
