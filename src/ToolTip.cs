/*
 * Shows three kinds of UI hint: a short tooltip placed at the mouse, stacked item notices, and a
 * property tip with a title and an optional description. RegisterEvent subscribes ShowTip and
 * ShowPropTip to the TipTool message. The mouse tooltip and the property tip fade in over 0.2 s,
 * and an Invoke fades them out three seconds later, restarted by each new call. ThreadData is a
 * separate read-only start and end pair.
 */
using UnityEngine;


internal class ThreadData
{
    int start;
    public int Start { get { return start; } }
    int end;
    public int End { get { return end; } }

    public ThreadData(int s, int e)
    {
        start = s;
        end = e;
    }
}

public class ToolTip : MonoBehaviour
{
    public Camera uiCamera = null;
    public GameObject item_tip = null;
    public GameObject liteTip = null;
    public UILabel gameTip = null;
    public UISprite propsBg = null;
    public GameObject separator = null;
    public UILabel propsTitle = null;
    public UILabel propsIntro = null;
    public TweenAlpha propTip = null;
    public UISprite toolBg = null;
    public UILabel toolText = null;
    public GameObject toolTip = null;

    Transform mTrans;
    ItemTip lastTip = null;

    public void RegisterEvent()
    {
        // Skips registration when Messenger already reports TipTool, so repeat calls add no second
        // pair of handlers.
        if (Messenger.ContainsMessage(MessageType.TipTool))
        {
            return;
        }

        Messenger.AddListener<string, string>(MessageType.TipTool, ShowPropTip);
        Messenger.AddListener<string>(MessageType.TipTool, ShowTip);

        propsBg.GetComponent<MouseEventForward>().SetClick(ClickPropsTip);
    }

    public void ShowGameTip(bool show)
    {
        if (show)
        {
            liteTip.SetActiveRecursively(true);
            gameTip.text = GameData.GetGameTip();
        }
        else
        {
            gameTip.text = string.Empty;
            liteTip.SetActiveRecursively(false);
        }
    }

    public void ShowTip(string text)
    {
        if (text == null || string.IsNullOrEmpty(text))
        {
            return;
        }

        // A leading "[@]" selects the mouse tooltip and is removed before display; any other text
        // becomes a stacked ItemTip.
        if (text.StartsWith("[@]"))
        {
            text = text.Remove(0, 3);
            // Cancelling the pending exit lets each new tip restart the 3-second timer instead of
            // fading out early.
            CancelInvoke("ToolTipExit");

            if (!toolTip.active)
            {
                toolTip.SetActiveRecursively(true);
            }

            toolText.text = text;

            Vector3 mousePos = Input.mousePosition;
            // The background is 36 units wider than the text and 20 plus 18 per unit of
            // relativeSize.y tall, and size holds half of each for centring.
            toolBg.cachedTransform.localScale = new Vector3(toolText.RealWidth + 36.0f, 20.0f + toolText.relativeSize.y * 18.0f, 1.0f);
            Vector2 size = new Vector2(toolBg.cachedTransform.localScale.x * 0.5f, toolBg.cachedTransform.localScale.y * 0.5f);
            Vector2 screenSize = new Vector2(Screen.width / UIRoot.zoomRatio, Screen.height / UIRoot.zoomRatio);

            if (toolBg.cachedTransform.localScale.x < UIRoot.width)
            {
                // Mouse pixels divided by zoomRatio give UI units. Clamping keeps half the tip
                // width inside the screen, and subtracting half the screen width moves the origin
                // to the centre. A tip at least as wide as UIRoot is placed at x 0 instead.
                mousePos.x = Mathf.Clamp(mousePos.x / UIRoot.zoomRatio, size.x, screenSize.x - size.x) - screenSize.x * 0.5f;
            }
            else
            {
                mousePos.x = 0.0f;
            }

            if (toolBg.cachedTransform.localScale.y < UIRoot.height)
            {
                mousePos.y = mousePos.y / UIRoot.zoomRatio - screenSize.y * 0.5f;
                // Near the top edge the tip is shifted down by half its height, elsewhere it is
                // shifted up by half its height.
                if (mousePos.y > UIRoot.height * 0.5f - size.y * 2)
                {
                    mousePos.y -= size.y;
                }
                else
                {
                    mousePos.y += size.y;
                }
            }
            else
            {
                mousePos.y = 0.0f;
            }

            mousePos.x = Mathf.Round(mousePos.x);
            mousePos.y = Mathf.Round(mousePos.y);

            toolTip.transform.localPosition = mousePos;
            TweenAlpha ta = toolTip.GetComponent<TweenAlpha>();
            ta.duration = 0.2f;
            ta.Play(true);

            Invoke("ToolTipExit", 3.0f);
            return;
        }

        GameObject go = NGUITools.AddChild(gameObject, item_tip, "item_tip");
        ItemTip itemTip = go.GetComponent<ItemTip>();
        itemTip.Come(text);

        // Each new notice is linked to the previous one through Prev and Next, and lastTip keeps
        // the newest.
        if (lastTip != null)
        {
            lastTip.Next = itemTip;
            itemTip.Prev = lastTip;
        }

        lastTip = itemTip;
    }

    public void ShowPropTip(string title, string intro)
    {
        CancelInvoke("PropTipExit");

        if (!propTip.gameObject.active)
        {
            propTip.gameObject.SetActiveRecursively(true);
        }

        propsTitle.text = title;

        if (string.IsNullOrEmpty(intro))
        {
            // Without an intro, the background fits the title with 24 units of extra width and the
            // separator is hidden. With an intro it is fixed at 250 wide and grows 20 per unit of
            // the intro's relativeSize.y.
            propsBg.cachedTransform.localScale = new Vector3(propsTitle.RealWidth + 24.0f, propsTitle.relativeSize.y * 24.0f + 12.0f, 1.0f);
            separator.active = false;
            propsIntro.text = string.Empty;
        }
        else
        {
            separator.active = true;
            propsIntro.text = intro;
            propsBg.cachedTransform.localScale = new Vector3(250.0f, 52.0f + propsIntro.relativeSize.y * 20.0f, 1.0f);
        }

        propTip.duration = 0.2f;
        propTip.delay = 0.0f;
        propTip.Play(true);

        Invoke("PropTipExit", 3.0f);
    }

    void PropTipExit()
    {
        if (propTip.gameObject.active)
        {
            // The automatic exit fades over 1 s, while clicking the tip fades it over 0.3 s.
            propTip.duration = 1.0f;
            propTip.Play(false);
        }
    }

    void ToolTipExit()
    {
        if (toolTip.active)
        {
            TweenAlpha ta = toolTip.GetComponent<TweenAlpha>();
            ta.duration = 1.0f;
            ta.Play(false);
        }
    }

    void ClickPropsTip()
    {
        propTip.duration = 0.3f;
        propTip.Play(false);
    }

    /// <summary>
    /// Looks up transform on first use and reuses the cached reference afterwards.
    /// </summary>
    public Transform CacheTransform
    {
        get
        {
            if (mTrans == null)
            {
                mTrans = transform;
            }
            return mTrans;
        }
    }
}
