/*
 * Runs an animated main-screen backdrop and swaps it for a battle backdrop. Begin builds the
 * widgets for a style and starts PlayDarkDragon, a coroutine that darkens the scene, runs rain and
 * a random run of lightning strikes, fades back, then queues Loop to replay it 30 to 119 seconds
 * later. ChangeStatus sets the canPlay gate that the coroutine polls, so an open window pauses the
 * animation at its next wait. Battle fades in a stage image and then calls Dispose, which destroys
 * the created widgets, stops coroutines and pending invokes, and resets the style so Begin can
 * rebuild.
 */
using System;
using System.Collections;
using UnityEngine;
using Debug = UnityDebugger.Debugger;

public class MainBackAnim : MonoBehaviour
{
    public enum Status
    {
        Main,
        WinForm,
        Battle,
    }

    public enum Style
    {
        Non,
        DarkDragon,
    }

    /// <summary>
    /// Flash textures for background layer 2. Index 0 is the glint and index 1 the flare, chosen
    /// per strike.
    /// </summary>
    private Texture2D[] effectTexs;
    /// <summary>
    /// Three full-screen layers: 0 is the normal scene, 1 the dark scene faded over it, and 2 the
    /// per-strike flash. Their z values of 0, -2 and -4 fix their order.
    /// </summary>
    private UITexture[] background;
    private UIWidget[] effect;
    private ParticleSystem particle;
    /// <summary>
    /// White with zero alpha. Every fade-in starts from this colour, so iTween only animates alpha
    /// up to 1.
    /// </summary>
    private Color transparent = new Color(1, 1, 1, 0);
    private UITexture battleBack;
    /// <summary>
    /// Set from the end of the start delay until the storm finishes. ChangeStatus(Main) queues Loop
    /// only while this is false, so a running storm is not cut short.
    /// </summary>
    private bool isPlay;
    private Style curStyle;
    private Status curStatus;
    /// <summary>
    /// Polled by PlayDarkDragon. While it is false the coroutine waits in place and resumes where
    /// it stopped once the status returns to Main.
    /// </summary>
    private bool canPlay = true;

    public Style CurStyle
    {
        get { return curStyle; }
    }

    public Status CurStatus
    {
        get { return curStatus; }
    }

    /// <summary>
    /// Destroys everything from the previous style first. The first DarkDragon run waits 6 to 11
    /// whole seconds, because the int overload of Random.Range is used. curStyle is set last
    /// because Dispose resets it to Non.
    /// </summary>
    public void Begin(Style style)
    {
        if (curStyle == style)
            return;

        Dispose();

        switch (style)
        {
            case Style.DarkDragon:
                ApplyDragonDark();
                StartCoroutine(PlayDarkDragon(UnityEngine.Random.Range(6, 12)));
                break;
        }

        curStyle = style;
    }

    public void ChangeStatus(Status status)
    {
        if (curStatus == status)
            return;        

        if (curStatus == Status.Battle)
        {
            if (battleBack != null)
            {
                iTween.ColorTo(battleBack.gameObject, iTween.Hash("a", 0, "time", 0.5f));
                Destroy(battleBack.gameObject, 0.5f);
            }
        }

        curStatus = status;
        switch (curStatus)
        {
            case Status.Main:
                // Queues a replay 30 to 119 seconds away unless a storm is running or a replay is
                // already queued. Returning to Main never restarts the animation at once.
                if (!isPlay && !IsInvoking("Loop"))			
                    Invoke("Loop", UnityEngine.Random.Range(30, 120));
                
                canPlay = true;
                break;
            case Status.WinForm:
                canPlay = false;
                break;
            case Status.Battle:
                ApplyBattle();
                return;
        }

        // Hides the rain while a window is open and shows it again on return to Main. Battle skips
        // this step through its early return.
        if (particle != null)
            particle.gameObject.active = canPlay;
    }

    /// <summary>
    /// Called by name through Invoke. Stopping coroutines first keeps two storms from driving the
    /// same widgets. The replay has no start delay.
    /// </summary>
    private void Loop()
    {
        StopAllCoroutines();

        switch (curStyle)
        {
            case Style.DarkDragon:
                StartCoroutine(PlayDarkDragon());
                break;
        }
    }

