/*
 * Keeps one lasting client object that connects to the master server, reports purchase results and
 * takes the player into a game room. Awake keeps the first instance across scene loads and
 * destroys any later copy. Start then opens the master connection and adds a handler for opcode
 * 601 purchase replies. QuickCreateOrJoinGame either joins a game with a free slot or requests a
 * new server and polls it until it is finalized, and both paths end in GetRoomAccess. Purchase
 * requests go out as opcode 600. Static members hold the shared connection and profile state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using MySql.Data;
using MySql.Data.MySqlClient;
using LiteDB;
using Barebones.MasterServer;
using Barebones.Networking;

public class GameClient : MonoBehaviour {
	
	// The guid for this connection
	private Guid? _guid = null;
	
	// Singleton instance
	private static GameClient inst = null;

	// CurrentClientData used for all character connections
	public static Dictionary<string, UnitPlayer> LiveControllers = new Dictionary<string, UnitPlayer> ();
	public static CustomMessage.CharacterRequestClient CurrentClientData;

	public static CharacterLive CurrentCharacter = null;
	public Profile currentProfile;

	public static IClientSocket Client;

	private Coroutine WaitInitCoroutine;
	private Coroutine WaitConnectionCoroutine;

	/// <summary>
	/// Created on first read and then reused. It goes through instance, so reading it before Awake
	/// has set the singleton throws.
	/// </summary>
	public static Guid GUID
	{
		get
		{
			if (!instance._guid.HasValue)
				instance._guid = Guid.NewGuid();

			return instance._guid.Value;
		}
	}

	/// <summary>
	/// Forwards to the instance field, so it has the same precondition as GUID: Awake must have run
	/// first.
	/// </summary>
	public static Profile CurrentProfile
	{
		get
		{ return instance.currentProfile; }

		set{ instance.currentProfile = value; }
	}

	/// <summary>
	/// Resets only the three profile-related statics; LiveControllers is left as it is.
	/// </summary>
	public static void ClearProfileData()
	{
		CurrentProfile = null;
		CurrentCharacter = null;
		CurrentClientData = null;
	}
		
	public static GameClient instance
	{
		get{ return inst; }
	}
	
	// Use this for initialization
	void Awake () 
	{
		// The first instance wins and survives the SceneManager.LoadScene call in GetRoomAccess. A
		// duplicate made by loading a scene again destroys its whole GameObject.
		if(inst == null)
		{
			inst = this as GameClient;
			DontDestroyOnLoad (this);
		}
		else
		{
			Destroy(this.gameObject);
		}
	}

	void Start()
	{
		startMasterClientConnection ();
	}

	void startMasterClientConnection()
	{
		// Each call replaces the static Client. The message handler is added inside Connected, so
		// it is registered again every time that event fires.
		Client = new ClientSocketUnet ();

		Client.Connected += () => 
		{
			Debug.Log("Client: I've connected to main server");

			//Handle recieving of messages
			Client.Peer.MessageReceived += (message) =>
			{
				switch(message.OpCode)
				{
				    case 601:
			        {	
			        	CustomMessage.IAP msgdata = message.Deserialize(new CustomMessage.IAP());
					    
					    // An empty completionID means the server did not complete the purchase, so
					    // only an error is shown and nothing is applied.
					    if(string.IsNullOrEmpty(msgdata.completionID))
				        {
				        	string msg = "We were unable to complete your purchase at this time, please try again.";
				        	UIMessage.ShowMessage("Ooops!", msg, GameUISFX.Type.Error);
				        }
				        else
				        {
				        	Purchasable iap = GameMenu.DB.GetIAP(msgdata.ID);
				        	string strdata = string.Empty;
				        	// The first data entry becomes a quantity prefix. For example, data
				        	// ["5"] puts "5 x " before the item description.
				        	if(msgdata.data != null && msgdata.data.Count > 0)
							{
								strdata = msgdata.data[0] + " x ";
							}

							string msg = "We have recieved payment for the item:\n\n" +
				        		"<color=white><align=center><size=140%>" + strdata + iap.description + "</size></align></color>\n\n" +
				        		"The item should now be available for use.\n\n" +
				        		"Thank-you very much for your purchase, with your continued support we can make the game even better!";
				        	UIMessage.ShowMessage("Success!", msg, GameUISFX.Type.Purchase);
					        
					        // ApplyTransaction looks the item up again by ID to decide where the
					        // completion goes.
					        ApplyTransaction(msgdata);
				        }
			        }
			        	break;

				}
				
			};
		};
		
		ConnectionToMaster serverMasterConnection = FindObjectOfType<ConnectionToMaster>();
		Client.Connect (serverMasterConnection.ServerIp, 49198);
	}

	public static void ApplyTransaction(CustomMessage.IAP iapmsg)
	{
		Purchasable iap = GameMenu.DB.GetIAP(iapmsg.ID);

		// The item's tCode picks the route. A code not listed here does nothing.
		switch (iap.tCode)
		{
		case "testitem1":
		case "2WubJF3y":
			// Character Transaction
			if (GameController.instance)
			{
				// Inside a running game (GameController present), the completion goes over the
				// game network as opcode 999, paired with the local player's net id. Otherwise it
				// goes to the master as opcode 100 with an empty B.
				CustomMessage.StringPair Spair = new CustomMessage.StringPair
				{
					A = UnitHuman.LocalPlayer.netID,
					B = iapmsg.completionID
				};
				
				GameNetworkManager.Send (999, Spair);
				
			} else
			{
				StringPairPacket Spair = new StringPairPacket ();
				Spair.A = iapmsg.completionID;
				Spair.B = String.Empty;
				GameClient.Client.Peer.SendMessage (100, Spair);
			}
			break;

		case "testitem2":
		case "ZtEFHxwX":
		case "testitem3":
		case "TwjCbqQU":
		case "testitem4":
		case "DsEpyeLn":
			// Room Transaction
			if(UICharacter.instance)
			{
				// These codes only reopen the character panel, and only if it exists.
				UICharacter.Show();
			}
			break;
		}
	}

	public static void QuickCreateOrJoinGame()
	{
		Msf.Client.Matchmaker.FindGames((games) =>
			{
				UILoading.Show("Finding game...");

				// With no game that has a free slot a server is created.
				if(!games.Exists(game => game.OnlinePlayers < game.MaxPlayers))
				{
					UILoading.Show("Creating server...");

					// A new server always gets these fixed values: 16 players, a fixed room name,
					// a map and a scene.
					var options = new Dictionary<string, string>()
					{
						{ MsfDictKeys.MaxPlayers, 16.ToString() },
						{ MsfDictKeys.RoomName, "TEST" },
						{ MsfDictKeys.MapName, "Fort Hope (Daytime)" },
						{ MsfDictKeys.SceneName, "Level0" },
					};
					
					Msf.Client.Spawners.RequestSpawn(options, String.Empty, (controller, error) =>
 					{
						if(!string.IsNullOrEmpty(error))
						{
							UILoading.Hide(()=>{ UIMessage.ShowMessage("Ooops!", error, GameUISFX.Type.WindowOpen); });
						    return;
						}
						
						UILoading.Show("Joining game...");
						
						// Wait until it's finalized
						instance.StartCoroutine(instance.WaitForServerToBeFinalized(controller));
						});

				}
				else
				{
					UILoading.Show("Joining game...");
						
					// Joins the first game in list order that has a free slot. With games at 16/16
					// and 3/16, it joins the second one.
					foreach(var game in games)
					{
						if(game.OnlinePlayers < game.MaxPlayers)
						{
							instance.GetRoomAccess(game.Id);
							break;
						}
					}
				}
			});
	}

	/// <summary>
	/// Checks the spawn status once per frame. Aborted ends the wait with a message; Finalized
	/// moves on to reading the room id.
	/// </summary>
	IEnumerator WaitForServerToBeFinalized(SpawnRequestController request)
	{
		// wait until the status of request is Finalized, or the spawn is aborted
		while (request.Status != SpawnStatus.Finalized)
		{
			if (request.Status == SpawnStatus.Aborted)
			{
				UILoading.Hide(()=>{ UIMessage.ShowMessage("Ooops!", "The game server could not be started", GameUISFX.Type.WindowOpen); });
				yield break;
			}
			yield return null;
		}
		
		request.GetFinalizationData((data, error) => {
			if(!string.IsNullOrEmpty(error))
			{
				UILoading.Hide(()=>{ UIMessage.ShowMessage("Ooops!", error, GameUISFX.Type.WindowOpen); });
				return;
			}
			// int.Parse throws if the finalization data holds no numeric room id.
			var roomId = int.Parse(data[MsfDictKeys.RoomId]);
			GetRoomAccess(roomId);
		});	
	}

	public void GetRoomAccess(int roomId)
	{
		// Get authentication ticket that is required to login to
		// room server, this also puts use into a queue if it's full
		Msf.Client.Rooms.GetAccess(roomId, (access, error) =>
		{
			// A null ticket means access failed, and the error text from the callback is shown.
			if(access == null)
			{
				UILoading.Hide(()=>{ UIMessage.ShowMessage("Ooops!", error, GameUISFX.Type.WindowOpen); });
				return;
			}

			// If it has scene name set, it means that it's a lobby room, it doesn't have
			// a game server running. We can just load the scene.
			if(access.Properties.ContainsKey(MsfDictKeys.SceneName))
			{
				// The nested callbacks run in order: hide loading, hide menu, hide the character
				// panel, fade, then load the scene. There is no return after this block, so the
				// network client below is also started.
				UILoading.Hide(()=>{
					GameMenu.Hide(()=>{
						UICharacter.Hide();
						
						UIFade.Hide(()=>{
							SceneManager.LoadScene(access.Properties[MsfDictKeys.SceneName]);
						});
					});
					});
				
			}
			
			// Stops any earlier pending wait so that two quick joins do not each start a client.
			if (WaitInitCoroutine != null)
			{
				StopCoroutine(WaitInitCoroutine);
			}

			print ("Client : Waiting for Network Manager");
			WaitInitCoroutine = StartCoroutine (WaitForNetworkManager (() => {

				var uNetNetworkManager = GameNetworkManager.instance;
				print("Client : Network Manager alive");
				
				// Address and port come from the access ticket. Handlers are registered after
				// StartClient.
				uNetNetworkManager.networkAddress = access.RoomIp;
				uNetNetworkManager.networkPort = access.RoomPort;
				uNetNetworkManager.StartClient();
				uNetNetworkManager.registerClientMessageHandlers();

			}));
		});
	}

	/// <summary>
	/// Uses Unity's object truthiness, so the wait also continues while the instance is a destroyed
	/// object.
	/// </summary>
	public IEnumerator WaitForNetworkManager(System.Action callback)
	{
		while (!GameNetworkManager.instance)
		{
			yield return null;
		}

		callback ();
	}

	#region IAP

	private static CustomMessage.IAP BuildIAPRequest(int _provID, string _iapid, List<string> _data = null)
	{
		// A null data list becomes an empty list. completionID stays empty here; the server's 601
		// reply fills it, and the handler checks it.
		if(_data == null) { _data = new List<string>(); }
		CustomMessage.IAP msg  =  new CustomMessage.IAP
		{
			address = GameWWW.PublicIP,
			username = CurrentProfile.username,
			completionID = String.Empty,
			provID = _provID,
			ID = _iapid,
			data = _data
		};
		
		return msg;
	}

	public static void SendIAPRequest(PayProvider _prov, string _iapid, List<string> _data = null)
	{
		// Guests are blocked. A null CurrentClientData is not blocked and goes on to
		// BuildIAPRequest, which reads CurrentProfile.username.
		if(CurrentClientData != null && CurrentClientData.isGuest)
		{
			UIMessage.ShowMessage("Ooops!", "You are playing with a guest account.\n\nPurchases are disabled because your progress won't be saved. Registration only takes a few seconds and it's freeee!", GameUISFX.Type.WindowOpen);
			return;	
		}
		
		CustomMessage.IAP req = BuildIAPRequest((int)_prov, _iapid, _data);
		
		// The request is built before the pay dialog and is sent only when the dialog's callback
		// runs.
		UIMessage.ShowPayMessage(_iapid, ()=>{

			Client.SendMessage(600, req,(status, response) => {
				if(status == ResponseStatus.Success)
				{
					// A successful response body is read as a URL and opened with
					// Application.OpenURL.
					string url = response.AsString();
					
					print("Server accepted IAP request");
					Application.OpenURL(url);
				}
				else
				{
					print("Server refused IAP request, status: " + status.ToString());
					UIMessage.ShowMessage("Ooops!", "Sorry but we are unable to accept your payment at this time.", GameUISFX.Type.WindowOpen);
				}
			});
			
		});

	}


	#endregion

}
