/*
 * Shows chat messages from the shared Access.playerChat history as NGUI labels, and while the
 * window is closed it pops up a fading tip for each new message. OnEnable subscribes OnNewChat to
 * the ChatMessage broadcast and forces the window closed. The IsOpen setter tears all state down
 * through Dispose and, on open, rebuilds every label from the history. Clicking another player's
 * line opens an option menu that can add that player as a friend or switch to private chat with
 * them. ClickSend dispatches the input on the chosen channel and sets the static chatTime
 * cooldown, which this class only sets and reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatWin : MonoBehaviour {
	public GameObject user_option;
	public GameObject tip_chat;

	public UIFont font;
	public MouseEventForward btnOpen;
	public MouseEventForward btnClose;
	public MouseEventForward btnWord;
	public MouseEventForward btnPerson;
	public MouseEventForward btnSend;

	public GameObject win;
	public GameObject channelPanel;
	public UILabel curChannel;

	public Transform chats;
	public UIDraggablePanel chatPanel;
	public UITable chatTable;
	public UIInput chatInput;

	private GameObject chatTip;				// 新信息提示
	private GameObject userOption;			// 玩家操作菜单

	/// <summary>
	/// Labels in display order; null while the window is closed, and OnNewChat keeps it at 50
	/// entries at most.
	/// </summary>
	private List<UILabel> chatLabs;			// 聊天信息列表
	/// <summary>
	/// Static, so it is shared by every instance; ClickSend refuses to send while it is above zero
	/// and shows it to the user as seconds left.
	/// </summary>
	public static int chatTime = 0;			// 聊天发言时间间隔

	private bool isOpen;
	/// <summary>
	/// 1 sends to world chat and 3 to the private target; 2 and any other value make ClickSend
	/// return without sending.
	/// </summary>
	private int chatType = 1;				// 当前发言类型
	/// <summary>
	/// 0 means no private target is chosen, which makes a private send return early.
	/// </summary>
	private uint curTargetSN;				// 当前私聊对象SN
	private string curTargetName;			// 当前私聊对象昵称

	private void Start() {
		btnOpen.SetClick(Open);
		btnClose.SetClick(Close);
		btnSend.SetClick(ClickSend);
		curChannel.GetComponent<MouseEventForward>().SetClick(ClickChannel);
		btnWord.SetClick(ClickWord);
		btnPerson.SetClick(ClickPerson);
	}

	private void OnEnable() {
		Messenger.AddListener(MessageType.ChatMessage, OnNewChat);
		// Going through the setter rather than the field runs Dispose, hides the window and shows
		// the open button.
		IsOpen = false;
	}

	private void OnDisable() {
		Messenger.RemoveListener(MessageType.ChatMessage, OnNewChat);
	}

	public void Open() {
		IsOpen = true;
	}

	public void Close() {
		IsOpen = false;
	}

	// 接收新聊天信息
	private void OnNewChat() {
		if (IsOpen) {
			// Relies on the newest message being the last entry of Access.playerChat.
			chatLabs.Add(BuildChatLabel(Access.playerChat[Access.playerChat.Count - 1]));
			// The 51st label pushes out the oldest: its object is destroyed and it leaves the
			// list, so the count goes back to 50.
			if (chatLabs.Count > 50) {
				if (chatLabs[0] != null) Destroy(chatLabs[0].gameObject);
				chatLabs.RemoveAt(0);
			}
			chatTable.Reposition();
			chatPanel.CalculatedBounds();
			// While the user is pressing the panel it is only kept within bounds; otherwise it is
			// pinned to the bottom so the newest line shows.
			if (chatPanel.IsPressed) {
				chatPanel.RestrictWithinBounds(false);
			} else {
				chatPanel.ConstraintBottom(false);
			}
		} else {
			// When closed, the window root is switched on only to host the tip, and the open
			// button is hidden meanwhile.
			btnOpen.gameObject.active = false;
			win.active = true;
			// Destroyed Unity objects compare equal to null, so after the fade destroys the tip
			// the next message builds a new one.
			if (chatTip == null) {
				chatTip = NGUITools.AddChild(win, tip_chat, string.Empty);
				chatTip.transform.localPosition = new Vector3(-251.5f, -150f, 0f);
				chatTip.GetComponent<TweenAlpha>().onFinished = OnTipChatTweenOver;
				chatTip.GetComponent<MouseEventForward>().SetClick(Open);
			}
			
			// Each message resets the widgets to opaque white and restarts the tween with a 5 s
			// delay, so a burst of messages keeps the tip showing.
			UIWidget[] uiArray = chatTip.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget uiw in uiArray) {
				uiw.color = Color.white;
			}
			TweenAlpha ta = chatTip.GetComponent<TweenAlpha>();
			ta.enabled = false;
			ta.Reset();
			ta.delay = 5f;
			UILabel lab = chatTip.GetComponentInChildren<UILabel>();
			CS_UserChat cuc = Access.playerChat[Access.playerChat.Count - 1];
			ChatProcess(lab, cuc);
			chatTip.GetComponent<TweenAlpha>().Play(true);
		}
	}

	// 自动关闭聊天提示信息
	private void OnTipChatTweenOver(UITweener tw) {
		// Only a finished forward fade removes the tip; the button and window then go back to the
		// state IsOpen calls for.
		if (tw.direction == AnimationOrTween.Direction.Forward) {
			Destroy(chatTip);
			btnOpen.gameObject.active = !IsOpen;
			if (!IsOpen) win.active = false;
		}
	}

	// 构造聊天信息
	private UILabel BuildChatLabel(CS_UserChat data) {
		UILabel lab = NGUITools.AddWidget<UILabel>(chats.gameObject, string.Empty);
		lab.font = font;
		lab.lineWidth = 780;
		lab.pivot = UIWidget.Pivot.Left;
		lab.MakePixelPerfect();
		lab.cachedTransform.localScale = new Vector3(30f, 30f, 1f);
		ChatProcess(lab, data);

		// Only lines from another real player, with a nonzero sender that is not the local user,
		// become clickable and draggable; system lines and the user's own lines get no collider.
		if (data.senderSN != 0 && data.senderSN != Access.user.userSN) {
			BoxCollider bc = NGUITools.AddWidgetCollider(lab.gameObject);
			Vector3 olBcCen = bc.center;
			// Keeps the collider's horizontal offset but moves it to the label's vertical pivot
			// line.
			bc.center = new Vector3(olBcCen.x, 0f, 0f);

			lab.gameObject.AddComponent<UIDragPanelContents>().draggablePanel = chatPanel;
			lab.gameObject.AddComponent<MouseEventForward>().SetClick(OnClickChat, data);
		}

		return lab;
	}

	// 构造聊天字符串
	private void ChatProcess(UILabel lab, CS_UserChat data) {
		// The channel comes from which ids are zero. All ids zero with no name means system; only
		// the sender set means whole server; server and sender means world; guild and sender
		// without a target means guild; target and sender means private. Any other mix adds no
		// prefix and leaves the color unchanged.
		if (data.targetSN == 0 && string.IsNullOrEmpty(data.senderName)
		    && data.senderSN == 0 && data.guildSN == 0 && data.serverSN == 0) {
			lab.color = Color.red;
			lab.text = "[系统]";
		} else if (data.serverSN == 0 && data.targetSN == 0 && data.guildSN == 0 && data.senderSN != 0) {
			lab.color = Color.white;
			lab.text = "[全服]";
		} else if (data.serverSN != 0 && data.targetSN == 0 && data.guildSN == 0 && data.senderSN != 0) {
			lab.color = new Color(1f, 0.67f, 0.305f);
			lab.text = "[世界]";
		} else if (data.targetSN == 0 && data.guildSN != 0 && data.senderSN != 0) {
			lab.color = Color.green;
			lab.text = "[公会]";
		} else if (data.targetSN != 0 && data.senderSN != 0) {
			lab.color = new Color(0.91f, 0.25f, 1f);
			lab.text = "[私聊]";
		}
		// The result is prefix, then name and a full-width colon, then content.
		if (!string.IsNullOrEmpty(data.senderName)) {
			lab.text += data.senderName + "：";
		}
		lab.text += data.content;
	}

	// 点击聊天内容
	private void OnClickChat(MouseEventForward mef) {
		CS_UserChat cuc = (CS_UserChat) mef.Param;
		// The menu is made once and kept, but its buttons are bound again on every click to this
		// message's data.
		if (userOption == null) {
			userOption = NGUITools.AddChild(win, user_option, string.Empty);
			userOption.transform.localPosition = new Vector3(0f, 0f, -2f);
		}
		userOption.GetComponent<MouseEventForward>().SetClick(ClickCloseUserOption);

		Transform trn = userOption.transform;
		trn.FindChild("name").GetComponent<UILabel>().text = cuc.senderName;
		trn.FindChild("btn_friend").GetComponent<MouseEventForward>().SetClick(ClickUserFriend, cuc.senderName);
		trn.FindChild("btn_chat").GetComponent<MouseEventForward>().SetClick(ClickUserChat, cuc);
	}

	// 点击关闭操作菜单
	private void ClickCloseUserOption() {
		if (userOption != null) Destroy(userOption);
	}

	// 添加好友
	private void ClickUserFriend(MouseEventForward mef) {
		StartCoroutine(AddFriend((string) mef.Param));
	}

	/// <summary>
	/// Resets the shared Access.optionFlag to 0, sends the request and polls every 0.1 s until the
	/// flag changes, giving up after about 30 s. A positive flag shows a success box and closes the
	/// menu.
	/// </summary>
	private IEnumerator AddFriend(string friend) {
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");

		float timeout = 0;
		Access.optionFlag = 0;
		Client.FriendOption(0, friend, "add");
		while (Access.optionFlag == 0) {
			timeout += 0.1f;
			if (timeout > 30f) {
				yield break;
			}

			yield return new WaitForSeconds(0.1f);
		}

		if (Access.optionFlag > 0) {
			Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "添加好友成功!");
			if (userOption != null) Destroy(userOption);
		}

		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}

	// 对此人发言
	private void ClickUserChat(MouseEventForward mef) {
		CS_UserChat cuc = (CS_UserChat) mef.Param;
		curTargetSN = cuc.senderSN;
		curTargetName = cuc.senderName;
		// The target is set first so that ClickPerson shows the target's name as the channel.
		ClickPerson();
		if (userOption != null) Destroy(userOption);
	}

	// 切换频道
	private void ClickWord() {
		chatType = 1;
		curChannel.color = new Color(1f, 0.67f, 0.305f);
		curChannel.text = "世  界";
		channelPanel.SetActiveRecursively(false);
	}

	private void ClickPerson() {
		chatType = 3;
		curChannel.color = new Color(0.91f, 0.25f, 1f);
		if (curTargetSN != 0) {
			curChannel.text = curTargetName;
		} else {
			curChannel.text = "私  聊";
		}
		channelPanel.SetActiveRecursively(false);
	}

	private void ClickChannel() {
		channelPanel.SetActiveRecursively(!channelPanel.active);
	}

	// 发送消息
	private void ClickSend() {
		// Empty input and an active cooldown are rejected before the filter runs. Only a
		// dispatched message starts the 10-count cooldown and clears the input, so a rejected send
		// keeps the text.
		if (string.IsNullOrEmpty(chatInput.text)) return;

		if (chatTime > 0) {
			Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]发言过于频繁，请" + chatTime + "秒后再发言。[-]");
			return;
		}

		string str = GameData.FilterChat(chatInput.text);
		switch (chatType) {
		case 1:
			Client.SendChat(0, 0, str);
			break;
		case 2:
			return;
		case 3:
			if (curTargetSN == 0) return;
			Client.SendChat(curTargetSN, 0, str);
			break;
		default:
			return;
		}

		chatTime = 10;
		chatInput.ClearText();
	}

	public bool IsOpen {
		get {
			return isOpen;
		}
		set {
			// Opening an already open window does nothing, but closing always runs Dispose again.
			if (isOpen && value) return;
			Dispose();
			win.SetActiveRecursively(value);
			btnOpen.gameObject.active = !value;
			if (value) {
				// Every history entry gets a label here; the 50 cap only applies to messages that
				// arrive later.
				int cl = Access.playerChat.Count;
				chatLabs = new List<UILabel>();
				if (cl > 0) {
					for (int i = 0; i < cl; i++) {
						chatLabs.Add(BuildChatLabel(Access.playerChat[i]));
					}
				}
				// Every open starts on the world channel.
				ClickWord();
				chatInput.ClearText();
				
				chatTable.RepositionNow();
				chatPanel.ConstraintBottom(true);
			}
			// Set last because Dispose clears isOpen.
			isOpen = value;
		}
	}

	public void Dispose() {
		if (chatLabs != null) {
			chats.DetachChildren();
			foreach (UILabel lab in chatLabs) {
				if (lab != null) {
					Destroy(lab.gameObject);
				}
			}
			chatLabs = null;
		}

		if (chatTip != null) {
			Destroy(chatTip);
			chatTip = null;
		}
		
		if (userOption != null) {
			Destroy(userOption);
			userOption = null;
		}

		isOpen = false;
	}
}
