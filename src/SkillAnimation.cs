/*
 * Plays a frame-by-frame sprite effect for a skill style by stepping through numbered sprites from
 * an atlas. Play resets the state, cancels any earlier tween, pending exit and coroutine, builds
 * the frame list through SetStyle, and starts DelayPlay. After the delay, DelayPlay sets isPlay
 * and plays an optional sound. Update then shows the next frame each time the accumulated time
 * passes the frame interval. After the last frame, OnAnimaFinished calls OnSkillDone and fades the
 * sprite over 0.3 s, and OnExit then hides the object for reuse or destroys it, depending on
 * remain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
/// <summary>
/// A class that animates sprites using a series of sprite images.
/// </summary>
public class SkillAnimation : MonoBehaviour
{
    public enum Style
    {
        Trigger,
        ClanTrigger,
        Explosion,
        LifeAdd,
        LifeReduce,
        AttackAdd,
        AttackReduce,
        DamageAdd,
        DamageReduce,
        BanSkill,
        Attack,
        ClanAttack,
    };
    /// <summary>
    /// The target sprite
    /// </summary>
    public UISprite sprite;
    private Style skillStyle;
    private List<string> sprites;
    /// <summary>
    /// Seconds per frame, the inverse of the rate passed to Play.
    /// </summary>
    private float frameRate;
    private float passTime;
    private bool isPlay;
    private int playIndex;
    /// <summary>
    /// True keeps the object, hidden, for reuse after playing; false destroys it.
    /// </summary>
    private bool remain = true;
    /// <summary>
    /// Chooses the sprite prefix for ClanAttack through ClanAttackName.
    /// </summary>
    private int mClan = 1;

    public Callback<SkillAnimation> OnSkillDone;

    public void Play(Style style, float rate, UIAtlas atlas, Vector3 position, float delay = 0, AudioClip audioClip = null, bool remain = true, int clan = 1)
    {
        // A null atlas returns before any state changes, so nothing plays and OnSkillDone is never
        // called.
        if (atlas == null)
        {
            return;
        }

        this.remain = remain;

        if (sprite == null)
        {
            sprite = gameObject.AddComponent<UISprite>();
        }

        // A reused object may still be fading out from its last run. Removing that tween,
        // resetting the colour to white and cancelling OnExit keeps the old fade from hiding the
        // new run.
        iTween tween = GetComponent<iTween>();
        if (tween != null)
        {
            Destroy(tween);
        }
        sprite.color = Color.white;
        CancelInvoke("OnExit");

        // Must be set before SetStyle, because ClanAttackName reads it.
        mClan = clan;

        // Must be assigned before SetStyle, since GetSpriteNames reads the frame names from this
        // atlas.
        sprite.atlas = atlas;
        SetStyle(style);
        // Rate means frames per second, with a floor of 1: rate 20 gives 0.05 s per frame, and
        // rate 0 gives 1 s.
        rate = Mathf.Max(1, rate);
        frameRate = 1.0f / rate;
        playIndex = 0;
        passTime = 0;
        transform.localPosition = position;
        gameObject.active = true;
        // Stops a DelayPlay still waiting from an earlier Play.
        StopAllCoroutines();
        StartCoroutine(DelayPlay(delay, audioClip));
    }

    private IEnumerator DelayPlay(float delay, AudioClip audioClip = null)
    {
        yield return new WaitForSeconds(delay);
        isPlay = true;
        if (audioClip != null)
        {
            AudioSource ads = GetComponent<AudioSource>();
            if (ads == null) ads = gameObject.AddComponent<AudioSource>();
            ads.PlayOneShot(audioClip, NGUITools.soundVolume);
        }
    }

    void Update()
    {
        if (isPlay)
        {
            // The check is strict, and the update that changes frame adds no time. At 0.05 s per
            // frame and about 0.0167 s per update, the frame changes every fourth update.
            if (passTime > frameRate)
            {
                if (playIndex < sprites.Count)
                {
                    sprite.spriteName = sprites[playIndex];
                    sprite.MakePixelPerfect();
                    passTime = 0;
                    ++playIndex;
                }
                else
                {
                    // This runs on the tick after the last frame has been shown.
                    isPlay = false;
                    OnAnimaFinished();
                }
            }
            else
            {
                passTime += Time.deltaTime;
            }
        }
    }

    private void SetStyle(Style style)
    {
        skillStyle = style;
        switch (skillStyle)
        {
            case Style.Trigger:
                GetSpriteNames("skill_trigger");
                break;
            case Style.ClanTrigger:
                GetSpriteNames("trigger_clan_skill");
                break;
            case Style.Explosion:
                GetSpriteNames("explosion");
                break;
            case Style.LifeAdd:
                GetSpriteNames("life_add");
                break;
            case Style.LifeReduce:
                GetSpriteNames("life_reduce");
                break;
            case Style.AttackAdd:
                GetSpriteNames("attack_add");
                break;
            case Style.AttackReduce:
                GetSpriteNames("attack_reduce");
                break;
            case Style.DamageAdd:
                GetSpriteNames("damage_add");
                break;
            case Style.DamageReduce:
                GetSpriteNames("damage_reduce");
                break;
            case Style.BanSkill:
                GetSpriteNames("skill_ban");
                break;
            case Style.Attack:
                GetSpriteNames("attack");
                break;
            case Style.ClanAttack:
                GetSpriteNames(ClanAttackName);
                break;
        }
    }

    /// <summary>
    /// Collects every atlas sprite named the prefix, an underscore and a number, so "attack"
    /// takes "attack_1" but not "attack_add_1", and orders them by that number.
    /// </summary>
    private void GetSpriteNames(string prefix)
    {
        if (sprites == null)
        {
            sprites = new List<string>();
        }
        else
        {
            sprites.Clear();
        }
        foreach (UIAtlas.Sprite s in sprite.atlas.spriteList)
        {
            if (s.name.StartsWith(prefix) && s.name.LastIndexOf("_") == prefix.Length)
            {
                sprites.Add(s.name);
            }
        }

        // Sorting numerically puts "x_10" after "x_9", where string order would put it before
        // "x_2".
        sprites.Sort(delegate(string x, string y)
        {
            // The suffix after the last underscore must be digits: "x_003" gives 3 and "x_0" gives 0.
            int p1 = int.Parse(x.Substring(x.LastIndexOf("_") + 1)); 
            int p2 = int.Parse(y.Substring(y.LastIndexOf("_") + 1));
            if (p1 > p2)
                return 1;
            else if (p1 < p2)
                return -1;
            else
                return 0;
        });

        // Shows the lowest-numbered frame right away, so the sprite has an image during the start
        // delay.
        sprite.spriteName = sprites[0];
        sprite.MakePixelPerfect();
    }

    /// <summary>
    /// 动画播放完成后调用
    /// </summary>
    private void OnAnimaFinished()
    {
        if (OnSkillDone != null)
        {
            OnSkillDone(this);
        }
        // The callback runs before the fade, while the sprite is still fully visible.
        iTween.ColorTo(sprite.gameObject, iTween.Hash("a", 0, "time", 0.3F));
        Invoke("OnExit", 0.3F);
    }

    private void OnExit()
    {
        // Removes the finished fade tween so it does not stay on a reused object.
        iTween tween = GetComponent<iTween>();
        if (tween != null)
        {
            Destroy(tween);
        }

        if (remain)
        {
            gameObject.active = false;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public Style style
    {
        get { return skillStyle; }
    }

    private string ClanAttackName
    {
        get
        {
            // Clans 1 to 10 map to their own prefixes; any other number, 0 included, falls back to
            // "gold", as clan 2 does.
            switch (mClan)
            {
                case 1:
                    return "god";
                case 2:
                    return "gold";
                case 3:
                    return "fire";
                case 4:
                    return "devil";
                case 5:
                    return "terra";
                case 6:
                    return "monster";
                case 7:
                    return "general";
                case 8:
                    return "wood";
                case 9:
                    return "fantasy";
                case 10:
                    return "water";
                default:
                    return "gold";
            }
        }
    }
}
