/*
 * Flies one bullet sprite from a start point to a target over 0.15 seconds and then reports back
 * through BulletDone, so the same object can be fired again. Emission caches the transform and
 * adds a UISprite on first use. It reloads the sprite image only when the style changes, turns the
 * sprite toward the target, and starts an iTween move whose completion calls OnBulletDone.
 */
using UnityEngine;

public class Bullet : MonoBehaviour {

    public UIAtlas bulletAtlas;

    public AudioClip audioClip;

    private bool isOwn;              // 是否是己方

    private Transform mTran;
    private UISprite sprite;

    public Callback<Bullet> BulletDone;

    private int mStyle;


    public void Emission(bool owner, int style, Vector3 start, Vector3 target)
    {
        if (mTran == null)
            mTran = transform;

        isOwn = owner;

        // Both points move 10 units lower on z before use.
        start.z -= 10;
        target.z -= 10;

        // Clamps the style to 1..14, so 0 becomes 1 and 20 becomes 14, giving sprite names
        // "bullet_1" to "bullet_14".
        style = Mathf.Max(1, style);
        style = Mathf.Min(14, style);

        if (sprite == null)
        {
            sprite = gameObject.AddComponent<UISprite>();
            sprite.atlas = bulletAtlas;
        }

        // mStyle starts at 0, which the clamp never yields, so the first call always sets a sprite
        // name.
        if (mStyle != style)
        {
            sprite.spriteName = "bullet_" + style;
            sprite.MakePixelPerfect();
            mStyle = style;
        }

        mTran.localRotation = new Quaternion(0, 0, 0, 1);
        mTran.localPosition = start;
        // Vector3.Angle is unsigned (0..180), and own bullets negate it. A target straight to the
        // right gives 180, so own bullets turn -150 and others 210.
        float angle = isOwn ? -Vector3.Angle(Vector3.left, (target - start)) + 30 : Vector3.Angle(Vector3.left, (target - start)) + 30;
        mTran.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        gameObject.active = true;
        iTween.MoveTo(gameObject, iTween.Hash("position", target, "time", 0.15f, "islocal", true,
                                         "oncomplete", "OnBulletDone", "oncompletetarget", gameObject));

        if (audioClip != null)
        {
            // Reuses an existing AudioSource or adds one.
            AudioSource audio = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
            audio.PlayOneShot(audioClip, NGUITools.soundVolume);
        }
    }

    private void OnBulletDone()
    {
        if (BulletDone != null)
            BulletDone(this);
    }

    public bool IsOwn
    {
        get { return isOwn; }
    }

}
