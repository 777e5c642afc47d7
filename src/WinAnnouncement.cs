/*
 * Builds the game announcement window from XML. Init reads anno.xml from persistent data, or
 * downloads it from the server and saves a local copy, then turns each "ano" element into a child
 * of the drag panel holding labels, a separator, images and buttons. Images load in LoadImg
 * coroutines, and each finished load runs a Task that calls Collation again to restack that
 * announcement and reposition the table. LoadNum counts pending downloads and blocks Exit while
 * positive; ClearLoad pushes it negative after it stays positive for 20 s. Dispose frees the
 * announcement objects and downloaded materials, both on re-init and on destroy.
 */
using UnityEngine;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 游戏公告。
/// </summary>
public class WinAnnouncement : MonoBehaviour
{
    public UIAtlas atlas;
    public UIFont font;
    public Material sepMat;
    public UIDraggablePanel annoDrag;
    public UITable annoTable;
    public MouseEventForward btnShut;

    /// <summary>
    /// Static, so IsShow reads the same value for every instance; Start sets it to true.
    /// </summary>
    private static bool isShow = false;
    private bool isInit;
    /// <summary>
    /// Backing field of LoadNum: the number of LoadImg downloads still running.
    /// </summary>
    private int load;
    /// <summary>
    /// One root object per "ano" element, indexed by its position; Collation lays out the children
    /// of one root.
    /// </summary>
    private GameObject[] annos;
    /// <summary>
    /// Materials created for downloaded images; Dispose destroys them together with their textures.
    /// </summary>
    private List<Material> downloadMats;

    public static bool IsShow { get { return isShow; } }

    void Start()
    {
        isShow = true;
        btnShut.SetClick(ClickShut);
        // isInit makes Init run once per instance, from Start or from Enter, whichever comes
        // first.
        if (!isInit) Init();
    }

    public void Enter()
    {
        if (!isInit) Init();
        // Reactivating also triggers OnEnable, which cancels the pending 30 s self-destroy.
        gameObject.SetActiveRecursively(true);
        iTween.MoveTo(gameObject, iTween.Hash("x", 0, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeOutExpo));
    }

    public void Exit()
    {
        // Exit is ignored while any image download is still running.
        if (LoadNum > 0) return;
        // Slides out to local x 960 in 0.3 s; iTween then calls OnExit on this object.
        iTween.MoveTo(gameObject, iTween.Hash("x", 960, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeInExpo, "oncomplete", "OnExit", "oncompletetarget", gameObject));
    }

    #region private

    void OnExit()
    {
        // Destroy takes effect at the end of the frame, so the manager lookup and CheckMainEvent
        // below still run.
        Destroy(gameObject);
        MainHallManager Manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
        if (Manager != null) Manager.CheckMainEvent();
    }

