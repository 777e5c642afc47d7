/*
 * Reveals a subtitle image from left to right. Enter scales it up over 3 seconds, and CompleteAnim
 * then lets Update widen section.uvRect by half a unit per second until it is full, about 2
 * seconds. Exit then waits 1 second and shrinks it. DisppoeSubtitle then invokes the callback
 * given to Enter and destroys the object.
 */
using UnityEngine;

public class Subtitle : MonoBehaviour {
	
	public UITexture section;
	
	Callback mCallback = null;
	
	bool show = false;
	float length = 0;
	
	void Start () {
		section.uvRect = new Rect(0,0,0,1);
	}
	
	public void Enter(Callback callback){
		mCallback = callback;
		iTween.ScaleTo(gameObject,iTween.Hash(
				"scale",new Vector3(1,1,1),
				"time",3f,
				"easetype",iTween.EaseType.easeOutElastic,
				"oncomplete","CompleteAnim",
				"oncompletetarget",gameObject
				));
	}
	public void Exit(){
		iTween.ScaleTo(gameObject,iTween.Hash(
				"scale",new Vector3(0,0,1),
				"delay",1f,
				"time",3f,
				"easetype",iTween.EaseType.easeInElastic,
				"oncomplete","DisppoeSubtitle",
				"oncompletetarget",gameObject
				));
	}
	void CompleteAnim(){
		length = 0;
		show = true;
	}
	void DisppoeSubtitle(){
		mCallback.Invoke();
		Destroy(gameObject);
	}
	void Update () {
		if(!show) return;
		if(length<1){
			length += Time.deltaTime*0.5f;
		}else{
			length = 1;
			show = false;
			Exit();
		}
		section.uvRect = new Rect(0,0,length,1);
	}
}
