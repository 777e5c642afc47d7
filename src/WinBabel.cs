/*
 * Loads the player list, waits for the reply by polling Access.optionFlag, then fills the top-five
 * ranking labels and the current floor, and rebuilds one grid item per GameData.Babel entry.
 * Access.playerList.reserve holds two values: reserve / 1000 is the count shown in freeNum, and
 * reserve % 1000 is the zero-based current floor that the scroll and fight-button logic also read.
 * Each load first runs Dispose to tear down the previous items.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;

public class WinBabel : WinForm
{
	public GameObject prefab;
	
	public UILabel[] rank;
	public UILabel freeNum;       // 重置次数
	public UILabel propNum;
	public UILabel layer;         // 当前闯到了第几层

	public MouseEventForward btnHelp;
	public GameObject btn_start;

	public UILabel cur;
	
	public UIGrid grid;
	
	GameObject[] mItem;
	UIDraggablePanel panel;
	bool pass = false;

	void Start ()
	{
		btnHelp.SetClick(Help);
		btn_start.GetComponent<MouseEventForward>().SetClick(BtnFight);
	}
	
	public override void Initialization(int value)
	{
		// Cancels any pending delayed DestroySelf before reloading; the coroutine runs on the
		// manager, so its lifetime follows the manager's object.
		base.CancelInvoke("DestroySelf");
		this.Dispose();
		
		Manager.StartCoroutine(GetData());
	}
	
	private IEnumerator GetData()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		
		float timeout = 0;
		// Reset before the request because the loop waits for the reply to make it non-zero;
		// positive is treated as success, negative as failure.
		Access.optionFlag = 0;
		
		Client.GetTypePlayerList("ttt", 0);
		while(Access.optionFlag == 0)
		{
			timeout += 0.1f;
			// Past the timeout the wait ends; only a window not yet shown is destroyed.
			if(timeout >= 30f)
			{
                if (!Active) this.DestroySelf();
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		if(Access.optionFlag > 0)
		{
			ApplyData();
            // Enter runs only on the first load; a window already shown just gets its data
            // refreshed.
            if (!Active) this.Enter();
		}
		else if(Access.optionFlag < 0 && !Active)
		{
			DestroySelf();
		}
		
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	void ApplyData()
	{
		this.Dispose();
        if (panel == null)
        {
            panel = grid.GetComponent<UIDraggablePanel>();
        }

		if(Access.playerList.players != null)
		{
            for (int i = 0; i < 5; ++i)
            {
                try
                {
                    // Rank is zero-based, shown one-based and capped at 70: rank 4 shows (5), rank
                    // 75 shows (70). With fewer than five players the missing index throws, and
                    // the catch blanks that label.
                    this.rank[i].text = Access.playerList.players[i].nickName + "(" + (Access.playerList.players[i].rank + 1 > 70 ? 70 : Access.playerList.players[i].rank + 1) + ")";
                }
                catch
                {
                    this.rank[i].text = string.Empty;
                }
            }
        }

        pass = false;
        this.freeNum.text = Access.playerList.reserve / 1000 + string.Empty;

        // An index above 69 counts as passed. Reserve 2070 sets pass and is stepped down to 2069
        // in the shared list, so the labels show floor 70 and the scroll targets index 69.
        if ((Access.playerList.reserve % 1000) > 69)
        {
            pass = true;
            Access.playerList.reserve--;
        }

        var level = (Access.playerList.reserve % 1000) + 1;
        this.cur.text = "所在层:" + level;
        this.layer.text = level + string.Empty;

        // 设置数据
        GameData.Babel[] babels = GameData.GetBabels();
        if (mItem == null)
        {
            mItem = new GameObject[babels.Length];
        }
        for (int i = 0; i < mItem.Length; i++)
        {
            mItem[i] = NGUITools.AddChild(grid.gameObject, prefab, "layer_" + i.ToString("d2"));
            mItem[i].GetComponent<ItemBabel>().Init(babels[i].award);
        }

        this.grid.Reposition();
        this.panel.RestrictWithinBounds(true);
        // The scroll to the current floor runs 0.1 s later, after Reposition and
        // RestrictWithinBounds.
        Invoke("ShowLocalPosition", 0.1f);
    }

    private void ShowLocalPosition()
    {
        var idx = Access.playerList.reserve % 1000;
        panel.ConstraintChild(idx, true);
    }

    void OnAlignmentChildChange(int idx)
    {
        var level = idx+1;
        layer.text = level + string.Empty;
        // Any floor but the current one disables the fight button; the current floor enables it
        // unless it is already passed.
        if (idx != Access.playerList.reserve % 1000)
        {
            this.btn_start.GetComponent<UIImageButton>().enabled = false;
        }
        else
        {
            this.btn_start.GetComponent<UIImageButton>().enabled = !pass;
        }
    }

    void BtnFight()
    {
        var curLevel = Access.playerList.reserve % 1000 + 1;
        Client.ToBattle((uint)curLevel, "5");
    }

    protected override IEnumerator OnEnter()
    {
        yield return new WaitForSeconds(0.2F);
        Manager.ChangeCurWinForm(this);
    }
    
    public override void Dispose()
    {
        if(mItem != null)
        {
            // Detaching first removes the items from the grid at once, since Object.Destroy takes
            // effect only at the end of the frame.
            grid.transform.DetachChildren();
            
            foreach (GameObject item in mItem)
            {
                if(item != null)
                {
                    Object.Destroy(item.gameObject);
                }
            }
            mItem = null;
        }
    }
    
    public MainHallManager Manager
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

    void Help()
    {
        Manager.Help.Enter("9|2");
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
