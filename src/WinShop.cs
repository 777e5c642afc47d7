/*
 * A shop window with three tabs (props, spree packs and score exchange) that share one scrolling
 * grid of item rows. Initialization and the tab buttons both reach a tab builder, which first
 * calls Dispose to remove the old rows. It then creates one row per GameData entry, packs every
 * icon into one atlas and gives all icons the same material. initValue records the open tab as 1,
 * 2 or 3. ClickBuy uses it to choose a path: the buy dialog for props and exchange, or a confirm
 * box followed by the BuySpree coroutine for spree packs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WinShop : WinForm
{
    public GameObject prefabProps;
    public GameObject prefabExchange;
    public UIGrid grid;
    public GameObject btn_prop;
    public GameObject btn_spree;
    public GameObject btn_exchange;
    public UISlicedSprite prop_bg;
    public UISlicedSprite spree_bg;
    public UISlicedSprite exchange_bg;

    private GameObject[] mGoodsItem;

    void Start()
    {
        btn_prop.GetComponent<MouseEventForward>().SetClick(LoadLayout, 0);
        btn_spree.GetComponent<MouseEventForward>().SetClick(LoadLayout, 1);
        btn_exchange.GetComponent<MouseEventForward>().SetClick(LoadLayout, 2);
    }

    public override void Initialization(int value)
    {
        // 清空现有的
        CancelInvoke("DestroySelf");
        Dispose();

        initValue = value;
        switch (value)
        {
            default:
            case 1://道具
                InitProp();
                break;
            case 2://档期
                InitSpree();
                break;
            case 3://兑换
                InitExchange();
                break;
        }

        // Values 2 and 3 open spree and exchange, and any other value opens props. ChangeBtnStates
        // takes a 0-based index, so value 3 highlights index 2 and value 7 falls to index 0, which
        // matches the default case.
        ChangeBtnStates(value == 2 || value == 3 ? value - 1 : 0);
        Enter();
    }

    protected override IEnumerator OnEnter()
    {
        // Waits 0.2 s before the manager marks this window as current.
        yield return new WaitForSeconds(0.2f);

        Manager.ChangeCurWinForm(this);
    }

    void LoadLayout(MouseEventForward mef)
    {
        int index = (int)mef.Param;
        // The tab index is 0-based but initValue is stored 1-based, so ClickBuy sees the same
        // codes Initialization uses. For example, index 2 becomes initValue 3, the exchange path.
        initValue = index + 1;
        ChangeBtnStates(index);
        switch (index)
        {
            default:
            case 0://道具
                InitProp();
                break;
            case 1://档期
                InitSpree();
                break;
            case 2://兑换
                InitExchange();
                break;
        }
    }

    void ChangeBtnStates(int i)
    {
        // Exactly one background gets the selected sprite. An index outside 0 to 2 leaves all
        // three unselected.
        prop_bg.spriteName = i == 0 ? "btn_normal_selected" : "btn_normal";
        prop_bg.MakePixelPerfect();
        spree_bg.spriteName = i == 1 ? "btn_normal_selected" : "btn_normal";
        spree_bg.MakePixelPerfect();
        exchange_bg.spriteName = i == 2 ? "btn_normal_selected" : "btn_normal";
        exchange_bg.MakePixelPerfect();
    }

    void InitExchange()
    {
        // 清空现有的
        Dispose();

        UIDraggablePanel panel = grid.GetComponent<UIDraggablePanel>();

        GameData.ScoreProps[] props = GameData.GetScoreProps();
        int len = props.Length;
        // With no entries, the grid stays empty after Dispose and no atlas is made.
        if (len == 0) return;

        mGoodsItem = new GameObject[len];

        // 生成图片
        Texture2D[] textures = new Texture2D[len];

        for (int i = 0; i < len; ++i)
        {
            // Add
            GameObject go = NGUITools.AddChild(grid.gameObject, prefabExchange);
            go.name = "exchange_" + i.ToString("d2");
            go.GetComponent<UIDragPanelContents>().draggablePanel = panel;

            ItemExchange item = go.GetComponent<ItemExchange>();
            // The button carries the entry's sn as its click parameter, and ClickBuy ignores sn 0.
            item.btnExchange.GetComponent<MouseEventForward>().SetClick(ClickBuy, props[i].sn);

            item.Init(props[i]);

            mGoodsItem[i] = go;

            // rare and char entries load card art from value. Any other type loads a prop icon
            // from value.
            if (props[i].type == "rare")
            {
                textures[i] = GameData.LoadRareRole(props[i].value);
            }
            else if (props[i].type == "char")
            {
                textures[i] = GameData.LoadRoleLite((ushort)props[i].value);
            }
            else
            {
                textures[i] = GameData.LoadProps(props[i].value);
            }
        }

        Texture2D tex = new Texture2D(512, 512, TextureFormat.RGB24, false);
        // PackTextures grows the atlas past 512 when needed and returns one UV rectangle per
        // input, in input order, so uvs[i] belongs to mGoodsItem[i]. The 1 is the padding in
        // pixels between icons.
        Rect[] uvs = tex.PackTextures(textures, 1);

        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        tex.anisoLevel = 4;

        // create the new material
        Material mat = new Material(Shader.Find("Unlit/Transparent Colored"));
        mat.mainTexture = tex;

        for (int i = 0; i < len; ++i)
        {
            ItemExchange item = mGoodsItem[i].GetComponent<ItemExchange>();
            item.icon.material = mat;
            item.icon.uvRect = uvs[i];
        }

        grid.repositionNow = true;
        panel.ConstraintLeft(true);
        // Rows are added under the grid even while the window is hidden, so they are switched off
        // until the window is shown.
        if (!this.Active) grid.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// 当前道具
    /// </summary>
    void InitProp()
    {
        // 清空现有的
        Dispose();

        UIDraggablePanel panel = grid.GetComponent<UIDraggablePanel>();

        GameData.Props[] props = GameData.GetProps();
        int len = props.Length;
        if (len == 0) return;

        mGoodsItem = new GameObject[len];

        // 生成图片
        Texture2D[] textures = new Texture2D[len];

        for (int i = 0; i < len; ++i)
        {
            // Add
            GameObject go = NGUITools.AddChild(grid.gameObject, prefabProps);
            go.name = "props_" + i.ToString("d2");
            go.GetComponent<UIDragPanelContents>().draggablePanel = panel;

            ItemProp item = go.GetComponent<ItemProp>();
            item.btnBuy.GetComponent<MouseEventForward>().SetClick(ClickBuy, props[i].sn);

            item.Init(props[i]);

            mGoodsItem[i] = go;

            // Prop icons are looked up by sn, while exchange entries use value.
            textures[i] = GameData.LoadProps(props[i].sn);
        }

        Texture2D tex = new Texture2D(512, 512, TextureFormat.RGB24, false);
        Rect[] uvs = tex.PackTextures(textures, 1);

        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        tex.anisoLevel = 4;

        // create the new material
        Material mat = new Material(Shader.Find("Unlit/Transparent Colored"));
        mat.mainTexture = tex;

        for (int i = 0; i < len; ++i)
        {
            ItemProp item = mGoodsItem[i].GetComponent<ItemProp>();
            item.icon.material = mat;
            item.icon.uvRect = uvs[i];
        }

        grid.repositionNow = true;
        panel.ConstraintLeft(true);
        if (!this.Active) grid.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// 档期
    /// </summary>
    void InitSpree()
    {
        // 清空现有的
        Dispose();

        UIDraggablePanel panel = grid.GetComponent<UIDraggablePanel>();

        GameData.Spree[] sprees = GameData.GetSpree();
        int len = sprees.Length;
        if (len == 0) return;

        mGoodsItem = new GameObject[len];

        // 生成图片
        Texture2D[] textures = new Texture2D[len];

        for (int i = 0; i < len; ++i)
        {
            // Add
            GameObject go = NGUITools.AddChild(grid.gameObject, prefabProps);
            go.name = "spree_" + i.ToString("d2");
            go.GetComponent<UIDragPanelContents>().draggablePanel = panel;

            // Spree packs reuse the prop row prefab and its ItemProp component.
            ItemProp item = go.GetComponent<ItemProp>();
            item.btnBuy.GetComponent<MouseEventForward>().SetClick(ClickBuy, sprees[i].sn);

            item.Init(sprees[i]);

            mGoodsItem[i] = go;

            textures[i] = GameData.LoadSpree(sprees[i].sn);
        }

        Texture2D tex = new Texture2D(512, 512, TextureFormat.RGB24, false);
        Rect[] uvs = tex.PackTextures(textures, 1);

        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        tex.anisoLevel = 4;

        // create the new material
        Material mat = new Material(Shader.Find("Unlit/Transparent Colored"));
        mat.mainTexture = tex;

        for (int i = 0; i < len; ++i)
        {
            ItemProp item = mGoodsItem[i].GetComponent<ItemProp>();
            item.icon.material = mat;
            item.icon.uvRect = uvs[i];
        }

        grid.repositionNow = true;
        panel.ConstraintLeft(true);
        if (!this.Active) grid.gameObject.SetActiveRecursively(false);
    }

    public override void Dispose()
    {
        if (mGoodsItem != null)
        {
            // Destroy takes effect only at the end of the frame. Detaching first stops the grid
            // from laying out dying rows when a new tab is built in the same frame.
            grid.transform.DetachChildren();
            // mGoodsItem is kept, but entries that are already destroyed compare equal to null, so
            // a second Dispose skips them.
            foreach (GameObject go in mGoodsItem)
            {
                if (go != null) Destroy(go);
            }
        }
    }

    void ClickBuy(MouseEventForward mef)
    {
        // Stored on the window because the spree path finishes later, in OptSpree, after the
        // confirm box answers.
        prop_sn = (int)mef.Param;
        if (prop_sn == 0) return;

        print("initValue:" + initValue);

        switch (initValue)
        {
            default:
            case 1://道具
                Manager.BuyOption.Init(prop_sn, "gold");
                break;
            case 2://档期
                Messenger.Broadcast<string, SystemBoxStyle, Callback<bool>>(MessageType.SystemBoxEnter, "您确定购买吗？", SystemBoxStyle.Choose, OptSpree);
                break;
            case 3://兑换
                Manager.BuyOption.Init(prop_sn, "score", BuyResult);
                break;
        }
    }

    void BuyResult(bool isSuccess, string type, int sn)
    {
        // Only a successful score purchase of a card entry shows a new card, built from
        // Access.scoreBuyResult. A zero dbsn or sn means no card came back, so nothing is shown.
        if (isSuccess && type == "score")
        {
            GameData.ScoreProps sp = GameData.GetScoreProps(sn);
            if (sp.type == "char" || sp.type == "rare")
            {
                if (Access.scoreBuyResult.dbsn == 0 || Access.scoreBuyResult.sn == 0) return;

                CardData data = new CardData();
                data.sn = Access.scoreBuyResult.sn;
                data.attack = Access.scoreBuyResult.attack;
                data.damage = Access.scoreBuyResult.damage;
                data.dbsn = Access.scoreBuyResult.dbsn;
                Manager.CardOption.ShowNewCard(data);
            }
        }
    }

    void OptSpree(bool confirmed)
    {
        if (!confirmed) return;

        // Stops other coroutines first so that a second confirmed purchase does not poll alongside
        // the first, because both would watch the same Access.optionFlag.
        StopAllCoroutines();
        StartCoroutine(BuySpree(prop_sn));
    }

    int prop_sn = 0;

    IEnumerator BuySpree(int sn)
    {
        float timeout = 0;
        Access.optionFlag = 0;
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后...");
        Client.BuySpree(sn);

        // Polls every 0.1 s for up to about 30 s. A positive flag means the purchase succeeded.
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
            {
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }

        Messenger.Broadcast(MessageType.AppStatusBarExit);

        if (Access.optionFlag > 0)
        {
            GameData.Spree sp = GameData.GetSpree(sn);
            string intro = sp.intro;
            // If the intro mentions copper, the number after that word, up to the next full-width
            // comma, is added to the local balance. For example, 100 followed by a full-width
            // comma adds 100. With no comma, len stays 0, int.Parse of an empty string throws, and
            // the exception is only printed.
            if (intro.Contains("铜币"))
            {
                try
                {
                    int copper = 0;
                    int idx = intro.IndexOf("铜币") + 2;
                    int len = 0;

                    for (int i = idx; i < intro.Length; ++i)
                    {
                        if (intro[i] == '，')
                        {
                            len = i - idx;
                            break;
                        }
                    }

                    copper = int.Parse(intro.Substring(idx, len));
                    Access.user.copper += copper;
                }
                catch (Exception ex)
                {
                    print(ex);
                }
            }

            // The text after the contents marker becomes a reward list. Each full-width comma
            // starts a new line with the same gained label, and the green colour is closed by the
            // [-] appended when it is broadcast.
            intro = "[00FF00]获得:" + intro.Substring(intro.IndexOf("内含") + 2).Replace("，", "\n获得:");

            Messenger.Broadcast<string>(MessageType.TipTool, intro + "[-]");
        }
    }

    void Return() { Manager.ToHome(); }
    void Home() { Manager.ToHome(); }
    public MainHallManager Manager
    {
        get
        {
            // Finds the MainHallManager again whenever the cached manager is missing or of another
            // type.
            if (manager == null || !(manager is MainHallManager))
            {
                manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
            }

            return manager as MainHallManager;
        }
    }
}
