/*
 * Server list window: Initialization wires the last-server button and builds the list from
 * Access.servers, fetching it first when it is null. The fetch runs as a coroutine on the
 * LoginManager, polls Access.optionFlag, and builds and shows the list only on success. Picking an
 * entry passes its server number to LoginManager.ChangeServer and closes the window.
 */
using System.Collections;
using UnityEngine;
/// <summary>
/// 服务器列表
/// </summary>
public class WinServerList : WinForm
{
	public GameObject serPrefab;

	public Transform servers;

	public GameObject lastServer;

	public UILabel lastSerName;

	private GameObject[] svrs;

	public override void Initialization(int value)
	{
		lastServer.GetComponent<MouseEventForward>().SetClick(SelectLastServer);
		lastSerName.text = GameData.GetServerName(Access.user.serverSN);
		if (Access.servers == null)
		{
			// The fetch coroutine is started on the manager, not on this window.
			Manager.StartCoroutine(GetServerList());
		}
		else
		{
			BuildServerList();
			Enter();
		}
	}

	private IEnumerator GetServerList()
	{
		if (Access.servers == null)
		{
			float timeout = 0;
			Access.optionFlag = 0;
			Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "正在获取服务器列表...");
			Client.GetServerList();
			while (Access.optionFlag == 0)
			{
				timeout += 0.1f;
				if (timeout > 30.0f)
				{
					yield break;
				}
				yield return new WaitForSeconds(0.1f);
			}
			Messenger.Broadcast(MessageType.AppStatusBarExit);
			// On refusal the list is neither built nor shown.
			if (Access.optionFlag < 0)
			{
				yield break;
			}
		}
		BuildServerList();
		Enter();
	}

	private void BuildServerList()
	{
		if (Access.servers == null)
		{
			return;
		}
		int svrCnt = Access.servers.Length;
		// A null or empty list leaves any existing entries untouched.
		if (svrCnt == 0)
		{
			return;
		}
		Dispose();
		svrs = new GameObject[svrCnt];
		UIDraggablePanel drag = servers.GetComponent<UIDraggablePanel>();
		for (int a = 0; a < svrCnt; ++a)
		{
			ushort sn = Access.servers[a];
			GameObject curSvr = svrs[a] = (GameObject)Instantiate(serPrefab);
			curSvr.name = "server_" + sn;
			Transform trans = curSvr.transform;
			trans.parent = servers;
			trans.localPosition = Vector3.zero;
			trans.localScale = Vector3.one;
			// Each entry carries its server number as its click param.
			curSvr.AddComponent<MouseEventForward>().SetClick(SelectServer, sn);
			// Lets dragging an entry scroll the list panel.
			curSvr.AddComponent<UIDragPanelContents>().draggablePanel = drag;
			curSvr.GetComponentInChildren<UILabel>().text = GameData.GetServerName(sn);
		}
		servers.GetComponent<UIGrid>().Reposition();
		// After the grid layout, the panel is snapped to its top edge.
		drag.ConstraintTop(true);
	}

	public override void Exit()
	{
		Active = false;
	}

	public override void Dispose()
	{
	}

	private void SelectServer(MouseEventForward mef)
	{
		Manager.ChangeServer((ushort)mef.Param);
		Exit();
	}

	private void SelectLastServer()
	{
		Manager.ChangeServer(Access.user.serverSN);
		Exit();
	}

	public LoginManager Manager
	{
		get
		{
			// The cached manager is reused only when it is a LoginManager; otherwise the scene is
			// searched.
			if (manager == null || !(manager is LoginManager))
			{
				manager = FindObjectOfType(typeof(LoginManager)) as LoginManager;
			}
			return manager as LoginManager;
		}
	}
}
