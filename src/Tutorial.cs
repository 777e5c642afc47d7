// Plays new-player tutorial steps, one per target, advancing GameData.User.tutorial.
using System.Collections;
using UnityEngine;

public static class Tutorial
{
    /// <summary>
    /// Name of the object a pointing step puts on its target; clicking it completes the step.
    /// </summary>
    public const string PointerName = "TutorialPointer";

    /// <summary>
    /// Plays one step per target, in order. Each step shows the text of tutoriallv2 node
    /// "GetOutline(),step" and waits for a click, then raises GameData.User.tutorial by one (saved).
    /// A target without a parent is an NPC from GameData.GetTutorialNpc: it is put under go at the
    /// node's NPCPos and clicking it ends the step. Any other target gets a pointer child
    /// (PointerName); clicking the pointer ends the step and then passes the click on to the target,
    /// so its own handler runs with the step already advanced (BattleResult blocks it until then).
    /// </summary>
    public static IEnumerator PlayTutorial(GameObject go, params Transform[] targets)
    {
        foreach (Transform target in targets)
        {
            if (target == null)
                continue;
            GameData.UserData user = GameData.User;
            GameData.TutorialNode node = GameData.GetTutorialNode(GameData.GetOutline(), user.tutorial);

            bool isNpc = target.parent == null;
            GameObject hint;
            if (isNpc)
            {
                hint = target.gameObject;
                target.parent = go.transform;
                target.localPosition = node.NPCPos;
                target.localScale = Vector3.one;
            }
            else
            {
                hint = NGUITools.AddChild(target.gameObject, PointerName);
            }
            UILabel label = NGUITools.AddWidget<UILabel>(hint);
            label.text = node.desc;
            hint.AddComponent<BoxCollider>();

            bool clicked = false;
            hint.AddComponent<MouseEventForward>().SetClick(delegate { clicked = true; });
            while (!clicked)
                yield return null;

            user = GameData.User;
            user.tutorial++;
            GameData.User = user;

            Object.Destroy(hint);
            if (!isNpc)
                target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
    }
}
