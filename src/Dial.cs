/*
 * Runs a lottery wheel dialog whose pointer spins up and then eases onto the slot in
 * Access.playResult.index. StartLottery starts OnPlay, which sends the request and sets spinning
 * once Access.optionFlag reports success. Update then drives the rotation and hands off to
 * RotateOver, which gives the button back and announces the prize. The close button does nothing
 * while waiting or spinning is set.
 */
using UnityEngine;
using System.Collections;

public class Dial : MonoBehaviour
{
    public GameObject btn_start;

    public GameObject pointer;

    public GameObject btn_shut;

    public UILabel desc;

    public UILabel surplusCount;

    /// <summary>
    /// These are the degrees per slot and the angle of slot zero, and Update uses them to compute
    /// where to stop.
    /// </summary>
    private float spacing = 45f;
    private float initAngle = 25f;

    private Transform pointTrans;
    private bool spinning;
    private bool waiting = false;

    private float totalAngle;
    private float angle;


    private float speed;
    private float topSpeed;

    void Start()
    {
        btn_shut.GetComponent<MouseEventForward>().SetClick(OnClick);
        btn_start.GetComponent<MouseEventForward>().SetClick(StartLottery);
        gameObject.GetComponent<TweenPosition>().Play(true);
        surplusCount.text = Access.coldTime.surplusDialCount + "";
        pointer.SetActiveRecursively(false);
    }

    void StartLottery()
    {
        // waiting is true while the server reply is awaited, and spinning is true while the pointer
        // spins.
        if (waiting && spinning) return;
        if (Access.coldTime.surplusDialCount > 0)
        {
            btn_start.GetComponent<BoxCollider>().enabled = false;
            StartCoroutine(OnPlay());
        }
    }

    IEnumerator OnPlay()
    {
        waiting = true;
        float timeout = 0f;
        // The flag is cleared before the request, so a nonzero value can only come from the reply.
        // A positive value starts the spin, and a negative one returns the button.
        Access.optionFlag = 0;
        Client.PlayDial();
        while (Access.optionFlag == 0)
        {
            // The counter counts by the poll step, so the limit of 30 means about 300 waits of 0.1
            // seconds.
            timeout += 0.1f;
            if (timeout > 30f)
            {
                waiting = false;
                btn_start.GetComponent<BoxCollider>().enabled = true;
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            totalAngle = 0;
            angle = 0;
            speed = 0;
            topSpeed = 0;
            surplusCount.text = Access.coldTime.surplusDialCount + "";
            btn_start.SetActiveRecursively(false);
            pointer.SetActiveRecursively(true);
            spinning = true;
        }
        else
        {
            btn_start.GetComponent<BoxCollider>().enabled = true;
        }
        waiting = false;

    }

    void OnClick()
    {
        if (!waiting && !spinning)
        {
            gameObject.GetComponent<TweenPosition>().Play(false);
            Destroy(gameObject, 0.3f);
        }
    }

    void RotateOver()
    {
        btn_start.SetActiveRecursively(true);
        btn_start.GetComponent<BoxCollider>().enabled = true;
        Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]恭喜你抽到了" + Access.playResult.desc + "[-]");
        (FindObjectOfType(typeof(MainUserInfo)) as MainUserInfo).UpdateUserInfo();
    }

    void Update()
    {
        if (!spinning) return;
        // Clamping the step to 0.04 seconds keeps a long frame from jumping the pointer far ahead.
        float deltaTime = Mathf.Clamp(Time.deltaTime, 0, 0.04f);
        if (totalAngle <= 0)
        {
            if (speed < 1000)
            {
                speed += 250 * deltaTime;
            }
            else
            {
                // For index 2 this gives 2*45+25+1800 = 1915, plus an integer from -10 to 9, minus
                // the current angle, which is five full turns past the slot. The pointer does not
                // move this frame.
                totalAngle = angle = Access.playResult.index * spacing + initAngle + 1800 + UnityEngine.Random.Range(-10, 10) - PointTrans.localEulerAngles.z;
                topSpeed = speed;
                return;
            }
        }
        else
        {
            if (angle > 1)
            {
                // At half the angle left, speed is about 0.57 of top speed. The same
                // speed*deltaTime is taken off angle and added to the pointer, so it stops within
                // a degree of the target.
                speed = topSpeed * Mathf.Pow(angle / totalAngle, 0.8f);
                angle -= speed * deltaTime;
            }
            else
            {
                spinning = false;
                Invoke("RotateOver", 0.1f);
            }
        }
        PointTrans.localEulerAngles = PointTrans.localEulerAngles + new Vector3(0, 0, speed * deltaTime);
    }


    private Transform PointTrans
    {
        get
        {
            if (pointTrans == null)
                pointTrans = pointer.transform;
            return pointTrans;
        }
    }
}
