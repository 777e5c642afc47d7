/*
 * On start, clears forms and listeners, calls DoClear on a camera, unloads unused assets.
 */
using UnityEngine;

public class Cleaner : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        WinForm.ClearAllForms();

        Messenger.RemoveListener();

        (UnityEngine.Object.FindObjectOfType(typeof(Camera)) as Camera).DoClear();
        Resources.UnloadUnusedAssets();
	}
}
