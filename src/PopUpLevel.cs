/*
 * Shows a level-up popup and applies the level-up to the player. On start it writes the gains to
 * Access.user: level +1 up to GameData.MaxLevel, plus life and copper. A coroutine then reveals
 * the gains, counts the life number up, and slides the attribute block left to make room for an
 * optional copper reward and an optional prop reward. Players marked fastUser who reach level 5
 * are asked for a new password, which OnChangePwd sends. The over flag is set only when the
 * sequence ends, and only then does OnClick fade the popup, call OnOver and destroy it.
 */
using UnityEngine;
using System.Collections;

public class PopUpLevel : MonoBehaviour
{
    public GameObject effectPrrafeb;
    public GameObject frameParticlePrefab;	//边框特效
    public UIFont number;
    public GameObject anim;
    public UILabel oldLv;
    public UILabel oldLife;
    public UILabel addLv;
    public UILabel addLife;
    public Transform attribPnt;	//属性点
    /// <summary>
    /// Called from OnClick once the popup starts closing.
    /// </summary>
    public Callback OnOver;

    private UILabel copper;	//铜币
    /// <summary>
    /// OnClick does nothing until this is true, so the popup cannot be closed while the sequence is
    /// still playing.
    /// </summary>
    private bool over;	//是否升级完毕

