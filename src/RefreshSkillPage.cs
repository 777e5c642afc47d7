/*
 * Runs the skill-refresh screen. On enable it fetches the backpack to show how many refresh props
 * the player owns. ApplyCard shows the card's current skill on oldCard and the candidate skill on
 * newCard, with the prop chosen by the card's rarity. ReSkillDone takes the server's result and
 * spends one prop locally. It then applies the result either at once or after a burst of light
 * trails, each of which calls LightOver when it lands. Backpack counts are always indexed by the
 * rarity of the card last given to ApplyCard.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RefreshSkillPage : MonoBehaviour
{
    public GameObject lightEffect;
    public ParticleSystem particle_skill;
    public ParticleSystem particle_props;
    public GameObject btnRfresh;
    public GameObject btnRplace;
    public UITexture props;
    public UILabel propsNum;
    public UILabel propsName;
    public Card oldCard;
    public Card newCard;

    /// <summary>
    /// Starts at 1 and is reset by each ApplyCard to the card's rarity plus one.
    /// </summary>
    private int propsSN = 1;
    /// <summary>
    /// True from the start of a trail animation until LightOver applies the result; IsAnim exposes
    /// it.
    /// </summary>
    private bool isAnim;
    private int lightsLeft;
    /// <summary>
    /// The result kept for LightOver, which applies it after the last trail lands.
    /// </summary>
    private CardData cardData;

    /// <summary>
    /// Each enable fetches the backpack again and shows the status bar until the reply arrives.
    /// </summary>
    void OnEnable()
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        StartCoroutine(GetUserProps());
    }

    void Start()
    {
        // Hidden until ApplyCard receives a result that carries a candidate skill in reserve_0.
        btnRplace.SetActiveRecursively(false);
    }

    /// <summary>
    /// Waits for the backpack reply in 0.1 s steps for about 30 s. On timeout it enables the refresh
    /// button again and leaves via yield break; the status bar closes at its own timeout.
    /// </summary>
    IEnumerator GetUserProps()
    {
        btnRfresh.GetComponent<BoxCollider>().enabled = false;
        float timeout = 0;
        // optionFlag is shared with the client: it is cleared before the request and a reply sets
        // it to a nonzero value; only a positive value updates the count.
        Access.optionFlag = 0;
        Client.GetBackpack();
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30)
            {
                btnRfresh.GetComponent<BoxCollider>().enabled = true;
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            // The count index is oldCard's rarity, so the number matches the card applied last.
            propsNum.text = "×" + Access.mBackpack.count[oldCard.Rare].ToString();
        }
        Messenger.Broadcast(MessageType.AppStatusBarExit);
        btnRfresh.GetComponent<BoxCollider>().enabled = true;
    }

    public void ApplyCard(CardData cardData)
    {
        // Both cards share one material, which is released before a new one is made. A texture
        // with a positive instance ID is unloaded through Resources, any other texture is
        // destroyed, and then the material itself is destroyed.
        Material material = oldCard.role.material;
        if (material != null)
        {
            if (material.mainTexture != null)
            {
                if (material.mainTexture.GetInstanceID() > 0)
                {
                    Resources.UnloadAsset(material.mainTexture);
                }
                else
                {
                    Destroy(material.mainTexture);
                }
            }
            Destroy(material);
        }
        material = new Material(Shader.Find("Unlit/Transparent Colored"));
        material.mainTexture = GameData.LoadRole(cardData.dbsn);

        oldCard.Init(cardData);
        oldCard.role.material = material;
        // newCard previews the candidate skill from reserve_0; when that is zero it repeats the
        // current skillValue.
        newCard.Init(cardData.dbsn, cardData.attack, cardData.damage, cardData.level, cardData.starLv,
                     cardData.reserve_0 != 0 ? cardData.reserve_0 : cardData.skillValue, cardData.sn);
        newCard.role.material = material;

        // The prop SN is rarity plus one, while its count is read at index rarity: rarity 2 shows
        // prop 3 with count[2].
        propsSN = oldCard.Rare + 1;
        if (props.material != null)
        {
            if (props.material.mainTexture != null)
            {
                if (props.material.mainTexture.GetInstanceID() > 0)
                {
                    Resources.UnloadAsset(props.material.mainTexture);
                }
                else
                {
                    Destroy(props.material.mainTexture);
                }
            }
            Destroy(props.material);
        }
        props.material = new Material(Shader.Find("Unlit/Transparent Colored"));
        props.material.mainTexture = GameData.LoadProps(propsSN);
        propsName.text = GameData.GetProps(propsSN).name;

        // Guarded because the backpack may not have arrived yet; ReSkillDone and PropsNum index
        // the array without this check.
        if (Access.mBackpack.count != null && Access.mBackpack.count.Length > 0)
        {
            propsNum.text = "×" + Access.mBackpack.count[oldCard.Rare];
        }

        // The replace button shows only when the result carries a candidate skill.
        btnRplace.SetActiveRecursively(cardData.reserve_0 == 0 ? false : true);

        //新手引导 
        switch (GameData.User.tutorial)
        {
            case 33://33	提升技能-刷新技能引导
                // This tutorial step runs only at user level 5, pointing at the replace button and
                // the tutorial NPC.
                if (Access.user.level == 5u)
                {
                    StartCoroutine(Tutorial.PlayTutorial(this.gameObject, new Transform[] { btnRplace.transform, GameData.GetTutorialNpc("npc") }));
                }
                break;
        }
    }

    public void ReSkillDone(CardData cardData)
    {
        // The local count never drops below zero; at zero the label is left unchanged.
        if (Access.mBackpack.count[oldCard.Rare] > 0)
        {
            Access.mBackpack.count[oldCard.Rare]--;
            propsNum.text = "×" + Access.mBackpack.count[oldCard.Rare];
        }
        // Trails play only when effects are on. Otherwise the result is applied within this call
        // and isAnim stays false.
        if (Access.effect && cardData.reserve_1 > 0)
        {
            isAnim = true;
            this.cardData = cardData;
            particle_props.startColor = GameData.GetRareColor(oldCard.Rare);
            particle_props.Emit(120);
            // reserve_1 (above zero here) sets how many light trails fly; the last to land applies
            // the card. With none, the card is applied at once below, as LightOver would never run.
            lightsLeft = cardData.reserve_1;
            for (int i = 0; i < lightsLeft; i++)
            {
                ForceMove fm = NGUITools.AddChild(gameObject, lightEffect, string.Empty).GetComponent<ForceMove>();
                fm.name = "light_" + i;
                fm.transform.localScale = new Vector3(100, 100, 100);
                fm.transform.localPosition = new Vector3(0, 30, -10);
                fm.destination = new Vector3(210, -81, -10);
                fm.deviation = new Vector3(75, 10, 10);
                fm.playOnAwake = true;
                fm.forceAmount = 2000;
                // Each trail starts 30 units up with a random speed from 400 to 800 and a random
                // angle, and forceAmount pulls it toward the destination.
                float v = Random.Range(400f, 800f);
                float r = Random.Range(0, 360);
                fm.velocity = new Vector3(v * Mathf.Sin(r), v * Mathf.Cos(r));
                fm.moveOver = LightOver;
                fm.GetComponent<ParticleSystem>().startColor = particle_props.startColor;
            }
        }
        else
        {
            ApplyCard(cardData);
        }
    }

    /// <summary>
    /// The page is applied only once the last trail lands; lightsLeft counts the trails still in flight.
    /// </summary>
    void LightOver(ForceMove fm)
    {
        lightsLeft--;
        // Each landing emits a burst and stops its own particles; the object is destroyed one
        // second later so the burst can finish.
        fm.GetComponent<ParticleSystem>().Emit(200);
        fm.GetComponent<ParticleSystem>().Stop();
        Destroy(fm.gameObject, 1);
        if (lightsLeft > 0)
        {
            return;
        }
        // The skill particle colour comes from the skill SN and the candidate value in reserve_0.
        particle_skill.startColor = GameData.GetSkillColor(oldCard.Data.skillSN, cardData.reserve_0);
        particle_skill.Emit(200);
        ApplyCard(cardData);
        isAnim = false;
    }

    public bool IsAnim
    {
        get { return isAnim; }
    }

    public int PropsSN
    {
        get
        {
            return propsSN;
        }
    }

    /// <summary>
    /// Reads and writes the count at oldCard's rarity; the setter also refreshes the label.
    /// </summary>
    public int PropsNum
    {
        get
        {
            return Access.mBackpack.count[oldCard.Rare];
        }
        set
        {
            Access.mBackpack.count[oldCard.Rare] = value;
            propsNum.text = "×" + value;
        }
    }
}
