/*
 * Drives the avatar customization screen: it shows one of two PlayerAvatar models, moves the main
 * camera between set viewpoints, and lets a mouse drag or the right gamepad stick spin both
 * models. Enabling the screen loads the saved body and name; disabling it restores the camera and
 * the global volume. Item widgets report edits through OnItemChanged, which writes the id into the
 * current avatar and may tween the camera to the face view. SaveSettings packs the name, body and
 * item ids into the app settings; Apply saves and then fires onClose, while Close fires onClose
 * without saving.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AvatarUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at the most recently awoken instance.
    /// </summary>
    public static AvatarUI Instance;
	bool _isStarted;
	
	/// <summary>
	/// Yaw that a mouse drag is measured from; it is updated on each mouse release and reset to 180
	/// in OnEnable.
	/// </summary>
	float _lastRotateAngleY = 180f;
	/// <summary>
	/// Degrees of yaw per pixel of horizontal mouse drag.
	/// </summary>
	float _mouseRotateMul = .25f;
	/// <summary>
	/// Degrees of yaw per frame at full right-stick deflection.
	/// </summary>
	float _gamepadRotateMul = 2f;

	// AVATARS
	[SerializeField] GameObject avatarsRoot;
	[SerializeField] PlayerAvatar maleAvatar, femaleAvatar;
	PlayerAvatar currentAvatar;

	// PROPS
	public byte body = 0; //0 - male, 1 - female

	/// <summary>
	/// Indexed by casting PlayerAvatar.ItemType, so the array order must follow that enum's order.
	/// </summary>
	[SerializeField] AvatarItemUI[] avatarItemUIs;

	// ACTIONS \\
	public Action onClose;

	// CAM POS
	[SerializeField] Transform camMain, camBody, camFace;
	/// <summary>
	/// 0 means the camera sits at camBody and 1 means camFace; the value lets the code tween only
	/// when the view actually changes.
	/// </summary>
	byte camPosState = 0; // 1 - face

	// GLOBAL VOLUME
	[SerializeField] GameObject globalVolume;
	[SerializeField] bool disableAvatarGlobalVolume;

	// NAME
	[SerializeField] TMP_InputField playerNameTextInput;

	// GAMEPAD
	[SerializeField] Selectable[] _avaSelectables;
	/// <summary>
	/// Index into _avaSelectables of the control the gamepad has focused.
	/// </summary>
	int _avaSelectedIndex = 0;

	// SEX TOGGLE
	[SerializeField] Toggle _sexToggle;
	[SerializeField] TextMeshProUGUI _sexToggleText;

	// MOUSE ROTATE
	bool _isLmbHold;
	/// <summary>
	/// Screen position where the drag began; the yaw is recomputed from it each frame instead of
	/// adding up per-frame deltas.
	/// </summary>
	Vector2 _lmbHoldStartPos;

    void Awake()
    {
        Instance = this;
		maleAvatar.Upd();
		femaleAvatar.Upd();
		currentAvatar = maleAvatar;

		// Without an assigned camMain, the camera's pose at Awake becomes the pose that OnDisable
		// returns it to.
		if (camMain == null)
		{
			var cm = new GameObject("CamMain");
			cm.transform.position = Camera.main.transform.position;
			cm.transform.rotation = Camera.main.transform.rotation;

			camMain = cm.transform;
		}
    }

	void Start()
	{
		playerNameTextInput.text = AppSettingsManager.Instance.appSettings.avatar.name;

		// The flag on Master keeps the random first-launch avatar from being generated and saved
		// more than once.
		if (Master.Instance.isFirstLaunch && !Master.Instance.isFirstLaunchAvatarRandomGenDone)
		{
			GenRandom();

			SaveSettings();

			Master.Instance.isFirstLaunchAvatarRandomGenDone = true;
		}
		// On the first activation OnEnable runs before Start, so this flag keeps OnEnable from
		// loading the name until Start has done it once.
		_isStarted = true;
	}

	void OnEnable()
	{
		if (_isStarted)
		{
			playerNameTextInput.text = AppSettingsManager.Instance.appSettings.avatar.name;
		}
		avatarsRoot.SetActive(true);
		// Shows the saved body and refreshes every item widget for it.
		SetAvatar(AppSettingsManager.Instance.appSettings.avatar.body);
		
		camPosState = 0;

		Camera.main.transform.position = camBody.position;
		Camera.main.transform.rotation = camBody.rotation;

		// avatar Universal 3D Volume
		if (globalVolume != null && disableAvatarGlobalVolume) 
		{
			globalVolume.SetActive(false);
		}

		// GAMEPAD
		_avaSelectedIndex = 0;
		// Gamepad navigation always restarts at the first control.
		_avaSelectables[0].Select();

		// SEX TOGGLE
		bool _isFemale = AppSettingsManager.Instance.appSettings.avatar.body == 1;
		string str = _isFemale ? "Female" : "Male";
		var lsHelper = new UnityEngine.Localization.LocalizedString("UI", str);
		_sexToggleText.text = lsHelper.GetLocalizedString();
		// The toggle's text and state follow the saved body, where 1 means female.
		_sexToggle.isOn = _isFemale;

		_lastRotateAngleY = 180f; // default
	}

	void OnDisable()
	{
		_avaSelectedIndex = 0;

		if (avatarsRoot != null)
		{
			avatarsRoot.SetActive(false);
		}

		// While the app is quitting, the camera and volume are left as they are.
		if (Master.Instance.isApplicationQuitting) 
		{
			return;
		}

		Camera.main.transform.position = camMain.position;
		Camera.main.transform.rotation = camMain.rotation;

		// Universal 3D Volume
		if (globalVolume != null && disableAvatarGlobalVolume)
		{
			globalVolume.SetActive(true);
		}
	}

	private void Update()
	{
		// GAMEPAD
		if (!AppSettingsManager.Instance.appSettings.input.disableGamepad)
		{
			GamepadInput();
		}

		MouseRotateUpd();
		
		if (Input.GetKeyDown(KeyCode.Escape)) 
		{
			Close();
		}
	}

	#region GAMEPAD
	void GamepadInput()
	{
		// Kept so that Select is only called when the index has moved.
		int lastIndex = _avaSelectedIndex;

		if (Gamepad.Instance.GetDpadDownDown() || Gamepad.Instance.GetLSDownDown())
		{
			// Steps down with wrap-around and skips controls whose objects are inactive. For
			// example, with four controls, index 3 and control 0 inactive, a down press lands on
			// 1.
			do
			{
				_avaSelectedIndex++;
				if (_avaSelectedIndex >= _avaSelectables.Length)
				{
					_avaSelectedIndex = 0;
				}
			} while (!_avaSelectables[_avaSelectedIndex].gameObject.activeInHierarchy);
		}
		else if (Gamepad.Instance.GetDpadUpDown() || Gamepad.Instance.GetLSUpDown())
		{
			do
			{
				_avaSelectedIndex--;
				if (_avaSelectedIndex < 0)
				{
					_avaSelectedIndex = _avaSelectables.Length - 1;
				}
			} while (!_avaSelectables[_avaSelectedIndex].gameObject.activeInHierarchy);
		}
		
		if (lastIndex != _avaSelectedIndex)
		{
			_avaSelectables[_avaSelectedIndex].Select();
		}

		#region rotate
		float axis = Input.GetAxis("RightHorizontal");
		if (axis != 0f)
		{
			// Both models turn together, so switching body keeps the same facing.
			maleAvatar.transform.Rotate(Vector3.up, axis * _gamepadRotateMul);
			femaleAvatar.transform.Rotate(Vector3.up, axis * _gamepadRotateMul);
		}
		#endregion
	}
	#endregion
	
	#region MOUSE
	void MouseRotateUpd()
	{
		// handle click
		if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
		{
			_isLmbHold = true;
			_lmbHoldStartPos = Input.mousePosition;
		}
		else if (_isLmbHold && Input.GetMouseButtonUp(0))
		{
			_isLmbHold = false;
			// The yaw reached becomes the base for the next drag.
			_lastRotateAngleY = maleAvatar.transform.rotation.eulerAngles.y;
		}

		if (_isLmbHold) // rotate
		{
			float offsetX = Input.mousePosition.x - _lmbHoldStartPos.x;

			var euler = maleAvatar.transform.rotation.eulerAngles;
			// Example: with a base of 180 and the cursor 200 px right of the start, the yaw is 180
			// - 200 * 0.25 = 130 degrees.
			euler.y = _lastRotateAngleY - offsetX * _mouseRotateMul;
			
			maleAvatar.transform.rotation = Quaternion.Euler( euler );
			femaleAvatar.transform.rotation = Quaternion.Euler( euler );

		}

	}
	#endregion

    void Upd()
    {
		foreach (var aui in avatarItemUIs)
		{
			// Gives each widget its label, the number of choices for its item type and the current
			// id.
			var itemId = currentAvatar.itemIds[(int)aui.itemType];
			byte countAll = (byte)currentAvatar.nhItems[(int)aui.itemType].nhItemArr.Length;
			aui.Set(aui.itemType.ToString(), countAll, itemId);
		}
    }

	public void SetAvatar(int v)
	{
		// cam pos normalize
		if (camPosState != 0)
		{
			// Returns from the face view to the body view before swapping models.
			Camera.main.transform.DOMove(camBody.position, 1f);
		}
		camPosState = 0;

		body = (byte)v;
		if (v == 0) // male
		{
			// Hides the previous model before showing the chosen one, so only one is active.
			currentAvatar.gameObject.SetActive(false);
			currentAvatar = maleAvatar;
			currentAvatar.gameObject.SetActive(true);

			// avaitem
			avatarItemUIs[(int)PlayerAvatar.ItemType.BrowsS].gameObject.SetActive(false); // buka
			avatarItemUIs[(int)PlayerAvatar.ItemType.BrowsI].gameObject.SetActive(true); // bruki
			avatarItemUIs[(int)PlayerAvatar.ItemType.BeardI].gameObject.SetActive(true); // boroda
		}
		else // female
		{
			currentAvatar.gameObject.SetActive(false);
			currentAvatar = femaleAvatar;
			currentAvatar.gameObject.SetActive(true);

			// avaitem
			avatarItemUIs[(int)PlayerAvatar.ItemType.BrowsS].gameObject.SetActive(true); // buka
			avatarItemUIs[(int)PlayerAvatar.ItemType.BrowsI].gameObject.SetActive(false); // bruki
			avatarItemUIs[(int)PlayerAvatar.ItemType.BeardI].gameObject.SetActive(false); // boroda
		}

		Upd();
	}
    public void OnItemChanged(PlayerAvatar.ItemType itemType, byte v)
    {
		var lastCamPosState = camPosState;
		// Head-area item types move the camera to camFace; all other types move it to camBody.
		switch (itemType)
		{
			case PlayerAvatar.ItemType.BrowsI:
			case PlayerAvatar.ItemType.BrowsS:
			case PlayerAvatar.ItemType.EyesS:
			case PlayerAvatar.ItemType.HairI:
			case PlayerAvatar.ItemType.BeardI:
			case PlayerAvatar.ItemType.HelmetI:
				camPosState = 1;
				break;
			default:
				camPosState = 0;
				break;
		}

		// Tweens only when the view changes, so repeated head edits don't restart the move.
		if (camPosState != lastCamPosState)
		{
			Camera.main.transform.DOMove(camPosState == 0 ? camBody.position : camFace.position, 1f);
		}

		// Writes the id and rebuilds the current model; the other model keeps its own ids.
		currentAvatar.itemIds[(int)itemType] = v;
		currentAvatar.Upd();
    }
	public void SaveSettings()
	{
		var a = new AppSettings.Avatar();
		// An empty name is also replaced in the input field, so the screen shows what is saved.
		if (playerNameTextInput.text == "")
		{
			playerNameTextInput.text = "Player";
		}
		a.name = playerNameTextInput.text;
		a.body = body;
		// Copies the first 21 item ids into the new settings record.
		Array.Copy(currentAvatar.itemIds, a.itemIds, 21); //! захардкод размера
		
		AppSettingsManager.Instance.newAppSettings.avatar = a;
		// Hands the record to the settings manager; the out result is discarded.
		AppSettingsManager.Instance.TrySettings(out _);
	}
	public void Apply()
	{
		SaveSettings();
		FmodManager.Instance.Play(SoundEvent.UIButton);
		// Close and Apply both fire onClose, but only Apply saves first.
		onClose?.Invoke();
	}
	public void Close()
	{
		onClose?.Invoke();
		FmodManager.Instance.Play(SoundEvent.UIButton);
	}

	public void OnSexToggle(bool v)
	{
		string str = v ? "Female" : "Male";
		var ls = new UnityEngine.Localization.LocalizedString("UI", str);
		_sexToggleText.text = ls.GetLocalizedString();

		// 1 selects the female model and 0 the male model.
		SetAvatar(v ? 1 : 0);
	}

	public void GenRandom()
	{
		// Randomizes only the visible model, then refreshes the widgets to its new ids.
		currentAvatar.GenRandom();

		Upd();

		FmodManager.Instance.Play(SoundEvent.UIButtonSort);
	}
}
