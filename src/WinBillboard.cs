/*
 * Shows a paged leaderboard in four categories, chosen by buttons whose click parameter is the
 * category key sent to Client.GetTypePlayerList. GetBillboard polls Access.optionFlag for each
 * page. A category switch clears the list first, then Init appends one ItemBillboard per returned
 * player. Player icons are cached by sn, packed into one texture per page and shared through one
 * material; Dispose destroys all of these. OnDragPage requests further pages until mOver marks the
 * end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One leaderboard row. The rank is shown one-based from the zero-based index.
/// </summary>
public class ItemBillboard : MonoBehaviour
{
    public UILabel ranking;
    public UITexture user_icon;
    public UILabel player_name;
    public UILabel level;

    /// <summary>
    /// The value label joins the category name from GetTypeName with player.rank, which, unlike the
    /// ranking label, is shown unchanged.
    /// </summary>
    public void Init(string type, int index, PlayerInfo player)
    {
        ranking.text = "排名:" + (index+1);
        player_name.text = player.nickName;
        level.text = type + ":" + player.rank;
    }
}

public class WinBillboard : WinForm
{
    public GameObject perfab;
    public UIGrid grid;

    public GameObject btn_level;
    public GameObject btn_wealth;
    public GameObject btn_exploits;
    public GameObject btn_warspirit;

    string mCurType = "lv";
    Dictionary<uint, UnityEngine.Texture2D> avatarTexs;
    List<Material> mergeMat;

    UIDraggablePanel mPanel;
    List<ItemBillboard> mItem;
    int mPage;               // 加载过的第几页数据
    bool mOver;              // 是否以及到达最大页数

    void Start()
    {
        this.btn_level.GetComponent<MouseEventForward>().SetClick(OnClickEventIndex, "lv");
        this.btn_wealth.GetComponent<MouseEventForward>().SetClick(OnClickEventIndex, "money");
        this.btn_exploits.GetComponent<MouseEventForward>().SetClick(OnClickEventIndex, "score");
        this.btn_warspirit.GetComponent<MouseEventForward>().SetClick(OnClickEventIndex, "char");
    }

    public override void Initialization(int value)
    {
        base.CancelInvoke("DestroySelf");
        this.Dispose();

        if (mPanel == null)
        {
            mPanel = grid.GetComponent<UIDraggablePanel>();
        }

        // Always reloads the current category from page 1, since Dispose has just reset the page
        // count.
        Manager.StartCoroutine(GetBillboard(mCurType, 1));
    }

    IEnumerator GetBillboard(string type, int page)
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");

        float timeout = 0;
        Access.optionFlag = 0;

        Client.GetTypePlayerList(type, page);
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if(timeout > 30f)
            {
                if (!Active)
                {
                    this.DestroySelf();
                }
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }

        // A different category clears the existing rows and scrolls to the top before the new page
        // goes in. The same category keeps them, so a next page is appended to the list.
        if (mCurType != type)  //  更新
        {
            this.Dispose();
            this.mPanel.ConstraintTop(true);
            mCurType = type;
        }
        mPage = page;

        if (Access.optionFlag > 0)
        {
            // Fewer than 10 players, or reaching page 5, marks the end so that OnDragPage stops
            // asking: a page of 7 ends it, and so does a full fifth page.
            if (Access.playerList.players == null || Access.playerList.players.Length < 10 || mPage >= 5)
            {
                mOver = true;
            }

            this.Init();

            if (!Active) this.Enter();
        }
        else
        {
            mOver = false;
            if (!Active)
            {
                this.DestroySelf();
            }
        }
        
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }

    void Init()
    {        
        if (Access.playerList.players == null || Access.playerList.players.Length <= 0)
        {
            return;
        }
        if (mItem == null)
        {
            mItem = new List<ItemBillboard>();
        }
        if (avatarTexs == null)
        {
            avatarTexs = new Dictionary<uint, UnityEngine.Texture2D>();
        }
        if (mergeMat == null)
        {
            mergeMat = new List<Material>();
        }

        // New rows are numbered after the existing ones: with 20 rows shown, the next page's first
        // player gets index 20 and shows rank 21.
        int offset = mItem.Count;
        int length = Access.playerList.players.Length;

        Texture2D[] texs = new Texture2D[length];

        for (int i = 0; i < length; i++)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, perfab);
            go.name = mCurType + "_" + (offset + i).ToString("d2");
            go.GetComponent<UIDragPanelContents>().draggablePanel = mPanel;

            ItemBillboard item = go.GetComponent<ItemBillboard>();
            item.Init(GetTypeName(), offset + i, Access.playerList.players[i]);
            mItem.Add(item);
            // Icons are reused by player sn. A missing one is loaded and stored, and Remove first
            // clears any null entry under that sn so that Add cannot throw on a duplicate key.
            avatarTexs.TryGetValue(Access.playerList.players[i].sn, out texs[i]);
            if (texs[i] == null)
            {
                texs[i] = GameData.LoadUserIcon(Access.playerList.players[i].logo, Access.playerList.players[i].vipLevel, true);
                avatarTexs.Remove(Access.playerList.players[i].sn);
                avatarTexs.Add(Access.playerList.players[i].sn, texs[i]);
            }
        }

        Texture2D tex = new Texture2D(512, 512, TextureFormat.ARGB32, false);
        // Packs all of this page's icons into one texture with 1 pixel padding. PackTextures
        // returns one normalized rect per source in the same order, and the loop below assigns
        // each as a row's uvRect.
        var rects = tex.PackTextures(texs, 1);     // 打包纹理
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Trilinear;
        tex.anisoLevel = 4;

        Material mat = new Material(Shader.Find("Unlit/Transparent Colored"));
        mat.mainTexture = tex;

        // Each page adds its own material, tracked so that Dispose can destroy it together with
        // its packed texture.
        mergeMat.Add(mat);

        // 重新定位
        for (int i = 0; i < length; i++)
        {
            mItem[offset + i].user_icon.material = mat;   // 设置材质
            mItem[offset + i].user_icon.uvRect = rects[i];// 裁剪大纹理
        }

        grid.Reposition();
        mPanel.RestrictWithinBounds(true);

        // (^o^) 显示两帧nguigrid会刷新
        if (!Active) grid.gameObject.SetActiveRecursively(false);
    }

    string GetTypeName()
    {
        switch (mCurType)
        {
            case "lv": return "等级";
            case "money": return "铜板";
            case "score": return "战功";
            case "char": return "战灵";
            default: return string.Empty;
        }
    }

    void OnDragPage(float f)
    {
        if (mOver)
        {
            return;
        }
        // Only a negative drag value requests a page, and always the one after mPage.
        if (f < 0)
        {
            Manager.StartCoroutine(GetBillboard(mCurType, mPage + 1));
        }
    }

    public override void Dispose()
    {
        mPage = 0;
        mOver = false;

        if (mItem != null)
        {
            // Detaching first takes the rows off the grid at once, because Object.Destroy is
            // deferred to the end of the frame.
            grid.transform.DetachChildren();

            foreach (ItemBillboard item in mItem)
            {
                if (item != null)
                {
                    Object.Destroy(item.gameObject);
                }
            }
            mItem.Clear();
            mItem = null;
        }
        // Cached icons are destroyed here, so the cache lasts only until the next reload or
        // category switch.
        if (avatarTexs != null)
        {
            foreach (Texture2D tex in avatarTexs.Values)
            {
                if (tex != null)
                {
                    UnityEngine.Object.Destroy(tex);
                }
            }
            avatarTexs.Clear();
            avatarTexs = null;
        }
        if (mergeMat != null)
        {
            foreach(Material item in mergeMat)
            {
                if(item != null)
                {
                    if(item.mainTexture != null)
                    {
                        Object.Destroy(item.mainTexture);
                    }
                    Object.Destroy(item);
                }
            }
            mergeMat.Clear();
            mergeMat = null;
        }
    }

    protected override IEnumerator OnEnter()
    {
        yield return new WaitForSeconds(0.2F);
        Manager.ChangeCurWinForm(this);
    }

    public MainHallManager Manager
    {
        get
        {
            // Searches the scene only when the field is empty or holds another type, so later
            // reads reuse the cached instance.
            if (manager == null || !(manager is MainHallManager))
            {
                manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
            }

            return manager as MainHallManager;
        }
    }

    void OnClickEventIndex(MouseEventForward mef)
    {
        // Param is the category key set in Start; clicking the category already shown does
        // nothing.
        string type = (string)mef.Param;

        if (this.mCurType == type)
        {
            return;
        }

        Manager.StartCoroutine(GetBillboard(type, 1));
    }
	
    void Return()
    {
        Manager.ToHome();
    }
}
