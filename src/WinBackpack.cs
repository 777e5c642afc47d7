/*
 * Shows the backpack window. Initialization removes the old rows and starts GetBackpack on the
 * manager, which requests the backpack, polls Access.optionFlag and, on success, runs Init and
 * shows the window. Init merges the server counts into the prop table and sorts it. It then either
 * builds one ItemBackpack row per entry over a shared icon atlas or, if the existing rows still
 * match, only updates their counts. A row's button uses a consumable through UseProp or, for type
 * 3, opens the slot machine; both paths bring the counts up to date.
 */
using UnityEngine;
using System.Collections;

public class WinBackpack : WinForm
{
    public UIGrid grid;
    public GameObject item_backpack;


    UIDraggablePanel panel;

    ItemBackpack[] mItem;
    /// <summary>
    /// The atlas material and per-icon rects are built once and survive Dispose, so reopening the
    /// window reuses them.
    /// </summary>
    Material mergeMat;
    Rect[] uvs;

    public override void Initialization(int value)
    {
        // Cancels a pending timed DestroySelf so that a window being reopened is not removed.
        CancelInvoke("DestroySelf");
        Dispose();
        panel = grid.GetComponent<UIDraggablePanel>();
        // Runs on the manager because a coroutine cannot start on an inactive GameObject, and this
        // window may not be active yet.
        Manager.StartCoroutine(GetBackpack());        
    }

    IEnumerator GetBackpack()
    {
        Messenger.Broadcast(MessageType.AppStatusBarEnter, "努力加载中...");

        float timeout = 0f;
        Access.optionFlag = 0;
        Client.GetBackpack();

        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
            {
                // A window that never became visible is removed; one that is already open stays as
                // it was.
                if (!Active)
                    DestroySelf();

                yield break;
            }

            yield return new WaitForSeconds(0.1f);
        }

