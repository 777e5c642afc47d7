/*
 * Shows the VIP dialog. Enter fills in the player's level and progress, builds one item per
 * GameData.GetVipData entry in a draggable grid, centres the current level and plays the opening
 * tweens. Quit plays the tweens backwards, and Exit, hooked to the scale tween in Start, destroys
 * everything only after a reverse run. Recharge opens the recharge form and disposes at once
 * without the closing tweens.
 */
using UnityEngine;
using System;

public class VipDialog : MonoBehaviour
{

    public GameObject vip_dialog_item_perfab;

    public GameObject btn_close;

    public GameObject btn_recharge;

    public UILabel vip_title_num;

    public UISlider vip_exp;

    public UITable vip_tip;

    public UILabel vip_tip_label;

    public UIGrid grid;

    public GameObject left_arrow;

    public GameObject right_arrow;

    private GameObject[] mItem;

    void Start()
    {
        btn_close.GetComponent<MouseEventForward>().SetClick(Quit);
        btn_recharge.GetComponent<MouseEventForward>().SetClick(OnRecharge);
        GetComponent<TweenScale>().onFinished = Exit;
    }

    public void Enter()
    {
        GameData.VipData[] datas = GameData.GetVipData();

        gameObject.SetActiveRecursively(true);

        vip_title_num.text = Access.user.vip.ToString();

        // Level 10 shows a full bar, and below it datas[vip] is the threshold for the next level.
        // For example, vip 3 with totalGold 500 and a threshold of 1000 gives a half bar and a tip
        // of 500 more.
        if (Access.user.vip == 10)
        {
            vip_exp.sliderValue = 1;
            vip_tip_label.text = "恭喜您的VIP等级已经是最高了，尽情享受你的特权吧！";
        }
        else
        {
            vip_exp.sliderValue = (float)Access.userUpdate.totalGold / datas[Access.user.vip].gold;

            vip_tip_label.text = "提示：您距离升级到VIP" + (Access.user.vip + 1) + "，只需" + (datas[Access.user.vip].gold - Access.userUpdate.totalGold);
        }

        vip_tip.RepositionNow();


        UIDraggablePanel draggablePanel = grid.GetComponent<UIDraggablePanel>();

        GameData.VipData[] vipdatas = GameData.GetVipData();

        mItem = new GameObject[vipdatas.Length];
        for (int i = 0; i < vipdatas.Length; i++)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, vip_dialog_item_perfab, "vip_" + i);
            go.transform.localPosition = new Vector3(450, 0, 0);
            go.GetComponent<UIDragPanelContents>().draggablePanel = draggablePanel;
            go.GetComponent<VipDialogItem>().Init(vipdatas[i]);
            mItem[i] = go;

        }
        grid.RepositionNow();
        // The item for level vip sits at index vip - 1, so that index is centred and used for the
        // arrows.
        draggablePanel.ConstraintChild(Access.user.vip - 1, true);
        OnAlignmentChildChange(Access.user.vip - 1);
        GetComponent<TweenAlpha>().Play(true);
        GetComponent<TweenScale>().Play(true);
    }

    public void Quit()
    {
        GetComponent<TweenAlpha>().Play(false);
        GetComponent<TweenScale>().Play(false);
    }

    void Exit(UITweener ut)
    {
        // The finish event also fires after the opening play, so only a reverse run tears the
        // dialog down.
        if (ut.direction == AnimationOrTween.Direction.Reverse)
            Dispose();
    }

    void Dispose()
    {
        if (mItem != null)
        {
            foreach (GameObject obj in mItem)
            {
                if (obj != null)
                    Destroy(obj);
            }
        }
        Destroy(gameObject);

    }

    void OnClick()
    {
        Quit();
    }

    void OnRecharge()
    {
        MainHallManager hallManager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
        hallManager.ShowWinForm(WinFormStyle.WinRecharge, 0);
        Dispose();
    }

    void OnAlignmentChildChange(int idx)
    {
        // Index 0 hides only the left arrow and the last index hides only the right one. In those
        // cases the other arrow keeps its current state.
        if (idx == 0)
        {
            left_arrow.SetActiveRecursively(false);
        }
        else if (idx == mItem.Length - 1)
        {
            right_arrow.SetActiveRecursively(false);
        }
        else
        {
            left_arrow.SetActiveRecursively(true);
            right_arrow.SetActiveRecursively(true);
        }
    }
}
