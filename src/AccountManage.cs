/*
 * Builds and drives an account panel: it shows the current account, server and a scrollable avatar
 * picker, and routes button clicks to password, account, registration and server-switch flows.
 * Avatar icons are composed at startup by blending each decoration texture under a shared
 * background and packing the results into one atlas material, which OnDestroy releases. Dialogs
 * are opened through Messenger broadcasts whose callbacks validate input and hash passwords before
 * calling Client. The account and register flows keep the chosen credentials in acc and pwd until
 * the Login message arrives, and the panel destroys itself 30 seconds after being hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AccountManage : MonoBehaviour
{
	public UILabel userName;
	public UISprite userIcon;
	public UILabel serverName;
	public MouseEventForward btnClose;
	public MouseEventForward btnChangeAcc;
	public MouseEventForward btnChangePwd;
	public MouseEventForward btnChangeSvr;
	public MouseEventForward btnNewAcc;
	public UIDraggablePanel avatarPanel;
	public UIGrid avatarGrid;
	
	/// <summary>
	/// Holds the packed avatar atlas; created in LoadAvatars and destroyed together with its
	/// texture in OnDestroy.
	/// </summary>
	Material mergeMat;
	/// <summary>
	/// Account and hashed password chosen in the change-account or register dialog, held until
	/// OnLoginSuccess stores and uses them.
	/// </summary>
	string acc;
	string pwd;

	void Awake()
	{
		btnClose.SetClick(ClickClose);
		btnChangeAcc.SetClick(ClickChangeAccount);
		btnChangePwd.SetClick(ClickChangePassword);
		btnChangeSvr.SetClick(ClickChangeServer);
		btnNewAcc.SetClick(ClickNewAccount);
	}

	void Start()
	{
		userName.text = Access.user.account;
		serverName.text = GameData.GetServerName(Access.user.serverSN);
		LoadAvatars();
		// Under either SDK the account-switch and register buttons are removed and the password
		// button is re-skinned; in the FL case ClickChangePassword then opens the SDK account
		// system instead of a dialog.
		if (SDKComponent.HasFLSDK)
		{
			Destroy(btnChangeAcc.gameObject);
			Destroy(btnNewAcc.gameObject);
			btnChangePwd.GetComponentInChildren<UISprite>().spriteName = "btn_acc";
		}
		else if (SDKComponent.HasDKSDK)
		{
			Destroy(btnChangeAcc.gameObject);
			Destroy(btnNewAcc.gameObject);
			btnChangePwd.GetComponentInChildren<UISprite>().spriteName = "btn_acc";
		}
	}

	public void Enter()
	{
		gameObject.SetActiveRecursively(true);
	}

	public void Exit()
	{
		ClickClose();
	}

	void LoadAvatars()
	{
		Object[] list = Resources.LoadAll("Avatar");
		Color[] bgPixels = (System.Array.Find(list, obj=>obj.name=="avatar_bg") as Texture2D).GetPixels();
		List<Texture2D> decors = new List<Texture2D>();
		foreach (Object obj in list)
		{
			// The background and avatar_0 are excluded, so only the other avatar_ textures become
			// icons.
			if (obj.name.StartsWith("avatar_") && obj.name!="avatar_0" && obj.name!="avatar_bg")
			{
				Texture2D tex = obj as Texture2D;
				Color[] decorPixels = tex.GetPixels();
				// Cloned so each icon starts from an untouched copy of the background.
				Color[] mergePixels = bgPixels.Clone() as Color[];

				for (int y=0; y<76; ++y)
				{
					for (int x=0; x<76; ++x)
					{
						// The 72x72 decoration sits inside a 2-pixel border of the 76x76
						// background, and border pixels keep the background. For x=2, y=2 mergeIdx
						// is 154 and the decoration index is 0; for x=73, y=73 they are 5621 and
						// 5183, the last of 72*72 pixels.
						if (x<2||x>73||y<2||y>73) continue;
						int mergeIdx = y*76+x;
						Color color = decorPixels[(y-2)*72+(x-2)];
						Color mergeColor = mergePixels[mergeIdx];
						// Equivalent to bg*bg.a + decor*(1-bg.a): opaque background pixels win and
						// transparent ones let the decoration through, so a background alpha of
						// 0.25 keeps a quarter of the background colour.
						mergePixels[mergeIdx] = new Color((mergeColor.r-color.r)*mergeColor.a+color.r,(mergeColor.g-color.g)*mergeColor.a+color.g,
							(mergeColor.b-color.b)*mergeColor.a+color.b,(mergeColor.a-color.a)*mergeColor.a+color.a);
					}
				}

				Texture2D tex2D = new Texture2D(76, 76, TextureFormat.RGBA32, false);
				tex2D.name = obj.name;
				tex2D.SetPixels(mergePixels);
				decors.Add(tex2D);
			}
		}

		// The source assets are released once their pixels have been copied.
		System.Array.ForEach(list, obj=>Resources.UnloadAsset(obj));
		
		Texture2D mergeTex = new Texture2D(1024, 1024, TextureFormat.RGB24, false);
		// Packs into at most 1024x1024 with 1 pixel of padding; rects[i] is the UV rectangle of
		// decors[i], which the loop below relies on to pair ids with regions.
		Rect[] rects = mergeTex.PackTextures(decors.ToArray(), 1);
		
		mergeTex.wrapMode = TextureWrapMode.Clamp;
		mergeTex.filterMode = FilterMode.Trilinear;
		mergeTex.anisoLevel = 4;
		mergeMat = new Material(Shader.Find("Unlit/Transparent Colored"));
		mergeMat.mainTexture = mergeTex;

		for (int i=0; i<rects.Length; ++i)
		{
			// A texture named avatar_7 gives id 7 and a child named avatar_007, so for ids below
			// 1000 name order matches numeric order.
			int id = int.Parse(decors[i].name.Replace("avatar_", string.Empty));
			GameObject icon = NGUITools.AddChild(avatarPanel.gameObject, "avatar_" + id.ToString("d3"));
			UITexture bg = icon.AddComponent<UITexture>();
			bg.material = mergeMat;
			bg.uvRect = rects[i];
			bg.MakePixelPerfect();
			UIButton bt = icon.AddComponent<UIButton>();
			bt.tweenTarget = icon;
			bt.defaultColor = bt.hover = Color.white;
			bt.duration = 0.05f;
			UIButtonScale bts = icon.AddComponent<UIButtonScale>();
			bts.tweenTarget = bg.cachedTransform;
			bts.hover = Vector3.one;
			bts.pressed = new Vector3(0.95f, 0.95f, 1f);
			bts.duration = 0.05f;
			NGUITools.AddWidgetCollider(icon);
			// The id travels as the click parameter and is read back in ClickAvatar.
			icon.AddComponent<MouseEventForward>().SetClick(ClickAvatar, id);
			icon.AddComponent<UIDragPanelContents>().draggablePanel = avatarPanel;
			bg.color = Color.white;
		}
		
		// The per-icon textures are no longer needed once their pixels are in the atlas.
		decors.ForEach(obj=>Destroy(obj));
		decors.Clear();
		decors = null;
		
		avatarGrid.Reposition();
		avatarPanel.ConstraintLeft(true);
	}

	/// <summary>
	/// Clicking the current avatar does nothing; otherwise the change is sent with an empty name
	/// and password, which OnChangeInfo treats as unchanged.
	/// </summary>
	void ClickAvatar(MouseEventForward mef)
	{
		int id = (int)mef.Param;
		if (id==Access.user.userAvatar) return;
		StartCoroutine(OnChangeInfo(id));
	}
	
	void ClickChangePassword()
	{
		if (SDKComponent.HasFLSDK)
		{
			SDKComponent.AccountSys();
			return;
		}
		else if (SDKComponent.HasPlatform)
		{
			SDKComponent.EnterPlatform();
			return;
		}
		
		SystemMessage.verify = true;
		// Users with fastUser 1 are asked only for the new password; everyone else must first
		// match the stored hash of the old one.
		if (GameData.User.fastUser==1)
		{
			Messenger.Broadcast<string,string,Callback<string,string,string[]>>(MessageType.SystemBoxEnter, "更改密码", "确定|取消,,[*][16b]新密码|[*][16b]确认新密码",
				(input, select, inputs) => {
					if (input == "确定" && inputs.Length>1)
					{
						// An empty new password returns without closing the dialog.
						if (inputs[0].Length==0) return;
						if (inputs[0].Length<6)
							Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]密码至少6个字符！[-]");
						else if (inputs[0] != inputs[1])
							Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]两次输入的新密码不一致！[-]");
						else
						{
							// Only the hash is sent, and the avatar passed is the current one, so
							// no avatar change is applied.
							StartCoroutine(OnChangeInfo(Access.user.userAvatar, string.Empty, MD5Provider.GetMD5(inputs[0], true)));
							Messenger.Broadcast(MessageType.SystemBoxExit);
						}
					}
					else Messenger.Broadcast(MessageType.SystemBoxExit);
				});
		}
		else Messenger.Broadcast<string,string,Callback<string,string,string[]>>(MessageType.SystemBoxEnter, "更改密码", "确定|取消,,[*][16b]旧密码|[*][16b]新密码|[*][16b]确认新密码",
			(input, select, inputs) => {
				if (input == "确定" && inputs.Length>2)
				{
					// Comparison is between hashes, since Access.password holds the hashed form.
					if (MD5Provider.GetMD5(inputs[0], true)!=Access.password)
						Messenger.Broadcast<string>(MessageType.TipTool, "[FF0000]旧密码输入不正确！[-]");
					else
					{
						if (inputs[1].Length==0) return;
						if (inputs[1].Length<6)
							Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]密码至少6个字符！[-]");
						else if (inputs[1] != inputs[2])
							Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]两次输入的新密码不一致！[-]");
						else
						{
							StartCoroutine(OnChangeInfo(Access.user.userAvatar, string.Empty, MD5Provider.GetMD5(inputs[1], true)));
							Messenger.Broadcast(MessageType.SystemBoxExit);
						}
					}
				}
				else Messenger.Broadcast(MessageType.SystemBoxExit);
			});
	}

	void ClickChangeName()
	{
		if (SDKComponent.Has91SDK)
		{
			SDKComponent.EnterPlatform();
			return;
		}
		Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "此功能尚未开放！");
	}

	/// <summary>
	/// Sends the change, then polls Access.optionFlag. The flag is reset to 0 first, so any nonzero
	/// value set in response ends the wait, and only a positive value applies the changes locally.
	/// Each pass adds 0.1 to timeout, so polling stops after about 300 passes, roughly 30 seconds.
	/// </summary>
	IEnumerator OnChangeInfo(int avatar, string newName="", string newPwd="")
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "正在更新用户信息...");
		float timeout = 0;
		Access.optionFlag = 0;
		Client.ChangeUserName(avatar, newName, newPwd);
		while (Access.optionFlag==0)
		{
			timeout += 0.1f;
			if (timeout > 30f)
				yield break;
			yield return new WaitForSeconds(0.1f);
		}

		if (Access.optionFlag>0)
		{
			// Local state changes only for the avatar if it differs, and for the name or password
			// if one was supplied, each with its own tip.
			if (Access.user.userAvatar != avatar)
			{
				Access.user.userAvatar = avatar;
				GameData.WriteTexture(userIcon, GameData.LoadUserIcon(Access.user.userAvatar, Access.user.vip, false, false), true);
				Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]修改头像成功");
			}
			if (!string.IsNullOrEmpty(newName))
			{
				// The shown name is taken from Access.nickName rather than from newName.
				Access.user.account = Access.nickName;
				userName.text = Access.user.account;
				MainUserInfo userInfo = FindObjectOfType(typeof(MainUserInfo)) as MainUserInfo;
				if (userInfo!=null) userInfo.userName.text = Access.user.account;
				Messenger.Broadcast<string>(MessageType.TipTool, "用户昵称修改成功！");
			}
			if (!string.IsNullOrEmpty(newPwd))
			{
				// The new hash is persisted so the next automatic login uses it, and a fast user
				// becomes a regular user once a password is set.
				Access.password = newPwd;
				PlayerPrefs.SetString("Password", Access.password);
				if (GameData.User.fastUser==1)
				{
					// GameData.User is read, changed and assigned back as a whole.
					GameData.UserData user = GameData.User;
					user.fastUser = 0;
					GameData.User = user;
				}
				Messenger.Broadcast<string>(MessageType.TipTool, "用户密码修改成功！");
			}
		}

		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	void ClickChangeAccount()
	{
		if (SDKComponent.HasFLSDK)
		{
			SDKComponent.AccountSys();
			return;
		}
		else if (SDKComponent.HasUCSDK || SDKComponent.HasDJSDK)
		{
			SDKComponent.Login(0, true);
			return;
		}
		else if (SDKComponent.Has91SDK)
		{
			SDKComponent.EnterPlatform();
			return;
		}

		SystemMessage.verify = true;
		Messenger.Broadcast<string,string,Callback<string,string,string[]>>(MessageType.SystemBoxEnter, "更换账号", "确定|取消,,[14b]账号|[*][16b]密码",
			(input, select, inputs) => {
				if (input == "确定" && inputs.Length>1)
				{
					if (inputs[0].Length==0 || inputs[1].Length==0) return;
					if (inputs[0].Length<2)
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]账号至少2个字符！[-]");
					else if (inputs[1].Length<6)
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]密码至少6个字符！[-]");
					else if (inputs[0] == Access.account)
						Messenger.Broadcast(MessageType.SystemBoxExit);
					else
					{
						// Kept for OnLoginSuccess; this login goes to server 0.
						acc = inputs[0];
						pwd = MD5Provider.GetMD5(inputs[1], true);
						Client.Login(acc, pwd, 0, 0, string.Empty, string.Empty);
						Messenger.Broadcast(MessageType.SystemBoxExit);
					}
				}
				else Messenger.Broadcast(MessageType.SystemBoxExit);
			});
	}

	void ClickNewAccount()
	{
		if (SDKComponent.HasFLSDK)
		{
			SDKComponent.AccountSys();
			return;
		}
		else if (SDKComponent.HasUCSDK || SDKComponent.HasDJSDK)
		{
			SDKComponent.Login(0, true);
			return;
		}
		else if (SDKComponent.Has91SDK)
		{
			SDKComponent.EnterPlatform();
			return;
		}

		SystemMessage.verify = true;
		Messenger.Broadcast<string,string,Callback<string,string,string[]>>(MessageType.SystemBoxEnter, "注册账号", "确定|取消,,[14b]账号|[*][16b]密码|[*][16b]确认密码",
			(input, select, inputs) => {
				if (input == "确定" && inputs.Length>2)
				{
					if (inputs[0].Length==0 || inputs[1].Length==0) return;
					if (inputs[0].Length<2)
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]账号至少2个字符！[-]");
					else if (inputs[1].Length<6)
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]密码至少6个字符！[-]");
					else if (inputs[1] != inputs[2])
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]两次输入的密码不一致！[-]");
					else
					{
						acc = inputs[0];
						pwd = MD5Provider.GetMD5(inputs[1], true);
						Client.Register(0, acc, pwd, string.Empty);
						Messenger.Broadcast(MessageType.SystemBoxExit);
					}
				}
				else Messenger.Broadcast(MessageType.SystemBoxExit);
			});
	}

	void ClickChangeServer()
	{
		Messenger.Broadcast<string,string,Callback<string>>(MessageType.SystemBoxEnter, "切换服务器将返回服务器界面。", "确定|取消",
			(input) => {
				if (input == "确定")
					Messenger.Broadcast<string>(MessageType.LoadScene, "login");
			});
	}

	/// <summary>
	/// Runs on the Login message while the panel is active. With serverSN 0 it returns to the login
	/// scene; with SDK login the SDK logs into the current server; otherwise the acc and pwd from a
	/// dialog are saved to PlayerPrefs and used to log into the current server.
	/// </summary>
	void OnLoginSuccess()
	{
		if (Access.user.serverSN == 0)
			Messenger.Broadcast<string>(MessageType.LoadScene, "login");
		else if (SDKComponent.HasLogin)
			SDKComponent.Login(Access.user.serverSN, false);
		else
		{
			Access.account = acc;
			Access.password = pwd;
			PlayerPrefs.SetString("Account", Access.account);
			PlayerPrefs.SetString("Password", Access.password);
			Client.Login(Access.account, Access.password, Access.user.serverSN, 0, string.Empty, string.Empty);
		}
	}

	/// <summary>
	/// Only deactivates the panel; OnDisable then schedules its destruction.
	/// </summary>
	void ClickClose()
	{
		gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// The listener exists only while the panel is active, and re-enabling within 30 seconds
	/// cancels the pending destroy.
	/// </summary>
	void OnEnable()
	{
		Messenger.AddListener(MessageType.Login, OnLoginSuccess);
		CancelInvoke("DestroySelf");
	}
	
	void OnDisable()
	{
		// 闲置自动销毁。
		Invoke("DestroySelf", 30f);
		Messenger.RemoveListener(MessageType.Login, OnLoginSuccess);
	}

	void DestroySelf()
	{
		Destroy(gameObject);
	}

	/// <summary>
	/// The atlas texture and material were created at runtime, so they are destroyed explicitly
	/// before unused assets are unloaded.
	/// </summary>
	void OnDestroy()
	{
		if (mergeMat!=null)
		{
			if (mergeMat.mainTexture != null) Destroy(mergeMat.mainTexture);
			Destroy(mergeMat);
			mergeMat = null;
		}
		Resources.UnloadUnusedAssets();
	}
}
