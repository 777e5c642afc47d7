/*
 * Shows a sliding status bar with a wait indicator and an optional text message. Enter sets the
 * text, mode and visibility, then plays the slide-in tween, either at once or 1.5 seconds later.
 * Exit cancels any pending slide-in and plays the tween in reverse. When the reverse finishes,
 * OnEnterOrExit hides the object, so Start must run first to wire that callback. In Normal mode,
 * Update closes the bar after 30 seconds.
 */
using UnityEngine;

public class AppStatusBar : MonoBehaviour
{
    public Transform wait;
    public UILabel message;
    public TweenPosition tween;
    /// <summary>
    /// Static, so IsShow reports this value and all instances share it.
    /// </summary>
    private static bool show;

    public enum Method
    {
        Normal,
        AlwaysWait,
        WaitShow,
    }

    Method method;

    /// <summary>
    /// Seconds since the last Enter; Enter and Exit reset it to 0.
    /// </summary>
    private float timeout;

    public static WordEffect.EffectStyle DefaultEffect = WordEffect.EffectStyle.None;
    
    void Start()
    {
        tween.onFinished = OnEnterOrExit;
    }

    void Update()
    {
        if (show)
        {
            // Only Normal mode times out; the two wait modes stay up until Exit is called.
            if (method != Method.AlwaysWait && method != Method.WaitShow)
            {
                timeout += Time.deltaTime;
                if (timeout > 30)
                {
                    // Exact text match, so a login timeout is reported only for this message.
                    if (message.text == "正在登录...")
                    {
                        Client.ThrowError("登录超时！", 2);
                    }
                    Exit();
                }
            }
        }
    }

    public void RegisterEvent()
    {
        // Registration happens once; the check looks only at the Enter message type.
        if (Messenger.ContainsMessage(MessageType.AppStatusBarEnter))
        {
            return;
        }
        Messenger.AddListener<string>(MessageType.AppStatusBarEnter, Enter);
        Messenger.AddListener<string, Method>(MessageType.AppStatusBarEnter, Enter);
        Messenger.AddListener(MessageType.AppStatusBarExit, Exit);
    }

    public static bool IsShow
    {
        get
        {
            return show;
        }
    }

    public void Enter(string t)
    {
        // The single-argument form delays the slide-in and hides the text.
        Enter(t, Method.Normal, true, false);
    }
    
    public void Enter(string t, Method method)
    {
        Enter(t, method, false, false);
    }

    public void Enter(string t, Method method, bool showTxt)
    {
        Enter(t, method, false, showTxt);
    }

    public void Enter(string t, Method method, bool delay, bool showTxt)
    {
        gameObject.SetActiveRecursively(true);
        message.text = t;
        // With visible text, the icon sits left of it. For a label 200 wide, it moves to -132.
        wait.localPosition = new Vector3(showTxt ? -message.RealWidth * 0.5f - 32f : 0, 0, 0);
        message.gameObject.SetActiveRecursively(showTxt);
        tween.enabled = false;
        timeout = 0;
        this.method = method;
        show = true;

        if (delay)
        {
            // Cancelling first means repeated delayed Enter calls leave only one pending slide-in.
            CancelInvoke("PlayTween");
            Invoke("PlayTween", 1.5f);
        }
        else
        {
            PlayTween();
        }
    }

    void PlayTween()
    {
        tween.Play(true);
    }

    public void Exit()
    {
        CancelInvoke("PlayTween");
        // Reverse plays only when the object is active, so an inactive bar triggers no finish
        // callback.
        if (gameObject.active)
        {
            tween.Play(false);
        }
        this.timeout = 0;
        show = false;
    }

    void OnEnterOrExit(UITweener tp)
    {
        //End
        if (tp.direction == AnimationOrTween.Direction.Reverse)
        {
            gameObject.SetActiveRecursively(false);
            message.text = string.Empty;
        }
    }

    /// <summary>
    /// Each time the rotation tween finishes, it gets new endpoints and plays in the other
    /// direction, so the spin continues.
    /// </summary>
    void OnWaitAnim(TweenRotation tr)
    {
        //Start
        if (tr.direction == AnimationOrTween.Direction.Forward)
        {
            tr.from = new Vector3(0, 0, 359);
            tr.to = new Vector3(0, 0, 179);
            tr.Play(false);
        }
        else
        {
            tr.from = Vector3.zero;
            tr.to = new Vector3(0, 0, 179);
            tr.Play(true);
        }
    }
}
