/*
 * A social window with four views that share one scrolling table. Views 0 and 2 list messages and
 * views 1 and 3 list players; the server option for each comes from GetOptStr. OnPage requests a
 * batch, waits on Access.optionFlag, appends the result to messageData or playerData and calls
 * BuildMessageList or BuildPlayerList. Those builders keep only a window of built pages in
 * itemList: five pages of 4 messages, or two pages of 10 players, each page with its own atlas
 * material in mergeMat. OnDragPage moves that window one page at a time and fetches more once the
 * loaded data runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WinSocial : WinForm
{
    #region Fields
    public GameObject item_social;
    public GameObject item_message;
    public Texture2D[] tableBgs;
    public UITexture tableBg;
    public UIInput nameIpt;
    public MouseEventForward btnFind;
    public MouseEventForward btnBroad;
    public MouseEventForward btnFriend;
    public MouseEventForward btnBroadcast;
    public MouseEventForward btnMessage;
    public MouseEventForward btnGrudge;
    #endregion

    #region Properties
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
    /// <summary>
    /// Counts the pages the loaded data fills, at 4 messages or 10 players per page, rounded up.
    /// For example, 9 messages give ceil(2.25) = 3 and 21 players give ceil(2.1) = 3.
    /// </summary>
    public int TotalPage
    {
        get
        {
            switch (view)
            {
                default:
                    return messageData == null ? 0 : Mathf.CeilToInt(messageData.Count * 0.25f);
                case 1:
                case 3:
                    return playerData == null ? 0 : Mathf.CeilToInt(playerData.Count * 0.1f);
            }
        }
    }
    /// <summary>
    /// Counts the leading itemList rows whose first slot is built, which is the number of pages the
    /// cache window holds. Counting stops at the first empty row.
    /// </summary>
    private int HasPage
    {
        get
        {
            int p = 0;
            if (itemList != null)
            {
                for (int n = 0; n < itemList.GetLength(0); n++)
                {
                    if (itemList[n, 0] != null) { p++; }
                    else { break; }
                }
            }	
            return p;
        }
    }
    /// <summary>
    /// Each page shift increments this count. On the sixth increment Resources.UnloadUnusedAssets
    /// runs and the count restarts.
    /// </summary>
    private int DelCnt
	{
		get { return delCnt; }
		set 
		{
			delCnt = value;
			if(delCnt > 5)
			{
				Resources.UnloadUnusedAssets();
				delCnt = 0;
			}
		}
	}
	/// <summary>
	/// Created on first use from the Prefab/DialogMsg resource and placed below the window. Dispose
	/// destroys it, and the next use builds a new one.
	/// </summary>
	private DialogMsg MessageWin
	{
		get
		{
			if(mDialogMsg == null)
			{
				mDialogMsg = NGUITools.AddChild(this.gameObject, Resources.Load("Prefab/DialogMsg") as GameObject, string.Empty).GetComponent<DialogMsg>();
				mDialogMsg.name = "DialgMsg";
				mDialogMsg.transform.parent = this.transform;
				mDialogMsg.transform.localPosition = new Vector3(0f, -450f, -2f);
				mDialogMsg.transform.localScale = Vector3.one;
			}
			
			return mDialogMsg;
		}
	}
    #endregion

    #region Unity
    /// <summary>
    /// Applies the same toggles OnPage uses on a view change: the broadcast button appears only in
    /// view 0, and the name field and find button appear in the other views.
    /// </summary>
    private void OnEnable()
    {
		btnBroad.gameObject.SetActiveRecursively(view == 0);
        nameIpt.gameObject.SetActiveRecursively(view != 0);
        btnFind.gameObject.SetActiveRecursively(view != 0);
    }

    private void Start()
    {
        btnBroad.SetClick(OnBroadMsg);
        // Each tab button passes its view number, 0 to 3, as the click parameter.
        btnBroadcast.SetClick(ClickChangeView, 0);
        btnFriend.SetClick(ClickChangeView, 1);
        btnMessage.SetClick(ClickChangeView, 2);
        btnGrudge.SetClick(ClickChangeView, 3);
        btnFind.SetClick(ClickFindFriend);
    }
    #endregion

    #region Methods
    public override void Initialization(int value)
    {
        CancelInvoke("DestroySelf");
        Dispose();
        panel = table.GetComponent<UIDraggablePanel>();
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
        // view is set to -1 so the first OnPage always counts as a view change and applies the
        // background and button setup.
        view = -1;
        // The coroutine runs on the manager, so it keeps running while this window is still
        // inactive. A pending new message opens view 2; otherwise view 0 opens.
        Manager.StartCoroutine(OnPage(Access.userUpdate.newMessageNum > 0 ? 2 : 0, 1));
    }

    private IEnumerator OnPage(int view, int page) 
    {
        isLoading = true;
        var timeout = 0f;
        Access.optionFlag = 0;
        switch (view)
        {
            case 0:
            // Message views page by cursor and ignore the page argument. They send the sn of the
            // last loaded message, or int.MaxValue when nothing is loaded. Player views request a
            // page number.
            case 2: Client.PlayerMessage("lst|" + (messageData == null || messageData.Count <= 0 ? int.MaxValue : messageData[messageData.Count - 1].sn), GetOptStr(view)); break;
            case 1:
            case 3: Client.GetTypePlayerList(GetOptStr(view), page); break;
        }
        // Polls every 0.1 s and gives up after about 30 s (300 polls). On timeout a window that
        // never became active is destroyed rather than left hidden, and isLoading is cleared.
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
            {
                if (!Active)
                {
                    DestroySelf();
                }
                isLoading = false;
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        // A changed view clears everything through Dispose before the batch is appended. tableBgs
        // must hold a texture for each view index from 0 to 3.
        if (this.view != view)
        {
            Dispose();
            panel.ConstraintTop(true);
            this.view = view;
            tableBg.mainTexture = tableBgs[view];
            btnBroad.gameObject.SetActiveRecursively(view == 0);
            nameIpt.gameObject.SetActiveRecursively(view != 0);
            btnFind.gameObject.SetActiveRecursively(view != 0);
        }
        // The next forward drag in a player view asks for serverPage + 1.
        serverPage = page;
        if (Access.optionFlag > 0)
        {
            switch (view)
            {
                case 0:
                case 2:
                    if (Access.messages.messages != null)
                    {
                        if (messageData == null) messageData = new List<UserMessage>();
                        // A short batch (fewer than 4 messages or fewer than 10 players) or a null
                        // array marks the server list as exhausted.
                        if (Access.messages.messages.Length < 4) mOver = true;
                        foreach (var info in Access.messages.messages) messageData.Add(info);
                        BuildMessageList();
                    }
                    else mOver = true;
                    break;
                case 1:
                case 3:
                    if (Access.playerList.players != null)
                    {
                        if (playerData == null) playerData = new List<PlayerInfo>();
                        if (Access.playerList.players.Length < 10) mOver = true;
                        foreach (var info in Access.playerList.players) playerData.Add(info);
                        BuildPlayerList();
                    }
                    else mOver = true;
                    break;
            }
            // The window is shown only after the first reply. A failed reply also shows it, with
            // mOver set so that no further fetch is tried.
            if (!Active) Enter();
        }
        else if (Access.optionFlag < 0)
        {
            mOver = true;
            if (!Active) Enter();
        }
        Messenger.Broadcast(MessageType.AppStatusBarExit);
        isLoading = false;
    }

    protected override IEnumerator OnEnter()
    {
        yield return new WaitForSeconds(0.2f);
        Manager.ChangeCurWinForm(this);
    }

    public override void Dispose()
    {
        // Resets the paging state and destroys every built row, the dialog, the cached textures
        // and each page material with its atlas. Both data lists are cleared but kept. It also
        // asks Client to refresh user info.
        curPageIdx = 0;
        serverPage = 0;
        mOver = false;
        mDirection = 0;
        DelCnt = 0;
        // Children are detached first because Destroy is deferred to the end of the frame, so the
        // table will not lay out rows that are about to go.
        table.transform.DetachChildren();
        if (playerData != null) playerData.Clear();
        if (messageData != null) messageData.Clear();
        if (itemList != null)
        {
            table.transform.DetachChildren();
            foreach (var v in itemList)
            {
                if (v != null) { GameObject.Destroy(v); }
            }
            itemList = null;
        }
        if (mDialogMsg != null) GameObject.Destroy(mDialogMsg.gameObject);
        if (avatarTexs != null)
        {
            foreach (Texture2D v in avatarTexs.Values)
                if (v != null) GameObject.Destroy(v);
            avatarTexs.Clear();
            avatarTexs = null;
        }
        if (roleTexs != null)
        {
            foreach (Texture2D v in roleTexs.Values)
                if (v != null) GameObject.Destroy(v);
            roleTexs.Clear();
            roleTexs = null;
        }
        if (mergeMat != null)
        {
            foreach (Material v in mergeMat)
            {
                if (v != null)
                {
                    if (v.mainTexture != null) GameObject.Destroy(v.mainTexture);
                    GameObject.Destroy(v);
                }
            }
            mergeMat = null;
        }
        Client.UpdateUserInfo();
    }

    private void BuildPlayerList()
    {
        if (playerData == null || playerData.Count == 0) return;
        // init
        if (itemList == null) itemList = new GameObject[2, 10];
        if (avatarTexs == null) avatarTexs = new Dictionary<string, Texture2D>();
        if (roleTexs == null) roleTexs = new Dictionary<ushort, Texture2D>();
        if (mergeMat == null) mergeMat = new Material[2];
        // show old page, prepare new page
        var cnt = 0;
        // Shifts forward only when the second page is built. Row 0 and its material are destroyed,
        // row 1 moves up, curPageIdx grows and cnt counts the removed items. mergeMat[1] still
        // points at the moved material until the loop below builds a new second page.
        if (mDirection > 0)
        {
            if (itemList[1, 0] != null)
            {
                curPageIdx++;
                for (var i = 0; i < 10; i++)
                {
                    if (itemList[0, i] != null)
                    {
                        itemList[0, i].transform.parent = null;
                        GameObject.Destroy(itemList[0, i]);
                        cnt++;
                    }
                    itemList[0, i] = itemList[1, i];
                    itemList[1, i] = null;
                    if (itemList[0, i] != null) { itemList[0, i].gameObject.name = "player_0_" + i; }
                }
                if (mergeMat[0] != null)
                {
                    if (mergeMat[0].mainTexture != null) GameObject.Destroy(mergeMat[0].mainTexture);
                    GameObject.Destroy(mergeMat[0]);
                }
                mergeMat[0] = mergeMat[1];
            }
        }
        else if (mDirection < 0)
        {
            // Moves backward. Row 0 moves down into row 1, destroying the old second page, and cnt
            // counts the moved items. Row 0 is rebuilt below for the earlier page.
            if (curPageIdx <= 0) return;
            curPageIdx--;
            for (var i = 0; i < 10; i++)
            {
                if (itemList[1, i] != null)
                {
                    itemList[1, i].transform.parent = null;
                    GameObject.Destroy(itemList[1, i]);
                }
                itemList[1, i] = itemList[0, i];
                itemList[0, i] = null;
                if (itemList[1, i] != null) { itemList[1, i].name = "player_1_" + i; cnt++; }
            }
            if (mergeMat[1] != null)
            {
                if (mergeMat[1].mainTexture != null) GameObject.Destroy(mergeMat[1].mainTexture);
                GameObject.Destroy(mergeMat[1]);
            }
            mergeMat[1] = mergeMat[0];
        }
        // cache current and each next page
        var maxPlayerCnt = playerData.Count;
        for (var pageCnt = 0; pageCnt < 2; pageCnt++)
        {
            // Row p shows players from (p + curPageIdx) * 10 onward. For example, with 23 players
            // and curPageIdx 1, row 0 takes players 10 to 19 and row 1 takes 20 to 22. Items that
            // are already built are skipped one by one.
            var newIdx = (pageCnt + curPageIdx) * 10;
            if (newIdx >= maxPlayerCnt) break;
            // Five slots per item: i*5 holds the avatar and i*5+1 to i*5+4 hold the four card
            // portraits. The UV loop below reads back the same layout.
            Texture2D[] newPageTex = new Texture2D[10 * 5];
            bool hasNewPage = false;
            for (var i = 0; i < 10; i++)
            {
                var newItemIdx = newIdx + i;
                if (newItemIdx >= maxPlayerCnt) break;
                var itemObj = itemList[pageCnt, i];
                if (itemObj != null) continue;
                itemObj = NGUITools.AddChild(table.gameObject, item_social, string.Empty);
                itemObj.name = "player_" + pageCnt + "_" + i;
                itemObj.GetComponent<UIDragPanelContents>().draggablePanel = panel;
                var item = itemObj.GetComponent<ItemSocial>();
                item.btn_message.SetClick(BtnMessage, playerData[newItemIdx].sn);
                item.btn_delete.SetClick(ClickDeleteFriend, playerData[newItemIdx].sn);
                item.Init(playerData[newItemIdx]);
                Texture2D tex = null;
                // Avatars are cached by nickname and portraits by hero sn across pages, so
                // shifting pages reuses loaded textures. Remove before Add avoids a duplicate key
                // when a null entry was stored.
                avatarTexs.TryGetValue(playerData[newItemIdx].nickName, out tex);
                if (tex == null)
                {
                    tex = GameData.LoadUserIcon(playerData[newItemIdx].logo, playerData[newItemIdx].vipLevel);
                    avatarTexs.Remove(playerData[newItemIdx].nickName);
                    avatarTexs.Add(playerData[newItemIdx].nickName, tex);
                }
                newPageTex[i * 5] = tex;
                // A player with fewer than four cards throws inside this block. The exception is
                // printed and the missing portraits stay null.
                try
                {
                    for (var n = 1; n < 5; n++)
                    {
                        tex = null;
                        var heroSn = playerData[newItemIdx].cards[n - 1];
                        roleTexs.TryGetValue(heroSn, out tex);
                        if (tex == null)
                        {
                            tex = GameData.LoadRoleLite(heroSn);
                            roleTexs.Remove(heroSn);
                            roleTexs.Add(heroSn, tex);
                        }
                        newPageTex[i * 5 + n] = tex;
                    }
                }
                catch (System.Exception e)
                {
                    print(e);
                }
                hasNewPage = true;
                itemList[pageCnt, i] = itemObj;
            }
            if (!hasNewPage) continue;
            // Builds one atlas and one material per page row. ARGB32 keeps the alpha channel for
            // the transparent shader.
            var newPageTexMap = new Texture2D(512, 512, TextureFormat.ARGB32, false);
            var uvInfo = newPageTexMap.PackTextures(newPageTex, 1);
            newPageTexMap.wrapMode = TextureWrapMode.Clamp;
            newPageTexMap.filterMode = FilterMode.Trilinear;
            newPageTexMap.anisoLevel = 4;
            mergeMat[pageCnt] = new Material(Shader.Find("Unlit/Transparent Colored"));
            mergeMat[pageCnt].mainTexture = newPageTexMap;
            for (var i = 0; i < 10; i++)
            {
                if (itemList[pageCnt, i] == null) break;
                var item = itemList[pageCnt, i].GetComponent<ItemSocial>();
                item.user_icon.material = mergeMat[pageCnt];
                item.user_icon.uvRect = uvInfo[i * 5];
                for (var j = 1; j < 5; j++)
                {
                    item.role[j - 1].material = mergeMat[pageCnt];
                    item.role[j - 1].uvRect = uvInfo[j + i * 5];
                    item.role[j - 1].GetComponent<UIDragPanelContents>().draggablePanel = panel;
                }
            }
        }
        table.RepositionNow();
        if (cnt != 0)
        {
            DelCnt++;
            var sp = panel.GetComponent<SpringPanel>();
            if (sp != null) { GameObject.Destroy(sp); }
            // The panel moves by 82 units per counted item, against the shift direction. For
            // example, a forward shift that dropped 10 items moves it by -820 on y. Any running
            // SpringPanel is destroyed first so it cannot pull the panel back.
            panel.MoveRelative(new Vector3(0f, -mDirection * cnt * 82, 0f));
        }
        // A fresh build, with direction 0, snaps the list to the top.
        if (mDirection == 0) panel.ConstraintTop(true);
        if (!Active)
        {
            table.gameObject.SetActiveRecursively(false);
        }
    }

    private void BuildMessageList()
    {
        if (messageData == null || messageData.Count == 0) return;
        // init
        if (itemList == null) itemList = new GameObject[5, 4];
        if (avatarTexs == null) avatarTexs = new Dictionary<string, Texture2D>();
        if (mergeMat == null) mergeMat = new Material[5];
        // show old page, prepare new page
        var cnt = 0;
        if (mDirection > 0)
        {
            // Shifts forward only when the last row is built. Row 0 and its material are
            // destroyed, rows 1 to 4 each move up one, and the freed row 4 is filled below.
            if (itemList[4, 0] != null)
            {
                curPageIdx++;
                for (var j = 0; j < 4; j++)
                {
                    for (var i = 0; i < 4; i++)
                    {
                        if (j == 0 && itemList[0, i] != null)
                        {
                            itemList[0, i].transform.parent = null;
                            GameObject.Destroy(itemList[0, i]);
                            cnt++;
                        }
                        itemList[j, i] = itemList[j + 1, i];
                        itemList[j + 1, i] = null;
                        if (itemList[j, i] != null) { itemList[j, i].gameObject.name = "player_" + j + "_" + i; }
                    }
                    if (j == 0 && mergeMat[0] != null)
                    {
                        if (mergeMat[0].mainTexture != null) GameObject.Destroy(mergeMat[0].mainTexture);
                        GameObject.Destroy(mergeMat[0]);
                    }
                    mergeMat[j] = mergeMat[j + 1];
                }
            }
        }
        else if (mDirection < 0)
        {
            if (curPageIdx <= 0) return;
            curPageIdx--;
            // Moves backward. Row 4 and its material are destroyed, rows 0 to 3 each move down
            // one, and the freed row 0 is rebuilt for the earlier page.
            for (var j = 4; j > 0; j--)
            {
                for (var i = 0; i < 4; i++)
                {
                    if (j == 4 && itemList[4, i] != null)
                    {
                        itemList[4, i].transform.parent = null;
                        GameObject.Destroy(itemList[4, i]);
                        cnt++;
                    }
                    itemList[j, i] = itemList[j - 1, i];
                    itemList[j - 1, i] = null;
                    if (itemList[j, i] != null) { itemList[j, i].gameObject.name = "player_" + j + "_" + i; }
                }
                if (j == 4 && mergeMat[4] != null)
                {
                    if (mergeMat[4].mainTexture != null) GameObject.Destroy(mergeMat[4].mainTexture);
                    GameObject.Destroy(mergeMat[4]);
                }
                mergeMat[j] = mergeMat[j - 1];
            }
        }
        // cache current and each next page
        var maxPlayerCnt = messageData.Count;
        for (var pageCnt = 0; pageCnt < 5; pageCnt++)
        {
            // Row p shows messages from (p + curPageIdx) * 4 onward. Each message adds one avatar
            // to newPageTex, packed into a 256 atlas.
            var newIdx = (pageCnt + curPageIdx) * 4;
            if (newIdx >= maxPlayerCnt) break;
            Texture2D[] newPageTex = new Texture2D[4];
            bool hasNewPage = false;
            for (var i = 0; i < 4; i++)
            {
                var newItemIdx = newIdx + i;
                if (newItemIdx >= maxPlayerCnt) break;
                var itemObj = itemList[pageCnt, i];
                if (itemObj != null) continue;
                itemObj = NGUITools.AddChild(table.gameObject, item_message, string.Empty);
                itemObj.name = "player_" + pageCnt + "_" + i;
                itemObj.GetComponent<UIDragPanelContents>().draggablePanel = panel;
                var item = itemObj.GetComponent<ItemMessage>();
                item.btnMessage.SetClick(ClickReMessage, messageData[newItemIdx].senderName);
                item.btnDelete.SetClick(ClickDelMessage, messageData[newItemIdx].sn);
                item.playerName.text = messageData[newItemIdx].senderName;
                item.playerLv.text = "Lv:" + messageData[newItemIdx].senderLv;
                item.time.text = messageData[newItemIdx].sendTime;
                item.content.text = messageData[newItemIdx].content;
                item.MessageSN = messageData[newItemIdx].sn;
                // A server value of 1 shows the unread tag, and ItemMessage clears it when the row
                // is clicked.
                item.IsNew = messageData[newItemIdx].isNew == 1;
                avatarTexs.TryGetValue(messageData[newItemIdx].senderName, out newPageTex[i]);
                if (newPageTex[i] == null)
                {
                    newPageTex[i] = GameData.LoadUserIcon(messageData[newItemIdx].senderLogo, messageData[newItemIdx].senderVipLv);
                    avatarTexs.Remove(messageData[newItemIdx].senderName);
                    avatarTexs.Add(messageData[newItemIdx].senderName, newPageTex[i]);
                }
                hasNewPage = true;
                itemList[pageCnt, i] = itemObj;
            }
            if (!hasNewPage) continue;
            var newPageTexMap = new Texture2D(256, 256, TextureFormat.ARGB32, false);
            var uvInfo = newPageTexMap.PackTextures(newPageTex, 1);
            newPageTexMap.wrapMode = TextureWrapMode.Clamp;
            newPageTexMap.filterMode = FilterMode.Trilinear;
            newPageTexMap.anisoLevel = 4;
            mergeMat[pageCnt] = new Material(Shader.Find("Unlit/Transparent Colored"));
            mergeMat[pageCnt].mainTexture = newPageTexMap;
            for (var i = 0; i < 4; i++)
            {
                if (itemList[pageCnt, i] == null) break;
                var item = itemList[pageCnt, i].GetComponent<ItemMessage>();
                item.playerAvatar.material = mergeMat[pageCnt];
                item.playerAvatar.uvRect = uvInfo[i];
            }
        }
        table.Reposition();
        if (cnt != 0)
        {
            DelCnt++;
            var sp = panel.GetComponent<SpringPanel>();
            if (sp != null) { GameObject.Destroy(sp); }
            panel.MoveRelative(new Vector3(0f, -mDirection * cnt * 82, 0f));
        }
        if (mDirection == 0) panel.ConstraintTop(true);
        if (!Active)
        {
            table.gameObject.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Ignored while a request is pending. f &gt; 0 steps back when a page is cached behind. f &lt;
    /// 0 steps forward: if the loaded data reaches past the cached window, the list is rebuilt
    /// locally. Otherwise, unless the server is exhausted, a batch is fetched with mDirection
    /// already 1, so the rebuild that follows shifts forward.
    /// </summary>
    private void OnDragPage(float f)
    {
        if (isLoading) return;
        mDirection = 0;
        if (f > 0)
        {
            if (curPageIdx > 0)
            {
                mDirection = -1;
                switch (view)
                {
                    default: BuildMessageList(); break;
                    case 1:
                    case 3: BuildPlayerList(); break;
                }
            }
        }
        else if (f < 0)
        {
            switch (view)
            {
                default:
                    // For example, with curPageIdx 0, 5 cached pages and 20 loaded messages, 0 + 5
                    // < 5 is false, so the next batch is fetched.
                    if (curPageIdx + HasPage < TotalPage)
                    {
                        mDirection = 1;
                        BuildMessageList();
                    }
                    else if (!mOver)
                    {
                        mDirection = 1;
						Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "更多信息...");
						// Message views page by cursor, so the page argument stays 1.
						Manager.StartCoroutine(OnPage(view, 1)); 
					}
                    break;
                case 1:
                case 3:
                    if (curPageIdx + HasPage < TotalPage)
                    {
                        mDirection = 1;
                        BuildPlayerList();
                    }
                    else if (!mOver)
                    {
                        mDirection = 1;
						Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "更多信息...");
                        Manager.StartCoroutine(OnPage(view, serverPage + 1)); 
					}
                    break;
            }
        }
    }
    private void Return() { Manager.ToHome(); }
    private void Home() { Manager.ToHome(); }
    private void ClickFindFriend() 
    {
        if (string.IsNullOrEmpty(nameIpt.text)) return;
        StartCoroutine(AddFriend());
    }
    private IEnumerator AddFriend() 
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        var timeout = 0f;
        Access.optionFlag = 0;
        // Adds a friend by the typed name. On success, the field is cleared and the friend view
        // reloads from page 1. Dispose empties the data first, and since the view is unchanged,
        // OnPage appends to empty lists.
        Client.FriendOption(0, nameIpt.text, "add");
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
            {
                if (!Active)
                {
                    DestroySelf();
                }
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if(Access.optionFlag > 0)
        {
            nameIpt.ClearText();
            if (view == 1) 
            { 
                Dispose();
                Manager.StartCoroutine(OnPage(1, 1));
            }
			Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "添加好友成功!");
        }
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }
    void ClickChangeView(MouseEventForward mef) 
    {
        var id = (int)mef.Param;
        // Reselecting the current view, or any view while a page is loading, does nothing.
        // Otherwise both lists are emptied so OnPage starts from the first page or cursor.
        if (view == id || isLoading) return;
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        if (messageData != null) messageData.Clear();
        if (playerData != null) playerData.Clear();
        Manager.StartCoroutine(OnPage(id, 1));
    }
    void OnBroadMsg() { MessageWin.GetComponent<DialogMsg>().Come(); }
    void BtnMessage(MouseEventForward mef) 
    {  
        var msn = (uint)mef.Param;
        MessageWin.GetComponent<DialogMsg>().Come(msn);
    }
    void ClickDeleteFriend(MouseEventForward mef) 
    {
        Messenger.Broadcast<string, SystemBoxStyle, Callback<bool>>(MessageType.SystemBoxEnter, "你确定删除该好友吗？", SystemBoxStyle.Choose, 
        (flag)=> 
        {
            // The sn is read from the button when the confirm box answers yes.
            if (flag) StartCoroutine(DeleteFriend((uint)mef.Param));
        });
    }
    IEnumerator DeleteFriend(uint sn) 
    {
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        var timeout = 0f;
        Access.optionFlag = 0;
        Client.FriendOption(sn, string.Empty, "del");
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
            {
                if (!Active)
                {
                    DestroySelf();
                }
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            // The player is removed from the data and from any cached row, and the rest are
            // compacted. If the panel is no longer filled, OnDragPage steps back when the server
            // has nothing more and forward to fetch more otherwise.
            playerData.RemoveAll(item => { if (item.sn == sn) return true; return false; });
            for (var n = 0; n < 2; n++)
            {
                for (var m = 0; m < 10; m++)
                {
                    if (itemList[n, m] != null && itemList[n, m].GetComponent<ItemSocial>().PlayerSN == sn)
                    {
                        itemList[n, m].transform.parent = null;
                        GameObject.Destroy(itemList[n,m]);
                        itemList[n, m] = null;
                    }
                }
            }
            TrimItemList();
            table.RepositionNow();
            panel.RestrictWithinBounds(true);
            if (!panel.IsFillPanel)
            {
                OnDragPage(mOver ? 1 : -1);
            }
            Messenger.Broadcast<string>(MessageType.TipTool, "删除成功!");
        }
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
    void ClickReMessage(MouseEventForward mef) 
    {
        var senderName = (string)mef.Param;
        MessageWin.GetComponent<DialogMsg>().Come(senderName);
    }
    void ClickDelMessage(MouseEventForward mef) { StartCoroutine(DeleteMessage((int)mef.Param)); }
    IEnumerator DeleteMessage(int sn) 
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        var timeout = 0f;
        Access.optionFlag = 0;
        Client.PlayerMessage("del|" + sn, GetOptStr(view));
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
            {
                if (!Active)
                {
                    DestroySelf();
                }
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            // Same cleanup as for players, but over the 5 by 4 grid. Bounds are recalculated
            // before the panel is restricted.
            messageData.RemoveAll(item => { if (item.sn == sn) return true; return false; });
            for (var n = 0; n < 5; n++)
            {
                for (var m = 0; m < 4; m++)
                {
                    if (itemList[n, m] != null && itemList[n, m].GetComponent<ItemMessage>().MessageSN == sn)
                    {
                        itemList[n, m].transform.parent = null;
                        GameObject.Destroy(itemList[n, m]);
                        itemList[n, m] = null;
                    }
                }
            }
            TrimItemList();
            table.RepositionNow();
            panel.CalculatedBounds();
            panel.RestrictWithinBounds(false);
            if (!panel.IsFillPanel)
            {
                OnDragPage(mOver ? 1 : -1);
            }
            Messenger.Broadcast<string>(MessageType.TipTool, "删除成功!");
        }
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
    /// <summary>
    /// Packs the remaining items to the front in row-major order, which is the order foreach walks
    /// a 2D array. For example, with 4 columns, items at [0,0], [0,2] and [1,1] end up at [0,0],
    /// [0,1] and [0,2]. HasPage and the shift logic read rows from the start, so they need this
    /// packing.
    /// </summary>
    private void TrimItemList()
    {
        if (itemList == null) return;
        var rows = itemList.GetLength(0);
        var columns = itemList.GetLength(1);
        GameObject[,] newItemList = new GameObject[rows, columns];
        int posnum = 0;
        foreach (var v in itemList)
        {
            if (v != null)
            {
                newItemList[Mathf.FloorToInt(posnum / columns), posnum % columns] = v;
                posnum++;
            }
        }
        itemList = newItemList;
    }
    /// <summary>
    /// Any view other than 1 to 3, including -1, gets the broadcast option.
    /// </summary>
    private string GetOptStr(int view)
    {
        switch (view)
        {
            default: return "bro";
            case 1: return "friend";
            case 2: return "pri";
            case 3: return "foe";
        }
    }
    #endregion

    #region Variables
    /// <summary>
    /// Shared by both list kinds, keyed by player nickname or by message sender name.
    /// </summary>
    private Dictionary<string, Texture2D> avatarTexs;
    /// <summary>
    /// Card portraits keyed by hero sn, used only in player views.
    /// </summary>
    private Dictionary<ushort, Texture2D> roleTexs;
    /// <summary>
    /// One material per cached page row. Its mainTexture is that row's packed atlas and is
    /// destroyed with it.
    /// </summary>
    private Material[] mergeMat;
	public  UITable table;
    private UIDraggablePanel panel;
    private List<PlayerInfo> playerData;
    private List<UserMessage> messageData;
    /// <summary>
    /// Cache window of built rows indexed as [page, slot]: 2 by 10 for players, 5 by 4 for
    /// messages.
    /// </summary>
    private GameObject[,] itemList;
    /// <summary>
    /// The view index from the tab buttons: 0 btnBroadcast, 1 btnFriend, 2 btnMessage, 3 btnGrudge.
    /// It is -1 during Initialization.
    /// </summary>
    private int view = 0;
    /// <summary>
    /// Index of the data page shown in itemList row 0.
    /// </summary>
    private int curPageIdx = 0;
	/// <summary>
	/// The last player page requested from the server.
	/// </summary>
	private int serverPage = 0;
	/// <summary>
	/// -1 for back, 1 for forward and 0 for a fresh build. The Build methods read it.
	/// </summary>
	private int mDirection = 0;
    /// <summary>
    /// True once the server has returned a short, empty or failed batch.
    /// </summary>
    private bool mOver = false;
    /// <summary>
    /// Set while OnPage waits, and blocks drags and view changes.
    /// </summary>
    private bool isLoading = false;
    private DialogMsg mDialogMsg;
	private int delCnt;
    #endregion
}