    /// <summary>
    /// 加载
    /// </summary>
    void Init()
    {
        // Clears any earlier content, which also resets the load count to 0.
        Dispose();
        downloadMats = new List<Material>();
        XmlDocument doc = new XmlDocument();
        // With no resolver, external DTDs and entities referenced by the XML are not fetched.
        doc.XmlResolver = null;
        string path = Application.persistentDataPath + "/xml/";
        // If the local file is missing or unreadable, the catch falls back to the server copy.
        try { doc.Load("file://" + path + "anno.xml"); }
        catch
        {
            // One specific server value is mapped to the same host on port 85; any other value is
            // used as the host as is. If the download fails too, a tip is shown and Init returns
            // with isInit still false, so the next Enter retries.
            try { doc.Load("http://" + (Client.server == "192.168.1.251" ? "192.168.1.251:85" : Client.server) + "/sml2/res/xml/anno.xml"); }
            catch { Messenger.Broadcast<string>(MessageType.TipTool, "[FF0000]加载公告失败！[-]"); return; }
            // Saving the downloaded copy lets the next Init read the local file instead.
            doc.Save(path + "anno.xml");
        }
        // Each "ano" element is one announcement; its child tags ttl, txt, pic, abg and btn are
        // handled, and any other tag is ignored.
        XmlNodeList annoList = doc.GetElementsByTagName("ano");
        int count = annoList.Count;
        if (count > 0)
        {
            annos = new GameObject[count];
            for (int n = 0; n < count; n++)
            {
                XmlNodeList entrys = annoList[n].ChildNodes;
                // Root names are zero-padded by index, e.g. n = 7 gives "anno_007".
                annos[n] = NGUITools.AddChild(annoDrag.gameObject, "anno_" + n.ToString("d3"));
                // A separator goes before every announcement except the first and, as the first
                // child, is stacked at the top.
                if (n > 0)
                {
                    UITexture utex = NGUITools.AddWidget<UITexture>(annos[n].gameObject, "element");
                    utex.material = sepMat;
                    utex.MakePixelPerfect();
                }
                bool abg = false;
                bool shown = false;
                foreach (XmlNode node in entrys)
                {
                    switch (node.Name)
                    {
                        case "ttl":
                            // Only the first ttl of an announcement is shown, centred at size 36.
                            if (shown) break;
                            BuildLabel(annos[n].gameObject, node.InnerText, 36, UIWidget.Pivot.Top);
                            shown = true;
                            break;
                        case "txt":
                            BuildLabel(annos[n].gameObject, node.InnerText, 30, UIWidget.Pivot.TopLeft);
                            break;
                        case "pic":
                            // param[0] is the action (atc) and param[1] its value (avl), the shape
                            // ClickBtn expects; the image is clickable only when both are set.
                            string[] param = new string[2];
                            if (node.Attributes.Count > 0)
                            {
                                foreach (XmlAttribute attr in node.Attributes)
                                {
                                    switch (attr.Name)
                                    {
                                        case "atc":
                                            param[0] = attr.Value;
                                            break;
                                        case "avl":
                                            param[1] = attr.Value;
                                            break;
                                    }
                                }
                            }
                            UITexture utex = NGUITools.AddWidget<UITexture>(annos[n].gameObject, "element");
                            if (!string.IsNullOrEmpty(param[0]) && !string.IsNullOrEmpty(param[1]))
                            {
                                // The drag-contents component lets a drag that starts on a
                                // clickable image still scroll the panel.
                                NGUITools.AddWidgetCollider(utex.gameObject).center = new Vector3(0, -0.5f, -0.5f);
                                utex.gameObject.AddComponent<UIDragPanelContents>().draggablePanel = annoDrag;
                                utex.gameObject.AddComponent<MouseEventForward>().SetClick(ClickBtn, param);
                            }
                            // The image's size is unknown until it loads, so the Task runs
                            // Collation(n) again when the load ends.
                            StartCoroutine(LoadImg(node.InnerText, utex, Task.NewTask(Collation, n)));
                            break;
                        case "abg":
                            // Only the first abg is used; its widget is named "bg" so Collation
                            // pins it at the origin instead of stacking it.
                            if (abg) break;
                            StartCoroutine(LoadImg(node.InnerText, NGUITools.AddWidget<UITexture>(annos[n].gameObject, "bg"), Task.NewTask(Collation, n)));
                            abg = true;
                            break;
                        case "btn":
                            // The bbg attribute gives the URL of a custom button background;
                            // without it BuildButton uses the atlas sprite.
                            string bg = string.Empty;
                            string[] param2 = new string[2];
                            if (node.Attributes.Count > 0)
                            {
                                foreach (XmlAttribute attr in node.Attributes)
                                {
                                    switch (attr.Name)
                                    {
                                        case "atc":
                                            param2[0] = attr.Value;
                                            break;
                                        case "avl":
                                            param2[1] = attr.Value;
                                            break;
                                        case "bbg":
                                            bg = attr.Value;
                                            break;
                                    }
                                }
                            }
                            BuildButton(annos[n].gameObject, node.InnerText, param2, bg);
                            break;
                    }
                }
                // First layout pass; images still have zero scale here and get laid out again when
                // each load ends.
                Collation(n);
            }
            annoTable.Reposition();
            annoDrag.ConstraintTop();
        }
        // Set even when the file has no "ano" elements, so Init does not run again.
        isInit = true;
    }

