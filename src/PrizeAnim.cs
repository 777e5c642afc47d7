/*
 * Presents a won prize, either a card or a treasure image, and on click flies it to a given
 * position and size before removing the view. InitCard or InitSpall builds the prize child and
 * adds a frame particle effect when Access.effect is set. Each then fades every child widget in
 * from transparent over 0.3 s and allows clicks once that time has passed. OnClick fades the tip,
 * title and background, moves and scales the prize, then fades it. After 1.2 s, OnOver destroys
 * the object and calls the Over callback.
 */
using UnityEngine;


public class PrizeAnim : MonoBehaviour
{
    public GameObject frameParticlePrefab;
    public GameObject tip;
    public UISprite title;
    public UISprite bg;
    private Callback Over;
    private Vector3 size;
    private Vector3 pos;
    private GameObject prize;

    /// <summary>
    /// Gates clicks: false during the fade-in and again after the first accepted click, so further
    /// clicks do nothing.
    /// </summary>
    private bool over;

    public void InitCard(ushort dbsn, int attack, int damage, Vector3 size, Vector3 pos, Callback Over)
    {
        over = false;
        this.pos = pos;
        this.Over = Over;
        // Only InitCard activates the whole hierarchy; InitSpall leaves activation as it is.
        gameObject.SetActiveRecursively(true);
        title.spriteName = "title_get_card";
        title.MakePixelPerfect();

        prize = NGUITools.AddChild(gameObject, Resources.Load("Prefab/card") as GameObject);
        Card card = prize.GetComponent<Card>();
        card.GetComponent<BoxCollider>().enabled = false;
        card.role.mainTexture = GameData.LoadRole(dbsn);
        card.CacheTransform.localPosition = new Vector3(0, 0, -2);
        card.Init(dbsn, attack, damage);
        Vector3 cardSize = NGUIMath.CalculateRelativeWidgetBounds(prize.transform).size;
        // Converts the target size into a scale factor: a target of 100x140 over a card measured
        // at 200x280 gives (0.5, 0.5, 1).
        this.size = new Vector3(size.x / cardSize.x, size.y / cardSize.y, 1);

        if (Access.effect)
        {
            NGUITools.AddChild(gameObject, frameParticlePrefab).GetComponent<FrameParticle>().Play(Vector3.zero, cardSize, 
                                GameData.GetRareColor(card.Rare), 1, true);
        }

        UIWidget[] views = GetComponentsInChildren<UIWidget>();
        // ColorFrom runs alpha from 0 up to each widget's current value, which is the fade-in.
        foreach (UIWidget view in views)
            iTween.ColorFrom(view.gameObject, iTween.Hash("a", 0, "time", 0.3F));
        // Matches the 0.3 s fade-in, so clicks are accepted only once it has finished.
        Invoke("OnTweenOver", 0.3F);
    }

    public void InitSpall(int treasureSN, Vector3 size, Vector3 pos, Callback Over)
    {
        over = false;
        this.pos = pos;
        // Here size is used as the scale directly, with no measuring as in InitCard.
        this.size = size;
        this.Over = Over;
        title.spriteName = "title_get_spall";
        title.MakePixelPerfect();

        UITexture texture = NGUITools.AddWidget<UITexture>(gameObject);
        // Each call creates a new material with this shader for the texture.
        texture.material = new Material(Shader.Find("Unlit/Transparent Colored"));
        texture.mainTexture = GameData.LoadTexture("Treasure/treasure_" + treasureSN + "_b");
        texture.MakePixelPerfect();
        texture.cachedTransform.localPosition = new Vector3(0, 0, -2);
        prize = texture.gameObject;

        if (Access.effect)
        {
            NGUITools.AddChild(gameObject, frameParticlePrefab).GetComponent<FrameParticle>().Play(Vector3.zero,
                                NGUIMath.CalculateRelativeWidgetBounds(transform, texture.cachedTransform).size,
                                GameData.GetRareColor(GameData.GetTreasure(treasureSN).attribute[0]), 1, true);
        }

        UIWidget[] views = GetComponentsInChildren<UIWidget>();
        foreach (UIWidget view in views)
            iTween.ColorFrom(view.gameObject, iTween.Hash("a", 0, "time", 0.3F));
        Invoke("OnTweenOver", 0.3F);
    }

    private void OnTweenOver()
    {
        over = true;
    }

    public void OnClick()
    {
        if (over)
        {
            over = false;
            iTween.ColorTo(tip, iTween.Hash("a", 0, "time", 0.3F));
            iTween.ColorTo(title.gameObject, iTween.Hash("a", 0, "time", 0.3F));
            iTween.ColorTo(bg.gameObject, iTween.Hash("a", 0, "time", 0.3F));
            // Move and scale wait for the 0.3 s fade of the surrounding widgets. The prize fade
            // starts at 0.8 s, when the move ends.
            iTween.ScaleTo(prize, iTween.Hash("scale", size, "islocal", true, "time", 0.5F, "delay", 0.3F, "easetype", iTween.EaseType.easeInOutSine));
            iTween.MoveTo(prize, iTween.Hash("position", pos, "islocal", true, "time", 0.5F, "delay", 0.3F, "easetype", iTween.EaseType.easeInOutSine));
            iTween.ColorTo(prize, iTween.Hash("a", 0, "time", 0.3F, "delay", 0.8F));
            // The prize fade ends at 1.1 s, so by 1.2 s every tween is done.
            Invoke("OnOver", 1.2F);
        }
    }

    private void OnOver()
    {
        Destroy(gameObject);
        if (Over != null)
            Over();
    }
}
