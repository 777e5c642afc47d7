/*
 * Shows queued server announcements as a scrolling marquee. Enter fades the panel in only when it
 * is hidden and messages wait. The end of that fade and of each scroll both land in
 * StartScrollContent, which scrolls the next message or fades out once the queue is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ServerMessage : MonoBehaviour
{
    public Transform win;	//喇叭图片
    public UILabel messge;
    /// <summary>
    /// Static and shared by every instance; only StartScrollContent dequeues.
    /// </summary>
    public static Queue<S_ServerMessage> serverMsg = new Queue<S_ServerMessage>();
    // Use this for initialization
    void Start()
    {
        GetComponent<TweenAlpha>().onFinished = StartScrollContent;
    }
    public void Enter()
    {
        if (gameObject.active)
        {
            return;
        }
        if (serverMsg.Count <= 0)
        {
            return;
        }
        gameObject.SetActiveRecursively(true);
        messge.gameObject.SetActiveRecursively(false);
        GetComponent<TweenAlpha>().Play(true);
    }
    void StartScrollContent(UITweener t)
    {
        // Reverse direction means the fade-out just finished.
        if (t.direction == AnimationOrTween.Direction.Reverse)
        {
            gameObject.SetActiveRecursively(false);
            messge.text = string.Empty;
            messge.GetComponent<TweenPosition>().Reset();
        }
        else
        {
            if (serverMsg.Count > 0)
            {
                messge.text = serverMsg.Dequeue().content;
                TweenPosition tp = messge.GetComponent<TweenPosition>();
                tp.Reset();
                tp.from = new Vector3(480, 0, -0.25f);
                // The label starts right of view at x 480 and ends past the left edge by its own
                // width plus 480. A 200-wide label scrolls to -680.
                tp.to = new Vector3(-(messge.RealWidth + 480), 0, -0.25f);
                tp.onFinished = StartScrollContent;
                if (!messge.gameObject.active)
                {
                    messge.gameObject.SetActiveRecursively(true);
                }
                tp.Play(true);
            }
            else
            {
                GetComponent<TweenAlpha>().Play(false);
            }
        }
    }
}
