/*
 * A settings panel. Enter slides it in with TweenPosition and sets the music, sound and effect
 * checkboxes from Access.music, the NGUI sound volume and Access.effect. Exit reverses the tween
 * and runs from the close button or a click on the panel. Each checkbox handler applies its
 * setting and relabels its checkbox. The effect value is also stored in PlayerPrefs as 0 or 1.
 */
using UnityEngine;

public class SetDialog : MonoBehaviour {
	
	public UICheckbox CheckboxMusic = null;
	public UICheckbox CheckboxSound = null;
	public UICheckbox CheckboxEffect = null;
	
	public GameObject btn_shut = null;
	
	void Start () {
		btn_shut.GetComponent<MouseEventForward>().SetClick(new Callback(Exit));
	}
	
	#region 进出动画
	
	public void Enter(){
		if(!gameObject.active){
			gameObject.SetActiveRecursively(true);
		}
		GetComponentInChildren<UIDraggablePanel>().ConstraintTop(true);
		CheckboxMusic.isChecked = Access.music;
		// Sound counts as on above 0.1, which splits cleanly the 0 and 1 volumes that BtnSound
		// writes.
		CheckboxSound.isChecked = NGUITools.soundVolume > 0.1f;
		CheckboxEffect.isChecked = Access.effect;
		GetComponent<TweenPosition>().Play(true);
	}
	public void Exit(){
		GetComponent<TweenPosition>().Play(false);
	}
	#endregion
	#region 按钮事件
	
	public void BtnMusic(bool value){
		(FindObjectOfType(typeof(MusicPlayer)) as MusicPlayer).HasMusic = value;
		CheckboxMusic.GetComponentInChildren<UILabel>().text = value ? "已开启" : "已关闭";
	}
	public void BtnSound(bool value){
		NGUITools.soundVolume = value ? 1 : 0;
		CheckboxSound.GetComponentInChildren<UILabel>().text = value ? "已开启" : "已关闭";
	}
	
	public void BtnEffect(bool value){
		Access.effect = value;
		PlayerPrefs.SetInt("Effect", System.Convert.ToInt32(Access.effect));
		CheckboxEffect.GetComponentInChildren<UILabel>().text = value ? "已开启" : "已关闭";
	}
	void BtnActivity(){
		print("你点击活动了咯");
	}
	void BtnHelp(){
		print("你点击帮助了咯");
	}
	void BtnBug(){
		print("你点击BUG了咯");
	}
	
	#endregion
	void OnClick(){
		Exit();
	}
	#region 活跃性事件
	void OnEnable(){
		// Being enabled again cancels the pending 10-second self-destroy that OnDisable schedules.
		CancelInvoke("DestroySelf");
	}
	void OnDisable(){
		Invoke("DestroySelf",10);
	}
	void DestroySelf(){
		Destroy(gameObject);
	}
	#endregion
}