        if (Access.optionFlag > 0)
        {
            Init();

            if (!Active)
                Enter();
        }
        else if (Access.optionFlag < 0)
        {
            if (!Active)
                DestroySelf();
        }

        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }
    
    void Init()
    {
        if (Access.mBackpack.count == null)
            return;

        GameData.Props[] items = GameData.GetProps();

        if (Access.mBackpack.count.Length > 0)
        {
            // Counts are copied by index before sorting, so count[i] belongs to the i-th entry in
            // GetProps order.
            for (int i = 0; i < Access.mBackpack.count.Length; i++)
            {
                items[i].count = Access.mBackpack.count[i];
            }
        }

        // Puts type 2 items first, then higher serial numbers first. For example, {type 1, sn 9},
        // {type 2, sn 3}, {type 2, sn 5} sorts to sn 5, sn 3, sn 9.
        System.Array.Sort(items, (GameData.Props x, GameData.Props y) =>
            {
                if (x.type == 2 && y.type != 2)
                    return -1;

                if (x.type != 2 && y.type == 2)
                    return 1;

                if (x.sn > y.sn)
                    return -1;
                else
                    return 1;
            });

        // Rows are rebuilt only when they no longer match the backpack; otherwise they are updated
        // in place.
        if (!CheckItem())
        {
            mItem = new ItemBackpack[Access.mBackpack.count.Length];

            if (mergeMat == null || uvs == null)
            {
                Texture2D[] tex = new Texture2D[mItem.Length];

                for (int i = 0; i < mItem.Length; i++)
                {
                    tex[i] = GameData.LoadProps(items[i].sn);
                }

                Texture2D mMerge = new Texture2D(512, 512, TextureFormat.ARGB32, false);
                // Uses 1 pixel of padding between icons. The rects come back in tex order, so
                // uvs[i] is the icon of items[i].
                uvs = mMerge.PackTextures(tex, 1);
                mMerge.wrapMode = TextureWrapMode.Clamp;
                mMerge.filterMode = FilterMode.Trilinear;
                mMerge.anisoLevel = 4;

                mergeMat = new Material(Shader.Find("Unlit/Transparent Colored"));
                mergeMat.mainTexture = mMerge;
            }

            for (int i = 0; i < mItem.Length; i++)
            {
                GameObject obj = NGUITools.AddChild(grid.gameObject, item_backpack, "backpack_" + i.ToString("d2"));
                obj.GetComponent<UIDragPanelContents>().draggablePanel = panel;
                ItemBackpack tmpItem = obj.GetComponent<ItemBackpack>();
                tmpItem.Init(items[i], uvs[i], mergeMat);
                tmpItem.button.GetComponent<MouseEventForward>().SetClick(ClickUseProps, tmpItem);
                mItem[i] = tmpItem;
            }

            grid.repositionNow = true;

            panel.ConstraintLeft(true);  //设置面板不可越左边界

            // New rows are created active, so they are hidden until the window is entered.
            if (!Active)
                grid.gameObject.SetActiveRecursively(false);
        }
        else
        {
            for (int i = 0; i < mItem.Length; i++)
            {
                // Depends on the sort producing the same order as when the rows were built.
                mItem[i].Count = items[i].count;
            }

            grid.Reposition();
        }
    }

    bool CheckItem()
    {
        // In Unity a destroyed row compares equal to null, so any destroyed row forces a rebuild.
        if (mItem != null && Access.mBackpack.count != null && mItem.Length == Access.mBackpack.count.Length)
        {
            foreach (ItemBackpack item in mItem)
            {
                if (item == null)
                    return false;
            }

            return true;
        }

        return false;
    }

    void ClickUseProps(MouseEventForward mef)
    {
        ItemBackpack props = (ItemBackpack)mef.Param;

        if (props == null)
            return;

        if (props.Type == 2)
        {
            StartCoroutine(UseProp(props));           
        }
        else if (props.Type == 3)  //战灵魔方
        {
            if (props.Count <= 0)
                return;

            // When the slot machine closes, its callback fetches the whole backpack again to pick
            // up new counts.
            Manager.SlotMachineWidget.Enter(1, () => RefreshProps());
        }
    }

    IEnumerator UseProp(ItemBackpack props)
    {
        Messenger.Broadcast(MessageType.AppStatusBarEnter, "请稍等...");
        float timeout = 0f;
        Access.optionFlag = 0;
        Client.UseProp(props.SN);

        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
                yield break;

            yield return new WaitForSeconds(0.1f);
        }

        if (Access.optionFlag > 0)
        {
            //大礼包
            if (props.PropsName == "成长大礼包")
            {
                // For the gift pack, the returned value is stored as the level reward and becomes
                // the row's count, so the row moves to that level's reward.
                Access.userUpdate.levelReward = Access.usePropsResult.value;
                props.Count = Access.userUpdate.levelReward;

                // Takes the text after "获得", drops "。" and splits on the full-width comma. For
                // example, "…获得金币×100，体力×5。" gives two tips, shown 0.5 s apart.
                string[] reward = Access.usePropsResult.content.Substring(Access.usePropsResult.content.IndexOf("获得") + 2).Replace("。", string.Empty).Split('，');

                if (reward != null)
                {
                    foreach (string str in reward)
                    {
                        Messenger.Broadcast(MessageType.TipTool, "[00FF00]" + str + "[-]");
                        yield return new WaitForSeconds(0.5f);
                    }
                }
            }
            else
            {
                switch (props.SN)
                {
                    case 6:
                    case 7:
                    case 8:
                        // Adds the returned amount to the local user: to life for serial numbers 6
                        // to 8, and to token for 11.
                        Access.user.life += Access.usePropsResult.value;
                        break;

                    case 11:
                        Access.user.token += Access.usePropsResult.value;
                        break;
                }

                Messenger.Broadcast(MessageType.TipTool, Access.usePropsResult.content);
                props.Count--;
            }
        }
        else
        {
            if (Access.error.errCode == ErrorCode.MoneyNotEnough)
            {
                MainHallManager manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;

                if (manager != null)
                {
                    // Offers to buy the same item with gold; after a matching successful purchase,
                    // the bought amount is added to the row.
                    manager.BuyOption.Init(props.SN, "gold",
                        (bool success, string type, int sn) =>
                        {
                            if (success && type == "gold" && sn == props.SN)
                            {
                                props.Count += Access.buyResult.goodsNum;
                            }
                        });
                }
            }
        }

        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }


    public override void Dispose()
    {
        if (mItem != null)
        {
            // Destroy takes effect only at the end of the frame, so detaching first removes the
            // old rows from the grid at once.
            grid.transform.DetachChildren();

            foreach (ItemBackpack item in mItem)
            {
                if (item != null)
                    Destroy(item.gameObject);
            }

            mItem = null;
        }

        // Runs on every Dispose, including the one at the start of Initialization.
        Client.UpdateUserInfo();
    }

    protected override IEnumerator OnEnter()
    {
        yield return new WaitForSeconds(0.2f);

        Manager.ChangeCurWinForm(this);

        switch (GameData.User.tutorial)
        {
            // mItem[0] is the first sorted row, which is a type 2 item whenever one exists. The
            // tutorial points at its button and at manager buttons.
            case UserTutorial.Page05:
                Transform[] trans = new Transform[]
                {
                    mItem[0].button.transform,
                    GameData.GetTutorialNpc("npc"), 
                    GameData.GetTutorialNpc("npc"), 
                    Manager.btnBattle.transform
                };
                StartCoroutine(Tutorial.PlayTutorial(gameObject, trans));
                break;

            case UserTutorial.Page25:
                // This step plays only at user level 5, and Page37 plays only at level 10.
                if (Access.user.level == 5)
                {
                    Transform[] transB = new Transform[]
                    {                        
                        mItem[0].button.transform,
                        GameData.GetTutorialNpc("npc"),
                        Manager.btnHome.transform,
                        Manager.btnCast.transform
                    };
                    StartCoroutine(Tutorial.PlayTutorial(gameObject, transB));
                }
                break;

            case UserTutorial.Page37:
                if (Access.user.level == 10)
                {
                    Transform[] transC = new Transform[]
                    {                        
                        mItem[0].button.transform,
                        GameData.GetTutorialNpc("npc"),
                        Manager.btnTreasure.transform
                    };
                    StartCoroutine(Tutorial.PlayTutorial(gameObject, transC));
                }
                break;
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

            return (manager as MainHallManager);
        }
    }

    void Return()
    {
        Manager.ToHome();
    }

    public void RefreshProps()
    {
        // Fetches the counts again through the manager; rows that still match are updated in
        // place.
        Manager.StartCoroutine(GetBackpack());
    }
}
