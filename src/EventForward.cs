/*
 * Calls the assigned callbacks with this GameObject whenever the component is enabled or disabled.
 */
using UnityEngine;

public class EventForward : MonoBehaviour {
	public Callback<GameObject> onEnable;
	public Callback<GameObject> onDisable;

	void OnEnable()
	{
		print(onEnable != null);
		if(onEnable != null)
			onEnable(gameObject);
	}

	void OnDisable()
	{
		if(onDisable != null)
			onDisable(gameObject);
	}
	

}
