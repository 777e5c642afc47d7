/*
 * Lets the player choose how many of one shop item to buy, then sends the order. Init loads the
 * item's name, unit price and picture, resets the quantity to 1 and plays the enter tweens. Add,
 * Reduce and OnSubmit keep num within 1..maxNum and update the total shown. Sure starts OnBuy,
 * which sends Client.BuyGoods, polls the shared Access.optionFlag, reports through BuyResult and
 * calls Exit. Exit plays the tweens backwards, and when the reversed alpha tween ends, OnExit
 * frees the material and destroys the popup.
 */
using UnityEngine;
using System.Collections;


public class BuyProps : MonoBehaviour
{
    public UIInput input;                   //购买数量输入框

    public UILabel propsName;
    public UILabel propsPrice;
    public UITexture propsPic;

    public GameObject btnAdd;
    public GameObject btnReduce;
    public GameObject btnSure;
    public GameObject btnCancel;

    /// <summary>
    /// Receives success (optionFlag &gt; 0), the purchase type and the item serial number once a
    /// reply arrives; Exit clears it.
    /// </summary>
    Callback<bool, string, int> BuyResult;
    /// <summary>
    /// 0 means no item is loaded, so Sure returns without sending anything.
    /// </summary>
    int sn;
    int num = 1;
    int price;
    string type = "gold";   //金币购买或战灵购买或战功兑换
    int maxNum = 999999999;  //最大单次购买数量

    void Start()
    {
        btnAdd.GetComponent<MouseEventForward>().SetClick(Add);
        btnReduce.GetComponent<MouseEventForward>().SetClick(Reduce);
        btnSure.GetComponent<MouseEventForward>().SetClick(Sure);
        btnCancel.GetComponent<MouseEventForward>().SetClick(Cancel);
        // OnExit reacts only to the reversed (closing) run, so it ignores the end of the enter
        // tween.
        GetComponent<TweenAlpha>().onFinished = OnExit;
        input.onSubmit = OnSubmit;
    }

    public void Init(int sn, string type = "gold", Callback<bool, string, int> buyResult = null)
    {
        this.sn = sn;

        this.type = type;

        BuyResult = buyResult;

        num = 1;
        maxNum = 999999999;
        ClearMat();
        // ClearMat has already freed the previous material, so each Init leaves only one material
        // on the picture.
        propsPic.material = new Material(Shader.Find("Unlit/Transparent Colored"));

        // "score" items are exchanged for points and come from the score table; every other type
        // uses the props table and its price[1].
        if (type == "score")
        {
            GameData.ScoreProps sp = GameData.GetScoreProps(sn);
            propsName.text = sp.name;
            price = sp.score;

            // Only one of these can be exchanged per order, so Add stops at 1.
            if (sp.type == "rare" || sp.type == "char")
                maxNum = 1;

            if (sp.type == "rare")
                propsPic.material.mainTexture = GameData.LoadRareRole(sp.value);
            else if (sp.type == "char")
                propsPic.material.mainTexture = GameData.LoadRoleLite((ushort)sp.value);
            else
                propsPic.material.mainTexture = GameData.LoadProps(sp.value);
        }
        else
        {
            GameData.Props p = GameData.GetProps(sn);
            propsName.text = p.name;
            price = p.price[1];
            propsPic.material.mainTexture = GameData.LoadProps(sn);
        }

        input.text = num.ToString();
        // The total is quantity times unit price, e.g. 3 × 50 shows "150".
        propsPrice.text = (num * price).ToString();
        Enter();
    }

    void ClearMat()
    {
        if (propsPic.material != null)
        {
            // Only a texture with a negative instance ID is destroyed; other textures are left in
            // place.
            if (propsPic.material.mainTexture != null && propsPic.material.mainTexture.GetInstanceID() < 0)
                Destroy(propsPic.material.mainTexture);

            Destroy(propsPic.material);
        }
    }

    void Enter()
    {
        if (!gameObject.active)
            gameObject.SetActiveRecursively(true);

        GetComponent<TweenAlpha>().Play(true);
        GetComponent<TweenScale>().Play(true);
    }

    public void Exit()
    {
        GetComponent<TweenAlpha>().Play(false);
        GetComponent<TweenScale>().Play(false);
        input.ClearText();
        num = 1;
        // Clearing sn means a late Sure click after closing sends no further order.
        sn = 0;
        price = 0;
        BuyResult = null;
    }

    void OnExit(UITweener tw)
    {
        if (tw.direction == AnimationOrTween.Direction.Reverse)
        {
            ClearMat();
            Destroy(gameObject);
        }
    }

    void Add()
    {
        if (num < maxNum)
            num++;

        input.text = num.ToString();
        propsPrice.text = (num * price).ToString();
    }

    void Reduce()
    {
        if (num > 1)
            num--;

        input.text = num.ToString();
        propsPrice.text = (num * price).ToString();
    }

    void Sure()
    {
        if (sn == 0)
            return;

        if (num < 1)
        {
            Messenger.Broadcast(MessageType.TipTool, "购买或兑换的数量至少为1");
            return;
        }
        
        if (num > maxNum)
        {
            Messenger.Broadcast(MessageType.TipTool, "此商品的单次购买或兑换上限为" + maxNum);
            return;
        }

        // Stops any earlier OnBuy that is still polling, so only one order waits on optionFlag at
        // a time.
        StopAllCoroutines();

        StartCoroutine(OnBuy());
    }

    IEnumerator OnBuy()
    {
        float timeout = 0f;
        // Every request shares this flag: it is reset to 0 here, and the reply sets it positive on
        // success or negative on failure.
        Access.optionFlag = 0;
        Messenger.Broadcast(MessageType.AppStatusBarEnter, "请稍后...");
        Client.BuyGoods(sn, num, type);

        // Polls every 0.1 s; after 300 polls (about 30 s) the coroutine ends without calling
        // BuyResult or Exit.
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
                yield break;

            yield return new WaitForSeconds(0.1f);
        }


            Messenger.Broadcast(MessageType.AppStatusBarExit);
            if (Access.optionFlag > 0)
            {
                Messenger.Broadcast(MessageType.TipTool, "[00FF00]" + "获得:" + propsName.text + "×" + num + "[-]");
            }

            if (BuyResult != null)
            {
                BuyResult(Access.optionFlag > 0, type, sn);
            }
            Exit();

    }

    void Cancel()
    {
        Exit();
    }

    void OnSubmit(string input)
    {
        // A failed parse leaves num at 0, and the clamp raises it to 1, e.g. "abc" gives 1. For a
        // rare item "20" also gives 1, because maxNum is 1.
        int.TryParse(input, out num);
        num = Mathf.Clamp(num, 1, maxNum);
        this.input.text = num.ToString();
        propsPrice.text = (num * price).ToString();
    }
}
