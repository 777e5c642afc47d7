/*
 * Shows the daily liveness window: on initialization it clears old widgets, requests liveness data
 * from the server, and polls the shared Access.optionFlag until a reply or a 30 second timeout. On
 * success, ApplyData builds one reward widget per threshold along the slider and one row per
 * GameData liveness entry in the grid, then the window enters if not already active. Clicking a
 * claimable reward runs the same request-and-poll pattern to claim it, then marks it claimed and
 * shows a tip. Row "go" buttons open other windows by liveness sn.
 */
using System.Collections;
using UnityEngine;

public class WinLiveness : WinForm 
{
	public GameObject	item_liveness;
	public GameObject	widget_prize;
	public UIGrid		grid;
	public UISlider		slider;
	public UILabel		progress;
	
	/// <summary>
	/// One ItemLiveness per GameData liveness entry, in the same order; null when nothing is built.
	/// </summary>
	private ItemLiveness[]	mItem;
	/// <summary>
	/// Reward widgets indexed like Access.livenessData.threshold, so index i always matches
	/// threshold[i].
	/// </summary>
	private GameObject[]	btn_widgetprize;
	
	void Start()
	{
	}
	
	public override void Initialization (int value)
	{
		// Stops any pending Invoke of DestroySelf so it cannot fire while the data reloads.
		base.CancelInvoke("DestroySelf");
		
		// Clears widgets from a previous load before the coroutine rebuilds them.
		Dispose();
		Manager.StartCoroutine(GetLivenessData());
	}
	
	private IEnumerator GetLivenessData()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		
		float timeout = 0f;
		// Reset to 0 before the request; the reply sets it positive on success or negative on
		// failure, and the loop below waits while it stays 0.
		Access.optionFlag = 0;
		
		Client.GetLivenessData();
		