    /// <summary>
    /// Builds the widgets from MainAnim/Dragon as children of this object, each with its own
    /// material. Only layer 0 stays active; the dark and flash layers, the three bolts and the rain
    /// start hidden, so PlayDarkDragon decides when each appears.
    /// </summary>
    private void ApplyDragonDark()
    {
        effectTexs = new Texture2D[2];
        effectTexs[0] = Resources.Load("MainAnim/Dragon/glint") as Texture2D;
        effectTexs[1] = Resources.Load("MainAnim/Dragon/flare") as Texture2D;

        background = new UITexture[3];
        for (int i = 0; i < 3; i++)
        {
            background[i] = NGUITools.AddWidget<UITexture>(this.gameObject);
            background[i].name = "back_" + i;
            background[i].cachedTransform.localPosition = new Vector3(0, 0, -i * 2);
            background[i].cachedTransform.localScale = new Vector3(960f, 540f, 0);

            background[i].material = new Material(Shader.Find("Unlit/Transparent Colored"));

            if(i > 0)
                background[i].gameObject.active = false;
        }
        background[0].material.mainTexture = Resources.Load("MainAnim/Dragon/normal") as Texture;
        background[1].material.mainTexture = Resources.Load("MainAnim/Dragon/dark") as Texture;

        effect = new UIWidget[3];
        for (int i = 0; i < 3; i++)
        {
            UITexture ut = NGUITools.AddWidget<UITexture>(this.gameObject);
            ut.name = "lightning_" + i;
            ut.material = new Material(Shader.Find("Unlit/Transparent Colored"));
            ut.material.mainTexture = Resources.Load("MainAnim/Dragon/lightning_" + i) as Texture;            
            ut.MakePixelPerfect();
            ut.gameObject.active = false;
            effect[i] = ut;
        }
        effect[0].cachedTransform.localPosition = new Vector3(-323.0f, 102.5f, -8);
        effect[0].cachedTransform.localScale = new Vector3(313.0f, 335.0f, 1);
        effect[1].cachedTransform.localPosition = new Vector3(-2.0f, 186, -8);
        effect[1].cachedTransform.localScale = new Vector3(194.0f, 174.0f, 1);
        effect[2].cachedTransform.localPosition = new Vector3(164, -1, -8);
        effect[2].cachedTransform.localScale = new Vector3(362.0f, 540.0f, 1);

        particle = NGUITools.AddChild(this.gameObject, Resources.Load("MainAnim/Dragon/rain") as GameObject).GetComponent<ParticleSystem>();
        particle.transform.localPosition = new Vector3(-130, 260, -100);
        particle.transform.localRotation = new Quaternion(0.3799282f, 0.5963678f, -0.3799282f, 0.5963678f);
        particle.name = "rain";
        particle.gameObject.active = false;
    }

