/*
 * Shows one backpack row. Init stores the prop, applies a shared atlas material and UV rect and
 * sets the labels. The Count setter keeps the labels and button in step with the amount and hides
 * the row when it reaches zero. For the "成长大礼包" gift pack, the count is the level its reward
 * belongs to.
 */
using UnityEngine;

public class ItemBackpack : MonoBehaviour
{
    public UITexture icon;
    public UILabel prop_name;
    public UILabel number;
    public UILabel intro;
    public GameObject button;
    public UILabel btnLab;

    GameData.Props mProp;

    void OnEnable()
    {
        // Keeps an empty row hidden when the list is shown again.
        if (Count <= 0)
            gameObject.SetActiveRecursively(false);
    }

    public void Init(GameData.Props prop, Rect rect, Material mat)
    {        
        mProp = prop;
        icon.material = mat;
        icon.uvRect = rect;

        if (prop.name == "成长大礼包")
        {
             Count = prop.count;
        }
        else
        {
            prop_name.text = prop.name;
            intro.text = prop.intro;
            Count = prop.count;
        }

        //如果不是消耗品和战灵库，则销毁使用按钮
        if (mProp.type != 2 && mProp.type != 3)
            Destroy(button);
    }

    public int Count
    {
        get { return mProp.count; }
        set
        {
            mProp.count = value;

            if (mProp.count <= 0)
            {
                // Returns early, so a hidden row keeps its previous label text.
                gameObject.SetActiveRecursively(false);
                return;
            }

            if (mProp.name == "成长大礼包")
            {
                prop_name.text = mProp.count + "级" + mProp.name;
                intro.text = GameData.GetLevelReward(mProp.count).desc;
                Destroy(number);
                btnLab.text = "领 取";
                button.SetActiveRecursively(true);
                // The reward can be claimed only once the user's level reaches the pack's level.
                // For example, a level-10 pack at user level 8 gets a disabled collider and a
                // greyed button.
                button.GetComponent<BoxCollider>().enabled = Access.user.level >= mProp.count;

                if (Access.user.level < mProp.count)
                    iTween.ColorTo(button, iTween.Hash("Color", Color.gray, "time", 0.01f));

            }
            else
            {
                number.text = "数量 " + mProp.count;

                if (mProp.type == 2)
                    btnLab.text = mProp.count > 0 ? "使 用" : "购 买";

                if (mProp.type == 3)
                    button.SetActiveRecursively(mProp.count > 0);
            }

        }
    }

    public byte Type
    {
        get { return mProp.type; }
    }

    public int SN
    {
        get { return mProp.sn; }
    }

    public string PropsName
    {
        get { return mProp.name; }
    }
}