    IEnumerator Start()
    {
        // The old values are saved before Access.user changes, so the labels can show the before
        // value next to the gain.
        uint level = Access.user.level;
        int life = Access.user.life;
        over = false;
        // The level goes up by one and is then capped. At the maximum level the stored level stays
        // the same, but the label still shows "+1".
        Access.user.level++;
        if (Access.user.level > GameData.MaxLevel)
        {
            Access.user.level = GameData.MaxLevel;
        }
        Access.user.life += Access.battle.levelLife;
        Access.user.copper += Access.battle.levelCopper;

		//等级，血魂
        oldLv.text = "等级:" + level;
        oldLife.text = "血魂:" + life;
        addLv.text = "+1";
        addLife.text = "+" + Access.battle.levelLife;

		//初始隐藏
        addLv.gameObject.active = false;
        addLife.gameObject.active = false;

		//5级判断
		if(Access.user.level == 5){
			if(GameData.User.fastUser == 1){
        		SystemMessage.verify = true;
				// If the first field is empty, the callback returns and the box stays open. A
				// password under 6 characters or a confirmation that does not match shows a tip
				// and also leaves the box open. Only valid input is hashed, sent and closes the
				// box. Any other button just closes it.
				Messenger.Broadcast<string,string,Callback<string,string,string[]>>(MessageType.SystemBoxEnter,"为了保证您的账号安全，请您更改密码","确定|取消,,[*][16b]密码|[*][16b]确认密码",delegate(string input, string select, string[] inputs) {
					if(input=="确定" && inputs.Length>1){
						if(inputs[0].Length == 0){
							return;
						} else if(inputs[0].Length < 6) {
							Messenger.Broadcast<string>(MessageType.TipTool,"[FFA600]密码至少6个字符！[-]");
						}else if(inputs[0] != inputs[1]){
							Messenger.Broadcast<string>(MessageType.TipTool,"[FFA600]两次输入的新密码不一致！[-]");
						}else{
							//修改密码
							StartCoroutine(OnChangePwd(MD5Provider.GetMD5(inputs[0],true)));
							Messenger.Broadcast(MessageType.SystemBoxExit);
						}
					}else{
						Messenger.Broadcast(MessageType.SystemBoxExit);
					}
				});
			}
		}
        yield return new WaitForSeconds(1f);
        float width = 0f;
        addLv.gameObject.active = true;
        // The width is measured on the new level text, and the label is then set to that text.
        // This places "+1" 12 units to the right of the final string.
        width = oldLv.GetStrWidth("等级:" + Access.user.level);
        addLv.cachedTransform.localPosition = oldLv.cachedTransform.localPosition + new Vector3(width + 12, 0, 0);
        GameObject go = Instantiate(effectPrrafeb) as GameObject;
        go.transform.parent = attribPnt;
        go.transform.localPosition = new Vector3(-10, addLv.cachedTransform.localPosition.y, 0);
        oldLv.text = "等级:" + Access.user.level;

        addLife.gameObject.active = true;
        width = oldLife.GetStrWidth("血魂:" + Access.user.life);
        addLife.cachedTransform.localPosition = oldLife.cachedTransform.localPosition + new Vector3(width + 12, 0, 0);
        go = Instantiate(effectPrrafeb) as GameObject;
        go.transform.parent = attribPnt;
        go.transform.localPosition = new Vector3(-10, addLife.cachedTransform.localPosition.y, 0);
        // The life label counts from the old value to the new one through OnLifeTween, which
        // iTween calls by name on this object.
        iTween.ValueTo(oldLife.gameObject, iTween.Hash("from", (float)life, "to", (float)Access.user.life, "delay", 0.1f, "time", 0.3f, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "OnLifeTween", "onupdatetarget", gameObject));

        // This 0.4s wait covers the tween's 0.1s delay plus its 0.3s run.
        yield return new WaitForSeconds(0.4f);

        // Each reward adds a 90-unit slot to this width, and the block moves to -width/2 so the
        // whole row stays centred.
        width = NGUIMath.CalculateRelativeWidgetBounds(attribPnt).size.x;
        GameObject temp;

		if(Access.battle.levelCopper > 0) { //有铜币奖励
			width += 90f;
			iTween.MoveTo(attribPnt.gameObject, iTween.Hash("x", -width * 0.5f, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeInOutSine));
			yield return new WaitForSeconds(0.32f);

			temp = new GameObject("prize_copper");
			temp.transform.parent = transform;
			temp.transform.localScale = Vector3.one;

			UISprite sp = NGUITools.AddSprite(temp, number.atlas, "reward_0");
			sp.cachedTransform.localScale = new Vector3(70, 70, 1);

			copper = NGUITools.AddWidget<UILabel>(temp, string.Empty);
			copper.font = number;
			copper.cachedTransform.localPosition = new Vector3(0, -50f, 0);
			copper.MakePixelPerfect();

			// The reward sits at the right end minus half a slot. For example, a block 200 units
			// wide becomes 290, the block moves to -145 and the copper icon goes to 100.
			temp.transform.localPosition = new Vector3(width * 0.5f - 45f, attribPnt.localPosition.y, 0);

			iTween.ValueTo(temp, iTween.Hash("from", 0f, "to", (float)Access.battle.levelCopper, "delay", 0.1f, "time", 0.5f, "easetype", iTween.EaseType.easeInOutSine,
			                                 "onupdate", "OnCopperTween", "onupdatetarget", gameObject));
			if(Access.effect) {
				NGUITools.AddChild(temp, frameParticlePrefab, string.Empty).GetComponent<FrameParticle>().Play(Vector3.zero, NGUIMath.CalculateRelativeWidgetBounds(temp.transform, sp.cachedTransform).size, new Color(1f, 1f, 0.375f), 0.5f, true);
			}

			yield return new WaitForSeconds(0.3f);
		}

        if (Access.battle.levelPrizeSN > 0)
        {
            width += 90f;
            iTween.MoveTo(attribPnt.gameObject, iTween.Hash("x", -width * 0.5f, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeInOutSine));
			// When both rewards are shown, the copper icon moves one slot (90 units) to the left
			// of the prop, which takes the new right-hand slot.
			if(copper != null) {
				iTween.MoveTo(copper.cachedTransform.parent.gameObject, iTween.Hash("x", width * 0.5f - 135f, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeInOutSine));
			}
            yield return new WaitForSeconds(0.32f);

            temp = new GameObject("prize_props");
            temp.transform.parent = transform;
            temp.transform.localScale = Vector3.one;

            UITexture utx = NGUITools.AddWidget<UITexture>(temp, string.Empty);
            utx.material = new Material(Shader.Find("Unlit/Transparent Colored"));
            utx.mainTexture = GameData.LoadPropsWithFrame(Access.battle.levelPrizeSN, true);
            utx.cachedTransform.localScale = new Vector3(70, 70, 1);

            UILabel lab = NGUITools.AddWidget<UILabel>(temp, string.Empty);
            lab.font = number;
            lab.cachedTransform.localPosition = new Vector3(0, -50f, 0);
            lab.text = "×" + Access.battle.levelPrizeNum;
            lab.MakePixelPerfect();

            temp.transform.localPosition = new Vector3(width * 0.5f - 45f, attribPnt.localPosition.y, 0);
            if (Access.effect)
            {
                NGUITools.AddChild(temp, frameParticlePrefab, string.Empty).GetComponent<FrameParticle>().Play(Vector3.zero, NGUIMath.CalculateRelativeWidgetBounds(temp.transform, utx.cachedTransform).size, new Color(1f, 1f, 0.375f), 0.5f, true);
            }
            GameData.Props props = GameData.GetProps(Access.battle.levelPrizeSN);
            // ClickPrize splits this text on '|' into the tip's title and body.
            string intro = props.name + "|效果:" + props.intro;
            NGUITools.AddWidgetCollider(temp).center = new Vector3(0, 0, -10);
            temp.AddComponent<MouseEventForward>().SetClick(ClickPrize, intro);
            yield return new WaitForSeconds(0.3f);
        }

        if (anim != null)
        {
            Destroy(anim);
        }
        over = true;
    }
    /// <summary>
    /// Sets Access.optionFlag to 0, then checks it every 0.1s for up to about 30 seconds. A
    /// positive value counts as success.
    /// </summary>
    IEnumerator OnChangePwd(string newPwd=""){
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter,"正在更新用户信息...");
		float timeout = 0;
		Access.optionFlag = 0;
		Client.ChangeUserName(Access.user.userAvatar,string.Empty,newPwd);
		while(Access.optionFlag==0){
			timeout += 0.1f;
			if(timeout>30){//请求超时
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		// On success the hash is stored in memory and in PlayerPrefs. fastUser is cleared by
		// reading GameData.User, changing the copy and assigning it back.
		if(Access.optionFlag>0 && !string.IsNullOrEmpty(newPwd)){//修改成功
			Access.password = newPwd;
			PlayerPrefs.SetString("Password",Access.password);
			if(GameData.User.fastUser == 1){
				GameData.UserData user = GameData.User;
				user.fastUser = 0;
				GameData.User = user;
			}
			Messenger.Broadcast<string>(MessageType.TipTool,"密码修改成功！");
		}
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }



    void OnClick()
    {
        if (over)
        {
            // over is cleared first, so clicks during the 0.3s fade do nothing.
            over = false;
            UIWidget[] ws = GetComponentsInChildren<UIWidget>();
            foreach (UIWidget w in ws)
            {
                iTween.ColorTo(w.gameObject, iTween.Hash("a", 0, "time", 0.3f));
            }
            if (OnOver != null)
            {
                OnOver();
            }
            // The destroy delay matches the fade time, so the fade can finish before the popup is
            // removed.
            Destroy(gameObject, 0.3f);
        }
    }

    void OnLifeTween(float val)
    {
        // Rounding up means the first step past the old value already shows a higher number, and
        // the last step shows exactly the target.
        oldLife.text = "血魂:" + Mathf.CeilToInt(val).ToString();
    }

    void OnCopperTween(float val)
    {
        // The label only exists when a copper reward was built, and this tween is started only in
        // that branch.
        copper.text = "+" + Mathf.CeilToInt(val);
    }

    void ClickPrize(MouseEventForward mef)
    {
        string[] param = mef.Param.ToString().Split('|');
        Messenger.Broadcast<string, string>(MessageType.TipTool, param[0], param[1]);
    }
    void OnDisable()
    {
        // Disabling the popup destroys it, so it cannot be shown again.
        Destroy(gameObject);
    }
}
