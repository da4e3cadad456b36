/*
 * Runs a socket server that lets peers create, rename and delete characters and make purchases,
 * storing each account's whole profile as one JSON string in property 0 of its server profile.
 * Awake installs the factory that seeds new accounts with a default serialized profile, then
 * starts listening; Start loads the validator's offline lists. Every profile change follows the
 * same steps: look the profile up by username, deserialize it, change the object, reserialize it
 * and Set the property. Purchase messages are verified through PaymentCore and turned into cash,
 * extra slots, skins or a rename allowance.
 */
using System.Collections.Generic;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using System;
using Newtonsoft.Json;


public class GameServer : MonoBehaviour {
	static GameServer inst;
	/// <summary>
	/// Property key under which the serialized Profile JSON is kept; creation and every read and
	/// write use this same key.
	/// </summary>
	const short CharactersProperty = 0;
	[SerializeField] Database db;

	ProfilesModule profilesModule;

    /// <summary>
    /// Static, so the factory delegate is built once and reused if another GameServer wakes later.
    /// </summary>
    private static ProfileFactory profileFactory;

    public static Database DB {
		get { 
			return instance.db;
		}
	}

	public static GameServer instance {
		get {
			return inst;
		}
	}
	void Awake () {
		inst = this;
		print ("Server: Inited gateway");
		profilesModule = FindObjectOfType<ProfilesModule>();
		profilesModule.ProfileFactory = profileFactory ?? (profileFactory = (CreateProfileInServer));
		startMasterServerConnection ();
	}
	void Start () {
		Validator.RetreiveOfflineProfanityDB ();
		Validator.RetreiveOfflineEmailDB ();
		Validator.RetrieveOfflineHighRiskIPDB ();
	}
	/// <summary>
	/// Builds the stored form of a new account: a default Profile for the username, serialized with
	/// the same type-name settings the readers expect.
	/// </summary>
	static ObservableServerProfile CreateProfileInServer(string username, IPeer peer = null) {
		print ("Server: Creating profile for " + username);
		string serializedProfile = _GetSerializedProfile (new Profile (username));
		print ("Server: Profile is " + serializedProfile.Length + " bytes");
		ObservableServerProfile newProfile = new ObservableServerProfile (username, peer);		
		newProfile.Add (new ObservableString (CharactersProperty, serializedProfile));
		return newProfile;
	}
	string getSerializedCharacter(string username, int index) {
		ObservableServerProfile seProfile = profilesModule.Profiles[username];
		Profile loadedProfile = _GetDeserializedProfile(seProfile);
		// Returns one character as standalone JSON without writing anything back; index must lie
		// within the character list.
		JsonSerializerSettings setting = new JsonSerializerSettings {
			TypeNameHandling = TypeNameHandling.All
		};
		var serializedCharacter = JsonConvert.SerializeObject (loadedProfile.characters[index], setting);
		return serializedCharacter;
	}
	void AddCharacterToProfile(string username, string charname, int charID) {
		ObservableServerProfile seProfile = profilesModule.Profiles[username];
		Profile loadedProfile = _GetDeserializedProfile(seProfile);		
		// Starter kit: the weapon and sub-item equipped below are among the items added here, and
		// quick-bar slots 0 to 2 point at three of the added hashes.
		CharacterLive newCharacter = DB.createNewCharacterInProfile(loadedProfile, charID, charname);
		AddItem (newCharacter, 4301);
		AddItem (newCharacter, 4439);
		AddItem (newCharacter, 4267, 25);
		AddItem (newCharacter, 1315, 5);
		newCharacter.equippedWeaponHashID = 4301;
		newCharacter.equippedSubItemHashID = 1315;
		newCharacter.quickBarHashs[0] = 4301;
		newCharacter.quickBarHashs[1] = 1315;
		newCharacter.quickBarHashs[2] = 4439;
		// Changes made to the deserialized copy take effect only once it is reserialized and Set
		// here.
		seProfile.GetProperty<ObservableString>(CharactersProperty).Set(_GetSerializedProfile(loadedProfile));
	}
	public static Item AddItem(CharacterLive cl, int hashID, int amount = 1) {
		Item item = DB.getItemByHash (hashID);
		cl.addItem (item, amount, false);
		return item;
	}
	void CreditLiveCharacter (string username, float amount) {
		var seProfile = profilesModule.Profiles [username];
		var loadedProfile = _GetDeserializedProfile (seProfile);
		// Cash is credited on the profile as a whole, not on one character.
		loadedProfile.cash += amount;
		seProfile.GetProperty<ObservableString>(CharactersProperty)
			.Set(_GetSerializedProfile(loadedProfile));
	}
	void AllowRenameInProfile(string username) {
		ObservableServerProfile seProfile = profilesModule.Profiles[username];
		Profile loadedProfile = _GetDeserializedProfile(seProfile);		
		loadedProfile.allowRename ();
		seProfile.GetProperty<ObservableString>(CharactersProperty).Set(_GetSerializedProfile(loadedProfile));
	}
	void RenameCharacterInProfile(string username, string charname, int index) {
		ObservableServerProfile seProfile = profilesModule.Profiles[username];
		Profile loadedProfile = _GetDeserializedProfile(seProfile);
		loadedProfile.characters[index].name = charname;
		// A rename uses up the allowance that AllowRenameInProfile grants.
		loadedProfile.disallowRename ();
		seProfile.GetProperty<ObservableString>(CharactersProperty).Set(_GetSerializedProfile(loadedProfile));
	}
	void DeleteCharacterFromProfile(string username, int index) {
		ObservableServerProfile seProfile = profilesModule.Profiles[username];
		Profile loadedProfile = _GetDeserializedProfile(seProfile);
		// RemoveAt shifts later characters down by one, so indexes that clients hold for those
		// characters change.
		loadedProfile.characters.RemoveAt(index);
		seProfile.GetProperty<ObservableString>(CharactersProperty).Set(_GetSerializedProfile(loadedProfile));	
	}
	void UnlockExtraSlotInProfile(string username) {
		ObservableServerProfile seProfile = profilesModule.Profiles[username];
		Profile loadedProfile = _GetDeserializedProfile(seProfile);
		loadedProfile.slots += 1;
		seProfile.GetProperty<ObservableString>(CharactersProperty).Set(_GetSerializedProfile(loadedProfile));
	}
	void UnlockSkinInProfile(string username, int index) {
		ObservableServerProfile seProfile = profilesModule.Profiles[username];
		Profile loadedProfile = _GetDeserializedProfile(seProfile);
		// Skipping an index already present keeps the unlocked list free of duplicates, so
		// repeating the purchase changes nothing.
		if (!loadedProfile.unlockedSkins.Contains (index)) {
			loadedProfile.unlockedSkins.Add (index);
		}
		seProfile.GetProperty<ObservableString>(CharactersProperty).Set(_GetSerializedProfile(loadedProfile));	
	}
	static string _GetSerializedProfile(Profile profile) {
		// TypeNameHandling.All writes type names into the JSON so polymorphic members come back as
		// their real types; writer and reader must use the same setting.
		JsonSerializerSettings settings = new JsonSerializerSettings {
			TypeNameHandling = TypeNameHandling.All
		};
		var serializedProfile = JsonConvert.SerializeObject (profile, settings);
		return serializedProfile;				
	}
	static Profile _GetDeserializedProfile(ObservableServerProfile serializedProfile) {
		var profileData = serializedProfile.GetProperty<ObservableString>(CharactersProperty).Value;
		JsonSerializerSettings settings = new JsonSerializerSettings {
			TypeNameHandling = TypeNameHandling.All
		};
		return JsonConvert.DeserializeObject<Profile>(profileData, settings);
	}
	public static void ApplyTransaction (Transaction trans) {
		string username = trans.Username;
		List<string> data = trans.Data;
		string iapcode = trans.IAPCode;
		Purchasable iap = DB.GetIAP (iapcode);
		if (iapcode != null) {
		// Each effect has two accepted codes sharing one case; the first pair, like any unknown
		// code, changes nothing here. The skin case expects data[0] to hold the skin index as an
		// integer.
		switch (iapcode) {
		case "testitem1":
		case "2WubJF3y":
			break;
		case "testitem2":
		case "ZtEFHxwX":
			instance.UnlockExtraSlotInProfile (username);
			break;
		case "testitem3":
		case "TwjCbqQU":
			instance.UnlockSkinInProfile (username, Int32.Parse(data[0]));
			break;
		case "testitem4":
		case "DsEpyeLn":
			instance.AllowRenameInProfile (username);
			break;
		default:
			break;
		}
		}
	}
	void startMasterServerConnection () {
		// One handler per connected peer dispatches incoming messages by op code; a return inside
		// a case leaves the handler for that message only.
		var serverSocket = new ServerSocketUnet ();
		serverSocket.Connected += delegate(IPeer peer) {
			Debug.Log ("Server: client connected: " + peer.Id);
			peer.MessageReceived += delegate(IIncommingMessage message) {
				switch (message.OpCode) {
				case OpCodes.CharacterAdd:
				// Validate the request package
				// We will use extension method for deserialization
				var addCharMessage = message.Deserialize(new CustomMessage.AddCharacter());
					// The profanity check runs before any profile change, so a rejected name
					// leaves the profile untouched and the client gets a Failed response.
					if (Validator.ProfanityCheck(addCharMessage.charname)) {
						// return error
						message.Respond("Name contains forbidden words, please choose another", ResponseStatus.Failed);
						return;
					}
				AddCharacterToProfile (addCharMessage.username, addCharMessage.charname, addCharMessage.charID);
					break;
				case OpCodes.CharacterRename:
				// We will use extension method for deserialization
				var renameCharMessage = message.Deserialize(new CustomMessage.RenameCharacter());				
					if (Validator.ProfanityCheck(renameCharMessage.charname)) {
						message.Respond("Name contains forbidden words, please choose another", ResponseStatus.Failed);
						return;
					}
				RenameCharacterInProfile (renameCharMessage.username, renameCharMessage.charname, renameCharMessage.index);						
					break;
				case OpCodes.CharacterDelete:
				// We will use extension method for deserialization
				var delCharMessage = message.Deserialize(new CustomMessage.DeleteCharacter());
				DeleteCharacterFromProfile (delCharMessage.username, delCharMessage.index);
					break;
				case OpCodes.IAPRequest:
					CustomMessage.IAP iapmsg = message.Deserialize(new CustomMessage.IAP());
					Debug.LogError ("Recieved trans code: " + iapmsg.ID);
					// The answer is sent from the validation callback, so it may arrive after this
					// handler has returned; a valid request gets the transaction string from the
					// provider chosen by provID.
					Validator.IAPCheck (iapmsg, delegate (bool isValid) {
						if (!isValid) {
							message.Respond("", ResponseStatus.Error);
							return;
						}
						IPayment provider = PaymentCore.Providers[iapmsg.provID];
						string trans = provider.GenerateTransaction(peer, iapmsg);
						message.Respond(trans, ResponseStatus.Success);
					});
					break;
				case OpCodes.IAPVerify:
					StringPairPacket vdata = message.Deserialize (new StringPairPacket ());
					ResponseStatus status = ResponseStatus.Failed;
					// On a verified transaction the amount is bulkQuantity times the number in
					// Data[0] when present, e.g. 500 and "2" give 1000, returned in B with
					// Success. float.TryParse sets the multiplier to 0 when Data[0] is not a
					// number. Otherwise the packet comes back unchanged with Failed.
					Transaction transact = PaymentCore.Verify (vdata.A);
					if (transact != null) {
						Purchasable iapa = DB.GetIAP (transact.IAPCode);
						float gameResp = iapa.bulkQuantity;
						float mult = 1;
						if (transact.Data.Count > 0) {
							float.TryParse (transact.Data [0], out mult);
						}
						Debug.Log ("In-game currency: " + transact.IAPCode + ", " + gameResp + ", " + mult);
						gameResp *= mult;
						vdata.B = gameResp.ToString ();
						status = ResponseStatus.Success;
					}
					message.Respond (vdata, status);
					break;
				case OpCodes.BuyCurrency:
					StringPairPacket buydata = message.Deserialize (new StringPairPacket ());
					// Same amount rule as IAPVerify, but the result is added to the buyer's
					// profile cash instead of being returned.
					Transaction resul = PaymentCore.Verify (buydata.A);
					if (resul != null) {
						Purchasable iapa = DB.GetIAP (resul.IAPCode);
						float gameVal = iapa.bulkQuantity;
						float mult = 1;
						if (resul.Data.Count > 0) {
							float.TryParse (resul.Data [0], out mult);
						}
						gameVal *= mult;
						instance.CreditLiveCharacter (resul.Username, gameVal);
					}
					break;
				}
			};
		};
		serverSocket.Listen(49198);
	}
}
