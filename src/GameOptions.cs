/*
 * Holds the player's display, sound, control and highlight-border settings in one scene-wide
 * instance, stores them with PlayerPrefs and pushes them to the screen, post-processing, bloom,
 * music and highlighting systems. On a client, Start hooks scene changes and loads once, and each
 * scene change reloads so components in the new scene get the current values. SavePreferences
 * copies the options window's controls into PlayerPrefs and then runs the same load path, so
 * loadPreferences followed by ApplyPreferences is the route by which settings take effect.
 */
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine;

public class GameOptions : MonoBehaviour {
	/// <summary>
	/// Set by the first GameOptions to wake; every static accessor below dereferences it, so
	/// reading one before that Awake, or with no GameOptions in the scene, throws
	/// NullReferenceException.
	/// </summary>
	static GameOptions inst;
	public PostProcessingProfile postProcessingProfile;

	public string displayResolution;
	public bool displayAO;
	public bool displayFullscreen;
	public bool displayGlow;
	public float soundMaster;
	public float soundSFX;
	public float soundUI;
	public float soundMusic;
	public float controlZoom;
	public float controlRotate;

	public string gameBorderThickness;

	public static GameOptions instance {
		get {
			return inst;
		}
	}
	void Awake () {
		if (inst != null) {
			// Destroy(this) removes only this duplicate component, leaving its GameObject and the
			// first instance in place.
			Destroy (this);
		} else {
			inst = this;
		}
	}

	public static float SoundMaster {
		get {
			return GameOptions.instance.soundMaster;
		}
	}

	public static float SoundSFX {
		get {
			return GameOptions.instance.soundSFX;
		}
	}

	public static float SoundUI {
		get {
			return GameOptions.instance.soundUI;
		}
	}

	public static float SoundMusic {
		get {
			return GameOptions.instance.soundMusic;
		}
	}

	public static float ControlZoom {
		get {
			return GameOptions.instance.controlZoom;
		}
	}

	public static float ControlRotate {
		get {
			return GameOptions.instance.controlRotate;
		}
	}

	void Start () {
		// Without a GameClient instance, preferences are neither loaded nor applied and no scene
		// hook is added.
		if (!GameClient.instance) {
			return;
		}
		SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
		LoadPreferences ();
	}

	void SceneManager_activeSceneChanged (Scene arg0, Scene arg1)
	{
		LoadPreferences ();
	}

	public static void LoadPreferences () {
		GameOptions.instance.loadPreferences ();
	}

	public static void SavePreferences () {
		// Each key written here is read back in loadPreferences under the same name; booleans are
		// stored as ints, and the loader counts only 1 as true.
		PlayerPrefs.SetString ("displayResolution",  UIOptionsWindow.instance.displayResolution.getCurrentValue());
		PlayerPrefs.SetInt ("displayAO", UIOptionsWindow.instance.displayAO.isSelected.parseInt ());
		PlayerPrefs.SetInt ("displayFullscreen", UIOptionsWindow.instance.displayFullscreen.isSelected.parseInt ());
		PlayerPrefs.SetInt ("displayGlow", 	UIOptionsWindow.instance.displayGlow.isSelected.parseInt ());
		PlayerPrefs.SetFloat ("soundMaster", UIOptionsWindow.instance.soundMaster.value);
		PlayerPrefs.SetFloat ("soundSFX", UIOptionsWindow.instance.soundSFX.value);
		PlayerPrefs.SetFloat ("soundUI", UIOptionsWindow.instance.soundUI.value);
		PlayerPrefs.SetFloat ("soundMusic", UIOptionsWindow.instance.soundMusic.value);
		PlayerPrefs.SetFloat ("controlZoom", UIOptionsWindow.instance.controlZoom.value);
		PlayerPrefs.SetFloat ("controlRotate", UIOptionsWindow.instance.controlRotate.value);
		PlayerPrefs.SetString ("gameBorderThickness", UIOptionsWindow.instance.gameBorderThickness.getCurrentValue());
		LoadPreferences ();
	}

	void loadPreferences () {
		// Every setting falls back to a built-in default when its key was never saved, e.g. a
		// first run gets master 1, SFX 0.75, UI 0.25 and music 0.6.
		if (PlayerPrefs.HasKey ("displayResolution")) {
			displayResolution = PlayerPrefs.GetString ("displayResolution");
		} else {
			displayResolution = Screen.currentResolution.ToString();
		}
		if (PlayerPrefs.HasKey ("displayAO")) {
			displayAO = PlayerPrefs.GetInt ("displayAO") == 1;
		} else {
			displayAO = true;
		}
		if (PlayerPrefs.HasKey ("displayGlow")) {
			displayGlow = PlayerPrefs.GetInt ("displayGlow") == 1;
		} else {
			displayGlow = true;
		}
		if (PlayerPrefs.HasKey ("displayFullscreen")) {
			displayFullscreen = PlayerPrefs.GetInt ("displayFullscreen") == 1;
		} else {
			displayFullscreen = true;
		}
		if (PlayerPrefs.HasKey ("soundMaster")) {
			soundMaster = PlayerPrefs.GetFloat ("soundMaster");
		} else {
			soundMaster = 1f;
		}
		if (PlayerPrefs.HasKey ("soundSFX")) {
			soundSFX = PlayerPrefs.GetFloat ("soundSFX");
		} else {
			soundSFX = 0.75f;
		}
		if (PlayerPrefs.HasKey ("soundUI")) {
			soundUI = PlayerPrefs.GetFloat ("soundUI");
		} else {
			soundUI = 0.25f;
		}
		if (PlayerPrefs.HasKey ("soundMusic")) {
			soundMusic = PlayerPrefs.GetFloat ("soundMusic");
		} else {
			soundMusic = 0.6f;
		}
		if (PlayerPrefs.HasKey ("controlZoom")) {
			controlZoom = PlayerPrefs.GetFloat ("controlZoom");
		} else {
			controlZoom = 0.5f;
		}
		if (PlayerPrefs.HasKey ("controlRotate")) {
			controlRotate = PlayerPrefs.GetFloat ("controlRotate");
		} else {
			controlRotate = 0.5f;
		}
		if (PlayerPrefs.HasKey ("gameBorderThickness")) {
			gameBorderThickness = PlayerPrefs.GetString ("gameBorderThickness");
		}
		else {
			gameBorderThickness = "Solid 1px";
		}
		ApplyPreferences();
	}

	public static void ApplyPreferences () {
		// The resolution string is read as space-separated tokens with width first and height
		// third, as in "1920 x 1080 @ 60Hz" giving 1920 and 1080; a saved value in another shape
		// makes int.Parse throw before any later setting is applied.
		string[] res = instance.displayResolution.Split(' ');
		Screen.SetResolution (int.Parse (res [0]), int.Parse (res [2]), instance.displayFullscreen);
		instance.postProcessingProfile.ambientOcclusion.enabled = instance.displayAO;
		// Only bloom components present in the scene at this moment are switched, which is why
		// loading is repeated on every scene change.
		AmplifyBloom.AmplifyBloomBase[] ba = FindObjectsOfType<AmplifyBloom.AmplifyBloomBase> ();
		foreach (AmplifyBloom.AmplifyBloomBase b in ba) {
			b.enabled = instance.displayGlow;
		}
		GameMusic.RefreshVolume ();
		// The border preset is skipped when the scene has no highlighting renderer.
		HighlightingSystem.HighlightingRenderer hsb = FindObjectOfType<HighlightingSystem.HighlightingRenderer> ();
		if (hsb) {
			hsb.LoadPreset (instance.gameBorderThickness);
		}
	}
}