		while(Access.optionFlag == 0)
		{
			// Each pass adds 0.1 for a 0.1 s wait, so the loop gives up after about 301 passes,
			// roughly 30 seconds.
			timeout += 0.1f;
			if(timeout > 30f)
			{
				if(!Active)
				{
					DestroySelf();
				}
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		if(Access.optionFlag > 0)
		{
			// Fills the UI before Enter so the window appears already populated.
			ApplyData();
			
			if(!Active)
			{
				Enter();
			}
		}
		else if(Access.optionFlag < 0)
		{
			if(!Active)
			{
				DestroySelf();
			}
		}
		
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	protected override IEnumerator OnEnter()
	{
		yield return new WaitForSeconds(0.2f);
		Manager.ChangeCurWinForm(this);
	}
	
	public override void Dispose ()
	{
		if(mItem != null)
		{
			// Destroy only takes effect at frame end, so children are detached first to keep them
			// out of a following grid.Reposition.
			grid.transform.DetachChildren();
			foreach(ItemLiveness item in mItem)
			{
				if(item != null)
				{
					Destroy(item.gameObject);
				}
			}
			mItem = null;
		}
		
		if(btn_widgetprize != null)
		{
			foreach(GameObject widget in btn_widgetprize)
			{
				if(widget != null)
				{
					Destroy(widget);
				}
			}
			btn_widgetprize = null;
		}
	}
	
	new public MainHallManager Manager
	{
		get
		{
			if(manager != null || !(manager is MainHallManager))
			{
				manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return manager as MainHallManager;
		}
	}
	
	private void ApplyData()
	{
		int length = Access.livenessData.threshold.Length;
		// The last threshold is taken as the maximum; for thresholds 20,40,60,80,100 and
		// livenessVal 50 the slider shows 0.5.
		float max_value = Access.livenessData.threshold[length-1];
		progress.text = "当前进度:" + Access.livenessData.livenessVal + "/" + max_value;
		slider.sliderValue = Access.livenessData.livenessVal / max_value;
		
		btn_widgetprize = new GameObject[length];
		for(int i=0; i<length; ++i)
		{
			GameObject widget = NGUITools.AddChild(slider.transform.parent.gameObject, widget_prize);
			widget.name = "WidgetPrize_" + i.ToString("d2");
			// Widgets are spaced 160 units apart from -400, so five thresholds sit at -400, -240,
			// -80, 80 and 240.
			widget.transform.localPosition = new Vector3(-400 + i*160, 9f, 0);
			widget.GetComponentInChildren<UISprite>().spriteName = "liveness_reward_" + i;
			// Each widget falls in one of three states: already claimed, not yet reached (showing
			// the threshold), or claimable with a pulsing glow and a click handler that carries
			// the threshold.
			if(HasObtained(Access.livenessData.threshold[i]))
			{
				widget.GetComponentInChildren<UILabel>().text = "已领取";
				widget.GetComponent<UIButtonScale>().enabled = false;
			}
			else if(Access.livenessData.threshold[i] > Access.livenessData.livenessVal)
			{
				widget.GetComponentInChildren<UILabel>().text = Access.livenessData.threshold[i].ToString();
				widget.GetComponent<UIButtonScale>().enabled = false;
			}
			else
			{
				UISprite sprite = NGUITools.AddSprite(widget, widget.GetComponentInChildren<UISprite>().atlas, "liveness_reward_glow");
				sprite.name = "glow";
				sprite.cachedTransform.localPosition = new Vector3(0, 0, 0.25f);
				TweenAlpha alpha = sprite.gameObject.AddComponent<TweenAlpha>();
				alpha.duration = 0.5f;
				alpha.style = UITweener.Style.PingPong;
				alpha.from = 0;
				alpha.to = 1;
				alpha.Play(true);
				widget.GetComponentInChildren<UILabel>().text = "可领取";
				// The threshold value becomes the click parameter that GetLivenessReward sends as
				// the reward point.
				widget.GetComponent<MouseEventForward>().SetClick(BtnPrize, Access.livenessData.threshold[i]);
			}
			
			btn_widgetprize[i] = widget;
		}
		
		GameData.Liveness[] livenesses = GameData.GetLiveness();
		length = livenesses.Length;
		UIDraggablePanel drag = grid.GetComponent<UIDraggablePanel>();
		
		if(mItem == null)
			mItem = new ItemLiveness[length];
		
		for(int i=0; i<length; ++i)
		{
			GameObject row = NGUITools.AddChild(grid.gameObject, item_liveness);
			row.name = ("liveness_" + i.ToString("d2"));
			row.GetComponent<UIDragPanelContents>().draggablePanel = drag;
			
			ItemLiveness script = row.GetComponent<ItemLiveness>();
			// Liveness sn is 1-based, so sn 1 reads itemNum[0].
			script.Init(livenesses[i], Access.livenessData.itemNum[livenesses[i].sn-1]);
			script.btn_go.GetComponent<MouseEventForward>().SetClick(ClickGo,livenesses[i].sn);
			mItem[i] = script;
		}
		
		grid.Reposition();
		drag.RestrictWithinBounds(true);
		drag.ConstraintTop(true);
		
		// When the data arrives before the window is shown, the built content is hidden until it
		// enters.
		if(!Active)
		{
			slider.transform.parent.gameObject.SetActiveRecursively(false);
			grid.gameObject.SetActiveRecursively(false);
		}
	}
	
	private bool HasObtained(int point)
	{
		// A null or empty claimed list means no reward counts as obtained.
		if(Access.livenessData.obtainedReward == null || Access.livenessData.obtainedReward.Length == 0)
		{
			return false;
		}
		
		foreach(int p in Access.livenessData.obtainedReward)
		{
			if(point == p)
			{
				return true;
			}
		}
		return false;
	}
	
	private void ClickGo(MouseEventForward mef)
	{
		int sn = (int)mef.Param;
		// Each sn opens its own window; an sn outside 1 to 11 does nothing.
		switch(sn)
		{
			case 1:
				Manager.ShowWinForm(WinFormStyle.WinMap);
				break;
			case 2:
				Manager.SendMessage("OnOnlinePrize");
				break;
			case 3:
				Manager.ShowWinForm(WinFormStyle.WinPVP);
				break;
			case 4:
				Manager.ShowWinForm(WinFormStyle.WinRank);
				break;
			case 5:
				Manager.ShowWinForm(WinFormStyle.WinStrengthen,1);
				break;
			case 6:
				Manager.ShowWinForm(WinFormStyle.WinStrengthen,2);
				break;
			case 7:
				Manager.ShowWinForm(WinFormStyle.WinBackpack);
				break;
			case 8:
				Manager.ShowWinForm(WinFormStyle.WinTreasure);
				break;
			case 9:
				Manager.ShowWinForm(WinFormStyle.WinShop,1);
				break;
			case 10:
				Manager.ShowWinForm(WinFormStyle.WinBackpack);
				break;
			case 11:
				Manager.ShowWinForm(WinFormStyle.WinBuyCard);
				break;
		}
	}
	
	private void GetOnlinePrize()
	{
		// Counts one more online prize for the sn 2 entry, whose count lives at itemNum[1].
		Access.livenessData.itemNum[1]++;
		GameData.Liveness data = GameData.GetLiveness(2);
		
		// Once the count passes the cap in data.value[1], no liveness is added; otherwise value[0]
		// is added.
		if(Access.livenessData.itemNum[1] > data.value[1])	return;
		
		Access.livenessData.livenessVal += data.value[0];
		
		int length = Access.livenessData.threshold.Length;
		float max_value = Access.livenessData.threshold[length-1];
		foreach(ItemLiveness item in mItem)
		{
			if(item.SN == 2)
			{
				item.count.text = Access.livenessData.itemNum[1] + "/" + data.value[1];
				break;
			}
		}
		
		progress.text = "当前进度[ff0000]" + Access.livenessData.livenessVal + "[-]";
		slider.sliderValue = Access.livenessData.livenessVal / max_value;
		for(int i=0; i<length; ++i)
		{
			GameObject widget = btn_widgetprize[i];
			// Rewards whose threshold is now reached and whose button is still disabled gain a
			// glow, the claimable text and a click handler.
			if(Access.livenessData.threshold[i] <= Access.livenessData.livenessVal)
			{
				UIImageButton btn = widget.GetComponent<UIImageButton>();
				if(!btn.enabled)
				{
					btn.enabled = true;
					UISprite sprite = NGUITools.AddSprite(widget, widget.GetComponentInChildren<UISprite>().atlas, "spree_glow");
					sprite.name = "glow";
					TweenAlpha alpha = sprite.gameObject.AddComponent<TweenAlpha>();
					alpha.duration = 0.5f;
					alpha.style = UITweener.Style.PingPong;
					alpha.from = 0;
					alpha.to = 1;
					alpha.Play(true);
					widget.GetComponentInChildren<UILabel>().text = "可领取";
					widget.GetComponent<MouseEventForward>().SetClick(BtnPrize, Access.livenessData.threshold[i]);
				}
			}
		}
	}
	
	private void BtnPrize(MouseEventForward mef)
	{
		StartCoroutine(GetLivenessReward(mef));
	}
	
	private IEnumerator GetLivenessReward(MouseEventForward mef)
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
		// The threshold stored by SetClick is the point sent to the server.
		int point = (int)mef.Param;
		float timeout = 0f;
		Access.optionFlag = 0;
		
		Client.GetLivenessReward(point);
		
		while(Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if(timeout > 30f)
			{
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		if(Access.optionFlag > 0)
		{
			Transform glow = mef.transform.FindChild("glow");
			if(glow != null)
			{
				Destroy(glow.gameObject);
			}
			mef.GetComponentInChildren<UILabel>().text = "已领取";
			mef.GetComponent<UIButtonScale>().enabled = false;
			// Clears the handler so a claimed reward cannot be requested again.
			mef.SetClick(null,null);
			
			LivenessRewardShow();
		}
		
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	private void LivenessRewardShow()
	{
		string tip = "[00FF00]";
		if(Access.livenessReward.gold > 0)
		{
			// Comparing against the bare colour tag tells whether a line was already added, so a
			// newline goes only before the second and later lines.
			tip += (tip == "[00FF00]" ? "" : "\n") + ("获得:金币×" + Access.livenessReward.gold);
		}
		if(Access.livenessReward.copper > 0)
		{
			tip += (tip == "[00FF00]" ? "" : "\n") + ("获得:铜板×" + Access.livenessReward.copper);
		}
		if(Access.livenessReward.score > 0)
		{
			tip += (tip == "[00FF00]" ? "" : "\n") + ("获得:战功×" + Access.livenessReward.score);
		}
		// An item line needs both a positive count and a positive prop sn, since the sn is used to
		// look up the item name.
		if(Access.livenessReward.prop_val > 0 && Access.livenessReward.prop_sn > 0)
		{
			tip += (tip == "[00FF00]" ? "" : "\n") + "获得:" + GameData.GetProps(Access.livenessReward.prop_sn).name + "×" + Access.livenessReward.prop_val;
		}
		tip += "[-]";
		Messenger.Broadcast<string>(MessageType.TipTool, tip);
	}
	
	private void Return()
	{
		Manager.ToHome();
	}
	
	private void Home()
	{
		Manager.ToHome();
	}
}
