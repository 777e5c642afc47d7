/*
 * Runs a pre-battle dialogue: Begin loads the boss portrait, splits the level's plot text on '|',
 * fades the panel in and shows the first line. Each click shows the next line and brightens the
 * speaker's portrait; past the last line it fades out. When the fade-out ends, the parent gets
 * ViewResult and the object is destroyed.
 */
using UnityEngine;
using System;

/// <summary>
/// 战斗前剧情对白
/// </summary>
public class BattlePlot : MonoBehaviour {

	public UITexture roleMe;//我的立绘
	public UITexture roleBoss;//BOSS立绘
	public UISprite labelBg;
	public UILabel text;
	
	private string[] texts;
	private int curIdx;
	private Color dark = new Color(0.25f,0.25f,0.25f);
	
	void Start(){
		//黑幕出现的时候,对话出现
		GetComponent<TweenAlpha>().onFinished = OnTweenOver;
	}
	
	void OnClick(){
		if (texts==null || curIdx>=texts.Length)
		{//本对白完毕
			Exit();
		}else{
			//刷新对白文字 文本框大小
			text.text = texts[curIdx];
			// For example, a relativeSize.y of 2 gives a background height of 68.
			labelBg.cachedTransform.localScale = new Vector3(400,text.relativeSize.y*24+20);//高度是24倍+20
			//如果是我讲话,我的立绘亮
			if(texts[curIdx].StartsWith("我：")){
				roleMe.color = Color.white;
				roleBoss.color = dark;
			}else{
				roleMe.color = dark;
				roleBoss.color = Color.white;
			}
		}
		// This also advances after the last line, so any later click takes the Exit branch again.
		curIdx++;
	}
	
	public void Begin(int mainLevel){
		curIdx = 0;
		roleBoss.mainTexture = Resources.Load("Plot/level_"+mainLevel) as Texture;
		roleBoss.MakePixelPerfect();//迁就像素 以免变形
		texts = GameData.GetMainLevel(mainLevel).plot.Split('|');//一个对白内的所有台词
		GetComponent<TweenAlpha>().Play(true);//开始渐变
		OnClick();//开始第一个对白
	}
	
	void Exit() {
		GetComponent<TweenAlpha>().Play(false);//渐变消失
	}
	
	//对白渐变效果完成后,通知父节点并销毁
	void OnTweenOver(UITweener tw){
		if (tw.direction == AnimationOrTween.Direction.Reverse) {
			transform.parent.SendMessage("ViewResult");
			Destroy(gameObject);
		} else {
			//turn on the collider for future clicks
			GetComponent<BoxCollider>().enabled = true;					
		}
	}
}
