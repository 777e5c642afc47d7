using UnityEngine;

/// <summary>
/// Holds the input field and its caption, which RechargeDialog sets after instantiating the prefab.
/// </summary>
public class RechargeInput : MonoBehaviour {
	
	public UIInput input;
	public UILabel title;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
