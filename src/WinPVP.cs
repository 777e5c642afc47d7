/*
 * Runs the PVP arena window. Initialization clears old cards and the merge material, then a
 * coroutine started on the MainHallManager waits for the server to set Access.optionFlag before
 * entering or destroying the window. Update turns a cooldown counter into hours, minutes and
 * seconds about twice a second, and Start wires the home, return and help buttons.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("框体/PVP竞技场")]
public class WinPVP : WinForm {
	
	/// <summary>
	/// 三张牌的预制
	/// </summary>
	public GameObject card_prefab;
	
	public UILabel[] infos;
	
	//扑克的各个回合
	public GameObject[] dots;
	/// <summary>
	/// 加成的显示图片
	/// </summary>
	public Texture2D[] infoPics;
	//当前buff等级
	public UILabel buffLevel;
	//buff重置的时间
	public UILabel buffTime;
	
	//当前剩余的次数
	public UILabel cardLab;
	
	//当前boss的血量
	public UILabel boosLife;
	
	//帮助和返回按钮
	public MouseEventForward btnHome, btnReturn, btnHelp, btnSwitchCards, btnBuff, btnFight;
	
	/// <summary>
	/// 用于纹理合并的材料，占用资源，所以要及时销毁掉
	/// </summary>
	Material mergeMat;
	
	/// <summary>
	/// 负责当前对象析构时的资源回收
	/// </summary>
	GameObject[] cards;
	
	float delta = 0;
	
	#region mono
	
	// Use this for initialization
	void Start () {
		btnHome.SetClick(Home);
		btnReturn.SetClick(Return);
		btnHelp.SetClick(Help);
	}
	
	// Update is called once per frame
	void Update () {
		// Runs about every half second rather than every frame; a value of 3725 seconds gives h 1,
		// m 2, s 5.
		if (delta > .5f){
			int s =Access.coldTime.coldTime[1] % 60;
			int m =Access.coldTime.coldTime[1] / 60 % 60;
			int h =Access.coldTime.coldTime[1] / 3600;
			
			delta = 0f;
		} else {
			delta += Time.deltaTime;
		}
	}
	#endregion

	#region WinForm
	public override void Initialization(int value)
	{
		// Cancels a pending DestroySelf so that a reopened window is not destroyed.
		CancelInvoke("DestroySelf");
		
		Dispose();

		// Started on the manager, since this window may still be inactive and an inactive object
		// cannot start coroutines.
		Manager.StartCoroutine(SynData());
	}
	
	IEnumerator SynData()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");

		float timeout = 0;
		// Reset to 0 before polling; a positive value means success and a negative one means
		// failure.
		Access.optionFlag = 0;
	    while (Access.optionFlag == 0)
	    {
	        // The counter adds 0.1 per wait, so the loop gives up after about 300 polls.
	        timeout += 0.1f;
	        if (timeout > 30)
			{
				if (!Active)
					DestroySelf();
				yield break;
			}
	        yield return new WaitForSeconds(0.1f);
	    }
	    
		if (Access.optionFlag > 0)
		{
			ApplyData();
			
			if (!Active)
				Enter ();
		}
		else if (Access.optionFlag < 0 && !Active)
			DestroySelf();
		
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	void ApplyData()
	{

	}

	protected override System.Collections.IEnumerator OnEnter()
	{		
		yield return new WaitForSeconds (0.2f);

		Manager.ChangeCurWinForm (this);
	}
	
	public override void Dispose()
	{
		//用于处理各种需要重复利用的容器的状态重置
		if (cards != null)
		{
			for (int i = 0; i < cards.Length; i++)
			{
				if(cards[i] != null )
	 				GameObject.Destroy(cards[i]);
			}
			
			cards = null;
		}
		
		// The texture is destroyed on its own, because destroying a material does not free the
		// texture it uses.
		if (mergeMat != null)
		{
			if (mergeMat.mainTexture != null)
				GameObject.Destroy(mergeMat.mainTexture);
			GameObject.Destroy(mergeMat);
			mergeMat = null;
		}
	}
	#endregion

	#region private
	
	/// <summary>
	/// 点击回合牌型说明时执行
	/// </summary>
	void ClickRare(MouseEventForward mef)
	{
		int index = (int)mef.Param;
		
	}
	
	
	void ClickBuff()
	{
	}
	
	void ClickOccupied()
	{
	}
	
	void ClickAddTimes()
	{

	}
	
	#endregion
	
	public MainHallManager Manager{
		get {
			if (manager != null || !(manager is MainHallManager))
			    manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			return manager as MainHallManager;
		}
	}

	#region btn event handle
	void Help()
	{
		Manager.Help.Enter("3|0");
	}
	
	void Return()
	{
        Manager.ToHome();
	}
	
	void Home()
	{
        Manager.ToHome();
	}
	#endregion
}