    IEnumerator LoadImg(string url, UITexture utex, Task task)
    {
        // A missing widget ends the coroutine without counting a load and without running the
        // task.
        if (utex == null) yield break;
        LoadNum++;
        // Zero scale hides the widget until MakePixelPerfect sizes it to the downloaded texture.
        utex.cachedTransform.localScale = Vector3.zero;
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            Texture tex = www.texture;
            if (tex != null)
            {
                Material mat = new Material(Shader.Find("Unlit/Transparent Colored"));
                mat.mainTexture = tex;
                utex.material = mat;
                utex.pivot = UIWidget.Pivot.Top;
                utex.MakePixelPerfect();
                downloadMats.Add(mat);
            }
        }
        // On a download error or a null texture no material was set, so the widget is removed;
        // this also makes a button's own reference read as null in its callback, because Unity
        // treats destroyed objects as null.
        if (utex.mainTexture == null)
        {
            Destroy(utex.gameObject);
            utex = null;
        }
        LoadNum--;
        // The short wait lets the deferred Destroy finish before the callback relays out or checks
        // the widget.
        yield return new WaitForSeconds(0.01f);
        task.Execution();
    }

    void Collation(int idx)
    {
        // Callbacks with an out-of-range index, or arriving after Dispose cleared annos, do
        // nothing.
        if (idx < 0 || annos == null || idx >= annos.Length) return;
        Transform tf = annos[idx].transform;
        int childCount = tf.childCount;
        float posY = 0;
        // Children with UIButtonScale are buttons (BuildButton adds that component); a run of
        // consecutive buttons is collected and laid out as a grid when the next non-button child
        // or the end is reached.
        List<Transform> btnChild = new List<Transform>();
        for (int i = 0; i < childCount; i++)
        {
            Transform child = tf.GetChild(i);
            if (child == null) continue;
            if (child.GetComponent<UIButtonScale>() != null)
            {
                btnChild.Add(child);
                continue;
            }
            if (btnChild.Count > 0)
            {
                int btnCount = btnChild.Count;
                // Three buttons per row: 4 buttons give rows = 2, with 3 in the first row and 1
                // centred at x = 0 in the second.
                int rows = Mathf.CeilToInt(btnCount / 3f);
                for (int row = 0; row < rows; row++)
                {
                    int inRow = btnCount - row * 3;
                    inRow = Mathf.Clamp(inRow, 0, 3);
                    // Centres inRow buttons across the 600-wide area: with 2 buttons x = -150 and
                    // 150, with 3 buttons x = -200, 0 and 200; each row is 64 high.
                    for (int col = 0; col < inRow; col++) btnChild[row * 3 + col].localPosition = new Vector3(-300 + (300 + 600 * col) / inRow, posY - 64 * row - 32, 0);
                }
                // The buttons take 64 units of height per row.
                posY -= 64 * rows;
                btnChild.Clear();
            }
            // The background is pinned to the top at the origin and uses no height, so the other
            // content sits over it.
            if (child.name == "bg")
            {
                child.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Top;
                child.localPosition = Vector3.zero;
            }
            else
            {
                // Keeps the x that BuildLabel set for the alignment, puts the child at the running
                // y, then moves y down by the child's height measured relative to the root.
                child.localPosition = new Vector3(child.localPosition.x, posY, 0);
                posY -= NGUIMath.CalculateRelativeWidgetBounds(tf, child).size.y;
            }
        }
        // Buttons at the end of the children, with no later non-button child, are laid out the
        // same way.
        if (btnChild.Count > 0)
        {
            int btnCount = btnChild.Count;
            int rows = Mathf.CeilToInt(btnCount / 3f);
            for (int row = 0; row < rows; row++)
            {
                int inRow = btnCount - row * 3;
                inRow = Mathf.Clamp(inRow, 0, 3);
                for (int col = 0; col < inRow; col++) btnChild[row * 3 + col].localPosition = new Vector3(-300 + (300 + 600 * col) / inRow, posY - 64 * row - 32, 0);
            }
            btnChild.Clear();
        }
        // Repositioning after every pass moves later announcements when an earlier one grows.
        annoTable.Reposition();
    }

    /// <summary>
    /// Text wraps at 600 units, and the scale sets the glyph size; TopLeft labels start at x = -300
    /// and TopRight end at 300, so content spans -300 to 300.
    /// </summary>
    UILabel BuildLabel(GameObject parent, string txt, float size = 24, UIWidget.Pivot pivot = UIWidget.Pivot.Top)
    {
        UILabel label = NGUITools.AddWidget<UILabel>(parent, "element");
        label.font = font;
        label.pivot = pivot;
        label.lineWidth = 600;
        label.cachedTransform.localScale = new Vector3(size, size, 1);
        label.text = txt;
        if (pivot == UIWidget.Pivot.TopLeft) label.cachedTransform.localPosition = new Vector3(-300, 0, 0);
        else if (pivot == UIWidget.Pivot.TopRight) label.cachedTransform.localPosition = new Vector3(300, 0, 0);
        else label.cachedTransform.localPosition = new Vector3(0, 0, 0);
        return label;
    }

    GameObject BuildButton(GameObject parent, string label, object param, string pic = "")
    {
        GameObject newBtn = NGUITools.AddChild(parent, "element");
        if (!string.IsNullOrEmpty(label))
        {
            // Black caption at depth 5, drawn over the background at depth 0.
            UILabel ul = NGUITools.AddWidget<UILabel>(newBtn, string.Empty);
            ul.font = font;
            ul.cachedTransform.localScale = new Vector3(32, 32, 0);
            ul.text = label;
            ul.color = Color.black;
            ul.depth = 5;
            float rw = ul.RealWidth;
            // Labels wider than 108 are scaled down, e.g. a real width of 216 gives a scale of
            // 108/216*36 = 18. Shorter ones are spaced out: "AB" becomes "A  B", and "ABC" becomes
            // "A BC" and then "A B C".
            if (rw > 108) ul.cachedTransform.localScale = new Vector3(108f / rw * 36, 108f / rw * 36, 0);
            else if (label.Length == 2) ul.text = label.Insert(1, "  ");
            else if (label.Length == 3) ul.text = label.Insert(1, " ").Insert(3, " ");
            // z -0.5 keeps the caption in front of a custom background placed at z 0.5.
            ul.cachedTransform.localPosition = new Vector3(0, 0, -0.5f);
        }
        if (!string.IsNullOrEmpty(pic))
        {
            UITexture utex = NGUITools.AddWidget<UITexture>(newBtn, string.Empty);
            // The custom background loads asynchronously; the callback adds the atlas sprite if
            // the load failed or sizes the texture to 150 by 60 if it worked.
            StartCoroutine(LoadImg(pic, utex, new Task(() =>
            {
                if (utex == null) // 图片错误，使用默认按钮背景
                {
                    UISlicedSprite spr = NGUITools.AddWidget<UISlicedSprite>(newBtn, string.Empty);
                    spr.atlas = atlas;
                    spr.spriteName = "btn_anno_go";
                    spr.depth = 0;
                    spr.cachedTransform.localScale = new Vector3(150, 60);
                }
                else
                {
                    utex.pivot = UIWidget.Pivot.Center;
                    utex.cachedTransform.localScale = new Vector3(150, 60);
                    utex.cachedTransform.localPosition = new Vector3(0, 0, 0.5f);
                }
            })));
        }
        else // 使用默认按钮背景
        {
            UISlicedSprite spr = NGUITools.AddWidget<UISlicedSprite>(newBtn, string.Empty);
            spr.atlas = atlas;
            spr.spriteName = "btn_anno_go";
            spr.cachedTransform.localScale = new Vector3(150, 60);
            spr.depth = 0;
        }
        // The collider matches the 150 by 60 background.
        NGUITools.AddWidgetCollider(newBtn).size = new Vector3(150, 60);
        newBtn.AddComponent<MouseEventForward>().SetClick(ClickBtn, param);
        // Besides the press effect, UIButtonScale is how Collation tells buttons from other
        // children.
        UIButtonScale uis = newBtn.AddComponent<UIButtonScale>();
        uis.tweenTarget = newBtn.transform;
        uis.duration = 0.05f;
        uis.hover = Vector3.one;
        uis.pressed = new Vector3(0.95f, 0.95f, 1f);
        return newBtn;
    }

    void ClickShut() { Exit(); }

    void ClickBtn(MouseEventForward mef)
    {
        string[] param = (string[])mef.Param;
        // Needs both an action and a value; anything else does nothing.
        if (param == null || param.Length < 2 || string.IsNullOrEmpty(param[0]) || string.IsNullOrEmpty(param[1])) return;
        switch (param[0])
        {
            case "win":
                // A "win" value has the form "form[,idx]", e.g. "5,2" opens
                // ShowWinForm((WinFormStyle)5, 2) and then closes the announcements.
                string[] parts = param[1].Split(',');
                int form = -1;
                int idx = 0;
                int.TryParse(parts[0], out form);
                if (form >= 0)
                {
                    if (parts.Length > 1) int.TryParse(parts[1], out idx);
                    MainHallManager Manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
                    if (Manager != null)
                    {
                        Manager.ShowWinForm((WinFormStyle)form, idx);
                        Exit();
                    }
                }
                break;
            case "web":
                // A "web" value is opened as a URL.
                Application.OpenURL(param[1]);
                break;
        }
    }

    void Dispose()
    {
        if (annos != null)
        {
            // Destroying each root also destroys its labels, images and buttons.
            foreach (GameObject go in annos) Destroy(go.gameObject);
            annos = null;
        }
        if (downloadMats != null)
        {
            foreach (Material mat in downloadMats)
            {
                if (mat != null)
                {
                    if (mat.mainTexture != null) Destroy(mat.mainTexture);
                    Destroy(mat);
                }
            }
            downloadMats = null;
        }
        // Set on the field directly, so the ClearLoad invoke state is not touched here.
        load = 0;
    }

    void DestroySelf() { Destroy(gameObject); }

    /// <summary>
    /// If disabled for 30 s the window destroys itself; OnEnable cancels this when it is shown
    /// again within that time.
    /// </summary>
    void OnDisable() { Invoke("DestroySelf", 30); }

    void OnEnable() { CancelInvoke("DestroySelf"); }

    void OnDestroy() { Dispose(); }

    /// <summary>
    /// int.MinValue keeps the count negative even if pending downloads decrement it later, so Exit
    /// is no longer blocked.
    /// </summary>
    void ClearLoad() { load = int.MinValue; }

    /// <summary>
    /// Both get and set arm the timer: while the count is positive, ClearLoad is scheduled 20 s out
    /// unless already pending, and at 0 or below it is cancelled. The 20 s counts from the first
    /// positive value, not from the latest download.
    /// </summary>
    int LoadNum
    {
        get
        {
            if (load <= 0) CancelInvoke("ClearLoad");
            else if (!IsInvoking("ClearLoad")) Invoke("ClearLoad", 20);
            return load;
        }
        set
        {
            load = value;
            if (load <= 0) CancelInvoke("ClearLoad");
            else if (!IsInvoking("ClearLoad")) Invoke("ClearLoad", 20);
        }
    }
    #endregion
}