    /// <summary>
    /// Polls canPlay before darkening (every 5 s), after the dark fade, and after each strike
    /// (every 1 s). The dark fade lasts 1 to 4 whole seconds. There are 12 to 31 strikes, with a
    /// float pause of 3 to 8 s after each.
    /// </summary>
    private IEnumerator PlayDarkDragon(float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        isPlay = true;

        background[0].gameObject.active = true;

        while (!canPlay)
            yield return new WaitForSeconds(5f);

        float time = UnityEngine.Random.Range(1, 5);
        background[1].color = transparent;
        background[1].gameObject.active = true;
        iTween.ColorTo(background[1].gameObject, iTween.Hash("a", 1, "time", time));
        yield return new WaitForSeconds(time);

        while (!canPlay)
            yield return new WaitForSeconds(1f);

        background[0].gameObject.active = false;        
        particle.gameObject.active = true;
        particle.Play();

        int times = UnityEngine.Random.Range(12, 32);
        for (int i = 0; i < times; i++)
        {
            time = UnityEngine.Random.Range(3f, 8f);

            // One roll picks the bolt. Above 0.8 gives bolt 2 (20%), above 0.4 gives bolt 1 (40%),
            // and otherwise bolt 0 (40%). For example, ran 0.55 picks bolt 1 with the glint flash.
            int index = 0;
            float ran = UnityEngine.Random.Range(0f, 1f);
            if (ran > 0.8f)
                index = 2;
            else if (ran > 0.4)
                index = 1;
            
            effect[index].color = transparent;
            background[2].mainTexture = effectTexs[index == 2 ? 1 : 0];
            background[2].color = transparent;
            
            effect[index].gameObject.active = true;
            background[2].gameObject.active = true;
            iTween.ColorTo(effect[index].gameObject, iTween.Hash("a", 1, "time", 0.1f));
            iTween.ColorTo(background[2].gameObject, iTween.Hash("a", 1, "time", 0.1f));

            // Half of the bolt-2 strikes add bolt 0 or 1 at even odds. Its fade-out is delayed
            // 0.15 s to match the main bolt.
            if (index == 2 && UnityEngine.Random.Range(0f, 1f) < 0.5f)
            {                
                int addIdx = UnityEngine.Random.Range(0f, 1f) < 0.5f ? 0 : 1;
                effect[addIdx].color = transparent;
                effect[addIdx].gameObject.active = true;
                iTween.ColorTo(effect[addIdx].gameObject, iTween.Hash("a", 1, "time", 0.1f));
                iTween.ColorTo(effect[addIdx].gameObject, iTween.Hash("a", 0, "time", 0.1f, "delay", 0.15f));
            }

            yield return new WaitForSeconds(0.15f);

            iTween.ColorTo(effect[index].gameObject, iTween.Hash("a", 0, "time", 0.1f));
            iTween.ColorTo(background[2].gameObject, iTween.Hash("a", 0, "time", 0.1f));

            yield return new WaitForSeconds(0.15f);
            foreach (var wt in effect)
                wt.gameObject.active = false;
            background[2].gameObject.active = false;
            
            while (!canPlay)
                yield return new WaitForSeconds(1f);

            yield return new WaitForSeconds(time); 
        }

        // Reverses the opening. The normal layer reappears underneath, the dark layer fades out
        // over 1 to 4 s while the rain stops emitting, and then both are hidden.
        time = UnityEngine.Random.Range(1, 5);
        background[0].gameObject.active = true;
        iTween.ColorTo(background[1].gameObject, iTween.Hash("a", 0, "time", time));
        if(particle.gameObject.active)
            particle.Stop();
        
        yield return new WaitForSeconds(time);
        background[1].gameObject.active = false;
        particle.gameObject.active = false;

        isPlay = false;

        if (!IsInvoking("Loop"))
            Invoke("Loop", UnityEngine.Random.Range(30, 120));
    }



   
    /// <summary>
    /// 战斗背景
    /// </summary>
    private void ApplyBattle()
    {        
        // Takes the third comma-separated field of Access.reBattleData with single quotes removed.
        // For example, '1|7' gives stage 7, any stage above 13 falls back to 1, "5" gives 2, and
        // anything else gives a random stage from 1 to 9. This needs at least three fields and a
        // number after "1|".
        int stageSn = 1;
        string[] reBattles = Access.reBattleData.Split(new char[] { ',' });
        string battleLoading = reBattles[2].Replace("'", string.Empty);
        if (battleLoading.StartsWith("1|"))          
        {
            stageSn = int.Parse(battleLoading.Split(new char[] { '|' })[1]);
            if (stageSn > 13)
                stageSn = 1;
        }
        else if (battleLoading == "5")  
        {
            stageSn = 2;
        }
        else
        {
            stageSn = UnityEngine.Random.Range(1, 10);
        }       

        if (battleBack == null)
        {
            battleBack = NGUITools.AddWidget<UITexture>(this.gameObject);           
            battleBack.cachedTransform.localPosition = new Vector3(0, 0, -300);
            battleBack.cachedTransform.localScale = new Vector3(960f, 540f, 1f);
            battleBack.material = new Material(Shader.Find("Unlit/Transparent Colored"));
        }
        else 
        {
            battleBack.gameObject.active = true;
        }

        battleBack.material.mainTexture = Resources.Load("Background/battle_" + stageSn) as Texture;
        battleBack.color = transparent;
        iTween.ColorTo(battleBack.gameObject, iTween.Hash("a", 1, "time", 0.5f));
        // Dispose runs once the 0.5 s fade-in covers the screen. Because the status is Battle, it
        // keeps the battle image and removes only the animated layers.
        Invoke("Dispose", 0.5f);
    }

    /// <summary>
    /// The battle image survives only while the status is Battle. CancelInvoke drops any queued
    /// Loop or Dispose. UnloadUnusedAssets releases the textures the destroyed widgets no longer
    /// reference.
    /// </summary>
    private void Dispose()
    {
        if (curStatus != Status.Battle)
        {
            if (battleBack != null)
            {
                iTween.ColorTo(battleBack.gameObject, iTween.Hash("a", 0, "time", 0.5f));
                Destroy(battleBack.gameObject, 0.5f);
            }
        }

        if (background != null)
        {
            foreach (UITexture ut in background)
            {
                if (ut != null)
                    Destroy(ut.gameObject);
            }
            background = null;
        }
        if (effect != null)
        {
            foreach (UIWidget wt in effect)
            {
                if (wt != null)
                    Destroy(wt.gameObject);
            }
            effect = null;
        }
        if (particle != null)
            Destroy(particle.gameObject);
        effectTexs = null;

        StopAllCoroutines();
        CancelInvoke();
        canPlay = true;        
        isPlay = false;
        curStyle = Style.Non;

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Clearing isPlay lets the next ChangeStatus(Main) queue a replay even if a storm was cut off.
    /// </summary>
    private void OnDisable()
    {
        isPlay = false;
    } 
}
