/*
 * Drives one treasure entry in a list. Init stores the treasure definition, reads the owned count
 * and the per-slot numbers from an optional server array, and fills the name and type labels with
 * the rarity colour. A click on the picture broadcasts a tooltip built from the same data. The
 * Selected property then keeps the background sprite and a check-mark sprite in step with the
 * selection state and the owned count.
 */
using UnityEngine;
using System;

public class ItemTreasure : MonoBehaviour
{
    public UISprite background;
    public UILabel treName;
    public UILabel treType;
    public UITexture trePic;
    private UISprite select;
    private GameData.Treasure data;
    private int haveNum = 0;
    private int[] spallNum;
    private bool selected;

    public void Init(GameData.Treasure data, int[] serverData = null)
    {
        this.data = data;
        // The array length comes from attribute[1]; every slot starts at zero until the server
        // values are copied in.
        spallNum = new int[data.attribute[1]];
        if (serverData != null)
        {
            // In the server layout, index 1 is the owned count and the per-slot numbers start at
            // index 2. For example, with attribute[1] = 3 and a server array of length 4,
            // Math.Min(3, 2) copies two values and leaves the third slot at 0.
            haveNum = serverData[1];
            try
            {
                // Any exception from the copy is swallowed, so spallNum keeps whatever it held,
                // zeros included.
                Array.Copy(serverData, 2, spallNum, 0, Math.Min(data.attribute[1], serverData.Length - 2));
            }
            catch
            {
            }
        }
        else
        {
            haveNum = 0;
        }
        treName.text = data.name;
        treName.color = GameData.GetRareColor(data.attribute[0]);
        treType.text = "类型:" + GameData.GetTreasueType(data.attribute[2]);
        treType.color = treName.color;
        trePic.GetComponent<MouseEventForward>().SetClick(ClickTip);
        // Runs after haveNum is set because the setter picks the owned or disabled background from
        // HaveNum.
        Selected = false;
    }

    public void ClickTip()
    {
        string title = GameData.GetRareColorString(data.attribute[0]) + data.name;
        string content = treType.text + "\n效果:" + data.intro;
        Messenger.Broadcast<string,string>(MessageType.TipTool,title, content);
    }

    public void SetHave()
    {
        // Acts only on an entry that is not yet owned: it marks it owned with a count of 1 and
        // resets the slot numbers to zero.
        if (haveNum > 0) return;
        haveNum = 1;
        spallNum = new int[data.attribute[1]];
        background.color = selected ? new Color(1f, 0.5f, 0f) : (HaveNum > 0 ? new Color(0.375f, 0.25f, 0.125f) : new Color(0.5f, 0.5f, 0.5f));
    }

    public bool Selected { get { return selected; }
        set
        {
            selected = value;
            // Selection takes priority over ownership when the background sprite is chosen.
            background.spriteName = selected ? "bg_item_select" : (HaveNum > 0 ? "bg_item" : "bg_item_disable");
            if (value)
            {
                if (select == null)
                {
                    // The check mark is created lazily on the first selection, drawn on the
                    // background's atlas at depth 5.
                    select = NGUITools.AddSprite(gameObject, background.atlas, "check_true");
                    select.cachedTransform.localPosition = new Vector3(72, 0, 0);
                    select.depth = 5;
                }
                else
                {
                    select.gameObject.active = true;
                }
            }
            else
            {
                if (select != null) Destroy(select.gameObject); 
            }
        }
    }
    public int HaveNum { get { return haveNum; } }
    public GameData.Treasure BaseData { get { return data; } }
    public int[] SpallNum { get { return spallNum; } }
}
