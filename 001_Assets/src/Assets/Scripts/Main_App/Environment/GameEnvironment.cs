using EnvKey = System.String;

namespace Ixviro.V1_1
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Raltero.Api;
using Ixviro.V1_1;
using ExtensionMethods;

// Allows tracking of descriptors (labels) representing the current environment,
// via an arbitrary number of named environments, each of which has zero or more
// descriptors that are in play at any given moment for that particular named environment.
//
// The intent is to provide a facility whereby we can monitor the current environment,
// comparing it with any given descriptor sets, when desired.

/// <summary>
///  Provides details about the current environment.
/// </summary>
public class GameEnvironment : MonoBehaviour
{
	private static GameEnvironment inst;

	///<summary> BuildSettingsInfoAsset is main config asset used here. </summary>
	public BuildSettingsInfoAsset buildSettings;

	/// <summary> Well-known environment that is present at all times. </summary>
	public EnvKey globalKey = "any";

	/// <summary> Special environment for timing concerns. </summary>
	public EnvKey timingKey = "timing";

	/// <summary> Environment for hardware display details. </summary>
	public EnvKey displayKey = "display";

	/// <summary> Environment about the currently active level. </summary>
	public EnvKey levelKey = "level";

	/// <summary> Environment about the currently active game. </summary>
	public EnvKey gameKey = "game";

	/// <summary> Environment about current hardware platform. </summary>
	public EnvKey platformKey = "platform";

	/// <summary> Whether we're in the dev or the prod environment. </summary>
	public EnvKey productionEnvironmentKey = "environment";

	/// <summary> Environment for Unity and compilation defines. </summary>
	public EnvKey definesKey = "defines";

	/// <summary> Environment for building information. </summary>
	public EnvKey buildKey = "build";

	/// <summary> Environment for user. </summary>
	public EnvKey userKey = "user";

	/// <summary> Environment for available services. </summary>
	public EnvKey servicesKey = "services";

	/// <summary> Environment for cgs configuration features. </summary>
	public EnvKey featuresKey = "features";

	/// <summary> Environment for cohorts. </summary>
	public EnvKey cohortsKey = "cohorts";

	/// <summary> Dictionary&lt;EnvKey, <see cref="Environment">Environment</see>&gt;:
	/// The set of named <see cref="Environment">Environment</see> objects. </summary>
	public Dictionary<EnvKey, Environment> environments = new Dictionary<EnvKey, Environment>(StringComparer.OrdinalIgnoreCase);

	// Cached key names for GetGroupKeys.
	private string[] groupKeysCache;

	/// <summary> Accesses (and creates, if necessary) the singleton <see cref="GameEnvironment">GameEnvironment</see> object. </summary>
	public static GameEnvironment Inst {
		get {
			if (inst == null) {
				inst = Create();
			}
			return inst;
		}
	}

	//!!! KEEP IN SYNCH WITH GameEnvironment.prefab
	protected static GameEnvironment Create()
	{
		GameObject geGO = new GameObject("GameEnvironment");
		SceneHelper.Immortalize(geGO);
		return geGO.AddComponent<GameEnvironment>();
	}

	void EnsureAllBuiltinKeysExist(){
		// we're just calling this for existence, we don't need to use the output
		GetEnvironment(globalKey);
		GetEnvironment(timingKey);
		GetEnvironment(displayKey);
		GetEnvironment(levelKey);
		GetEnvironment(gameKey);
		GetEnvironment(platformKey);
		GetEnvironment(productionEnvironmentKey);
		GetEnvironment(definesKey);
		GetEnvironment(buildKey);
		GetEnvironment(userKey);
		GetEnvironment(servicesKey);
		GetEnvironment(featuresKey);
		GetEnvironment(cohortsKey);
	}

	/// <summary>
	/// GetEnvironment:
	/// Returns the requested Environment object. If none is available,
	/// one will be created on the spot.
	/// </summary>
	/// <returns>The environment.</returns>
	/// <param name="name">Name.</param>
	public Environment GetEnvironment(EnvKey name) {
		Environment e;
		if (!environments.TryGetValue(name, out e)) {
			e = new Environment();
			environments.Add(name, e);
			groupKeysCache = null;
		}
		return e;
	}

	/// <summary>
	/// GetGroupKeys:
	/// Obtains an array of environment key's names.
	/// This array is cached. Don't modify it.
	/// </summary>
	/// <returns>The environment keys.</returns>
	public string[] GetGroupKeys() {
		if (groupKeysCache == null) {
			Dictionary<EnvKey, Environment>.KeyCollection k = environments.Keys;
			groupKeysCache = new string[k.Count];
			k.CopyTo(groupKeysCache, 0);
		}
		return groupKeysCache;
	}


	/// <summary>
	/// <para>AddEnvironmentDescriptor:
	/// Applies the specified descriptor to be present inside the environments by name.
	/// Any environment name that does not exist will be created.</para>
	/// <para>By default, separated by spaces " ", will be added as separate descriptors.
	/// By default, splits will be performed upon numeric and decimals: "abc0012.3" -> "abc0012" and ".3".</para>
	/// <para>By default, normalization of space-versus-no-space for "-_,/" characters upon applicable underlying descriptor "abc_def" -> "abc-def", "abc def".</para>
	/// <para>The default behaviors can be changed via AddEnvironmentDescriptor full API invocation/overloader.</para>
	/// <para>If none of the names is the global key, the descriptor is also added to the global environment.</para>
	/// </summary>
	public void AddEnvironmentDescriptor(object descriptorObj, params EnvKey[] environmentNames) {
		AddEnvironmentDescriptor(descriptorObj, true, 1, 6, environmentNames);
	}
	public void AddEnvironmentDescriptor(object descriptorObj, bool bothSpaceNormalizations, int minSeparatorSplit, int maxEntries, params EnvKey[] environmentNames) {
		foreach (EnvKey name in environmentNames) {
			GetEnvironment(name).Add(descriptorObj, bothSpaceNormalizations, minSeparatorSplit, maxEntries);
		}
		if (Array.IndexOf(environmentNames, globalKey) == -1) {
			GetEnvironment(globalKey).Add(descriptorObj, bothSpaceNormalizations, minSeparatorSplit, maxEntries);
		}
	}

	public bool CheckAreInEnvironment(string separatedDescriptors, EnvKey environmentName) {
		return GetEnvironment(environmentName).CheckAreInEnvironment(separatedDescriptors);
	}

	// Clear out whatever the specified environments' keys are, permitting
	// the setting of new keys from a clean slate.
	public void ClearEnvironmentDescriptor(params EnvKey[] environmentNames) {
		//NOTE: we must not remove global keys that have been added from constructs other than this one
		Environment empty = GetEnvironment("_empty"); // we never add to this, so it only ever holds the fixture keys
		Environment global = GetEnvironment(globalKey);
		foreach (EnvKey key in environmentNames) {
			Environment environment;
			if (environments.TryGetValue(key, out environment))
			{
				foreach (EnvKey k in environment.GetCurrentKeys()) {
					if (!empty.CheckIsInEnvironment(k)) {
						global.RemoveSpecificKey(k);
					}
				}
				environment.Clear();
			}
		}
	}


	/// <summary>
	/// Removes the environment descriptors.
	/// <seealso cref="AddEnvironmentDescriptor"/>
	/// </summary>
	/// <param name="descriptorObj">Descriptor object.</param>
	/// <param name="environmentNames">Environment names.</param>
	public void RemoveEnvironmentDescriptor(object descriptorObj, params EnvKey[] environmentNames) {
		RemoveEnvironmentDescriptor(descriptorObj, true, 1, 6, environmentNames);
	}
	public void RemoveEnvironmentDescriptor(object descriptorObj, bool bothSpaceNormalizations, int minSeparatorSplit, int maxEntries, params EnvKey[] environmentNames) {
		foreach (EnvKey name in environmentNames) {
			GetEnvironment(name).Remove(descriptorObj, bothSpaceNormalizations, minSeparatorSplit, maxEntries);
		}
		if (Array.IndexOf(environmentNames, globalKey) == -1) {
			GetEnvironment(globalKey).Remove(descriptorObj, bothSpaceNormalizations, minSeparatorSplit, maxEntries);
		}
	}


	/// <summary>
	/// Signals the environment descriptor for the next update frame.
	/// <seealso cref="AddEnvironmentDescriptor"/>
	/// </summary>
	/// <param name="descriptorObj">Descriptor object.</param>
	/// <param name="environmentNames">Environment names.</param>
	public void SignalEnvironmentDescriptor(object descriptorObj, params EnvKey[] environmentNames) {
		SignalEnvironmentDescriptor(descriptorObj, true, 1, 6, environmentNames);
	}
	public void SignalEnvironmentDescriptor(object descriptorObj, bool bothSpaceNormalizations, int minSeparatorSplit, int maxEntries, params EnvKey[] environmentNames) {
		UpdateMgr.InstGuaranteed.StartSequence(DoSignalEnvironmentDescriptor(descriptorObj, bothSpaceNormalizations, minSeparatorSplit, maxEntries, environmentNames), SequenceType.Normal, true);
	}

	IEnumerator DoSignalEnvironmentDescriptor(object descriptorObj, bool bothSpaceNormalizations, int minSeparatorSplit, int maxEntries, params EnvKey[] environmentNames) {
		AddEnvironmentDescriptor(descriptorObj, bothSpaceNormalizations, minSeparatorSplit, maxEntries, environmentNames);
		yield return null;
		if (!this) {
			yield break;
		}
		RemoveEnvironmentDescriptor(descriptorObj, bothSpaceNormalizations, minSeparatorSplit, maxEntries, environmentNames);
	}


	/// <summary>
	/// <para>AddChangeCallback:
	/// Adds a callback for the specified environment, which will be invoked
	/// upon change of the environment's descriptors.</para>
	/// <para>The environment object itself does not need to exist prior to this call.</para>
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="environmentNames">Environment names.</param>
	public void AddChangeCallback(Delegates.Action callback, params EnvKey[] environmentNames) {
		foreach (EnvKey name in environmentNames) {
			Environment environment = GetEnvironment(name);
			environment.onEnvironmentChanged += callback;
		}
	}

	/// <summary>
	/// AddChangeCallbackReverseCallingOrder:
	/// Adds a callback, which generally would be expected to be called LAST (after all others) in order when
	/// the environment is getting updated--except that it's been indicated that this callback should be called
	/// before others, too. Be careful using this. Callback will be added to a separate list, and this callback
	/// will be invoked explicitly before any normal callbacks upon notifying of environment change. Reverse
	/// order of insertion will be maintained: last callback in added will be first in reverse-notify list to be notified.
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="environmentNames">Environment names.</param>
	public void AddChangeCallbackReverseCallingOrder(Delegates.Action callback, params EnvKey[] environmentNames) {
		foreach (EnvKey name in environmentNames) {
			Environment environment = GetEnvironment(name);
			environment.onEnvironmentChangedReverseOrder.Add(callback);
		}
	}

	/// <summary>
	/// <para>RemoveChangeCallback:
	/// Removes a registered callback which is about to go away.</para>
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="environmentNames">Environment names.</param>
	public void RemoveChangeCallback(Delegates.Action callback, params EnvKey[] environmentNames) {
		foreach (EnvKey name in environmentNames) {
			Environment environment;
			if (environments.TryGetValue(name, out environment)) {
				environment.onEnvironmentChanged -= callback;
				environment.onEnvironmentChangedReverseOrder.Remove(callback);
			}
		}
	}

	/// <summary>
	/// <para>DisableChangeCallbacks:
	/// Disables ChangeCallbacks until they are re-enabled, so that multiple changes to environments
	/// can be batched into one.</para>
	/// <para>It is mandatory that a ReenableChangeCallbacks call be made after this method.</para>
	/// </summary>
	/// <param name="environmentNames"></param>
	public void DisableChangeCallbacks(params EnvKey[] environmentNames) {
		foreach (EnvKey name in environmentNames) {
			Environment environment = GetEnvironment(name);
			environment.DisableCallbacks();
		}
	}

	/// <summary>
	/// <para>ReenableChangeCallbacks:
	/// Re-enables ChangeCallbacks after they were disabled with DisableChangeCallbacks().</para>
	/// </summary>
	/// <param name="environmentNames"></param>
	public void ReenableChangeCallbacks(params EnvKey[] environmentNames) {
		foreach (EnvKey name in environmentNames) {
			Environment environment = GetEnvironment(name);
			environment.ReenableCallbacks();
		}
	}

	public bool IsEnvironmentLocked(EnvKey name) {
		if (name == platformKey || name == productionEnvironmentKey) {
			return permanentEnvironmentSet;
		}
		if (name == buildKey) {
			return buildEnvironmentSet;
		}
		if (name == definesKey) {
			return permanentEnvironmentSet && buildEnvironmentSet;
		}
		return false;
	}

	void Awake()
	{
		if (inst == null) { // make sure to check inst against null directly here, no this.Exists() check (unity destroyed object)
			inst = this;
		} else {
			// Destroy the component instead of the gameObject
			// (In case the gameObject is managing something else)
			Destroy(this);
			return;
		}
		TripeaksIAPManager.onPurchaseComplete += OnPurchase;
		SceneManager.activeSceneChanged += OnActiveSceneChanged;
		SetPermanentEnvironment();
		UpdateMgr.InstGuaranteed.StartSequence(DoCheckForRalteroApplicationCreation(), SequenceType.Normal, true);
		SetDisplayEnvironment();
		SignalEnvironmentDescriptor("OnAwake", timingKey);
		UpdateMgr.InstGuaranteed.StartSequence(DoUpdate(), SequenceType.Normal, true);
	}

	void Start() {
		OnActiveSceneChanged(new Scene(), SceneManager.GetActiveScene());
		SignalEnvironmentDescriptor("OnStart", timingKey);
	}

	private void OnActiveSceneChanged(Scene previousScene, Scene newScene) {
		if (UpdateMgr.isQuitting) return;
		DisableChangeCallbacks(levelKey);
		ClearEnvironmentDescriptor(levelKey);
		AddEnvironmentDescriptor(SceneManager.GetActiveScene().name, levelKey);
		ReenableChangeCallbacks(levelKey);
		SignalEnvironmentDescriptor("OnLevelWasLoaded", timingKey);
	}

	void OnDestroy()
	{
		if (inst == this) {
			inst = null;
		}
		RalteroApplication ralteroApplication = RalteroApplication.Instance;
		if (ralteroApplication != null) {
			IGameService gameService = ralteroApplication.GetService<IGameService>();
			if (gameService != null) {
				gameService.GameStateChanged -= OnGameStateChanged;
				gameService.ActiveGameChanged -= OnActiveGameChanged;
			}
			ISceneManager sceneManager = ralteroApplication.GetService<ISceneManager>();
			if (sceneManager != null) {
				sceneManager.SceneActivating -= OnSceneActivating;
				sceneManager.SceneActivated -= OnSceneActivated;
			}
			IUserService userService = ralteroApplication.GetService<IUserService>();
			if (userService != null) {
				userService.UserActivated -= OnUserActivated;
				userService.UserDeactivating -= OnUserDeactivating;
				userService.UserDeactivated -= OnUserDeactivated;
			}
		}
		SceneManager.activeSceneChanged -= OnActiveSceneChanged;
		TripeaksIAPManager.onPurchaseComplete -= OnPurchase;
	}

	IEnumerator DoUpdate() {
		prevScreenWidth  = Screen.width;
		prevScreenHeight = Screen.height;
		while (this) {
			int screenWidth  = Screen.width;
			int screenHeight = Screen.height;
			if (screenWidth != prevScreenWidth || screenHeight != prevScreenHeight) {
				prevScreenWidth  = screenWidth;
				prevScreenHeight = screenHeight;
				SetDisplayEnvironment();
			}
			yield return null;
		}
	}
	static int prevScreenWidth;
	static int prevScreenHeight;

	IEnumerator DoCheckForRalteroApplicationCreation() {
		while (this) {
			if (RalteroApplication.Instance != null) {
				OnRalteroApplicationCreated();
				break;
			}
			yield return null;
		}
	}

	private void OnRalteroApplicationCreated() {
		RalteroApplication application = RalteroApplication.Instance;
		application.ServiceAdded += OnServiceAdded;
		application.ServiceRemoved += OnServiceRemoved;
		foreach (Type type in application.Services) {
			object service = application.GetService(type);
			if (service != null) {
				OnServiceAdded(this, new Raltero.Utils.Services.ServiceChangeEventArgs(type, service));
			}
		}
	}

	void OnServiceAdded(object sender, Raltero.Utils.Services.ServiceChangeEventArgs scea) {
		object service = scea.Service;
		if (service is IRalteroConfiguration) { // IConfigAssetService is another IRalteroConfiguration.
			OnRalteroConfigurationAvailable(true);
		}
		if (service is IRalteroCohortsService) {
			OnRalteroCohortsAvailable(true);
		}
		if (service is IConfigAssetService) {
			OnConfigAssetsAvailable();
		}
		if (service is IGameService) {
			((IGameService)service).GameStateChanged += OnGameStateChanged;
			((IGameService)service).ActiveGameChanged += OnActiveGameChanged;
			OnActiveGameChangedTo(((IGameService)service).ActiveGame);
		}
		if (service is ISceneManager) {
			((ISceneManager)service).SceneActivating += OnSceneActivating;
			((ISceneManager)service).SceneActivated += OnSceneActivated;
		}
		if (service is IUserService) {
			((IUserService)service).UserActivated += OnUserActivated;
			((IUserService)service).UserDeactivating += OnUserDeactivating;
			((IUserService)service).UserDeactivated += OnUserDeactivated;
		}
		Type t = service.GetType();
		for (Type tt = t; tt != null; tt = tt.BaseType) {
			if (NotInSystemOrUnityNamespace(tt)) {
				AddEnvironmentDescriptor(tt.Name, servicesKey);
			}
		}
		foreach (Type i in t.GetInterfaces()) {
			if (NotInSystemOrUnityNamespace(i)) {
				AddEnvironmentDescriptor(i.Name, servicesKey);
			}
		}
	}

	private static bool NotInSystemOrUnityNamespace(Type type) {
		string ns = type.Namespace;
		return ns == null || !(ns.StartsWith("System") || ns.StartsWith("UnityEngine"));
	}

	void OnServiceRemoved(object sender, Raltero.Utils.Services.ServiceChangeEventArgs scea) {
		object service = scea.Service;
		if (service is IRalteroConfiguration) {
			OnRalteroConfigurationAvailable(false);
		}
		if (service is IRalteroCohortsService) {
			OnRalteroCohortsAvailable(false);
		}
		Type t = service.GetType();
		RemoveEnvironmentDescriptor(t.Name, servicesKey);
		foreach (Type i in t.GetInterfaces()) {
			RemoveEnvironmentDescriptor(i.Name, servicesKey);
		}
	}

	private void OnRalteroConfigurationAvailable(bool available) {
		Delegates.ActionWithReturn<bool, string> lookup = null;
		if (available) {
			lookup = IsFeatureMatch;
		}
		Environment env = GetEnvironment(featuresKey);
		env.lookupFunc = lookup;
		env.NotifyEnvironmentChanged();
	}
	private void OnRalteroCohortsAvailable(bool available) {
		Delegates.ActionWithReturn<bool, string> lookup = null;
		if (available) {
			lookup = IsCohortMatch;
		}
		Environment env = GetEnvironment(cohortsKey);
		env.lookupFunc = lookup;
		env.NotifyEnvironmentChanged();
	}

	private static bool IsFeatureMatch(string featureFilter) {
		if (featureFilter == null || featureFilter.Length == 0) {
			return true;
		}
		try {
			int colonIndex = featureFilter.IndexOf(':');
			if (colonIndex == -1) {
				colonIndex = featureFilter.Length;
			}
			string name  = featureFilter.Substring(0, colonIndex);
			string value = colonIndex >= featureFilter.Length ? "enabled" : featureFilter.Substring(colonIndex + 1);
			IRalteroConfiguration service = RalteroApplication.Instance.GetRequiredService<IRalteroConfiguration>();
			foreach (KeyValuePair<string,object> pair in service.ConfigurationData) {
				string k = pair.Key;
				if (string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) {
					object v = pair.Value;
					if (v == null) {
						continue;
					}
					if (v is bool) {
						bool shouldBeTrue = "enabled/on/true/1".IndexOf(value, StringComparison.OrdinalIgnoreCase) != -1;
						return (bool) v == shouldBeTrue;
					}
					return string.Equals(v.ToString(), value, StringComparison.OrdinalIgnoreCase);
				}
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
		return false;
	}

	private static bool IsCohortMatch(string cohortFilter) {
		if (cohortFilter == null || cohortFilter.Length == 0) {
			return true;
		}
		try {
			int colonIndex = cohortFilter.IndexOf(':');
			if (colonIndex == -1) {
				colonIndex = cohortFilter.Length;
			}
			string name  = cohortFilter.Substring(0, colonIndex);
			string value = colonIndex >= cohortFilter.Length ? "enabled" : cohortFilter.Substring(colonIndex + 1);
			IRalteroCohortsService service = RalteroApplication.Instance.GetRequiredService<IRalteroCohortsService>();
			foreach (KeyValuePair<string,object> pair in service.CohortsDictionary) {
				string key = pair.Key;
				if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase)) {
					Dictionary<string,object> cohort = pair.Value as Dictionary<string,object>;
					if (cohort == null) {
						continue;
					}
					string type = cohort.GetValueAs<string>("type");
					string svalue = cohort.GetValueAs<string>("value");
					if (type == null || svalue == null) {
						continue;
					}
					if (type == "boolean") {
						bool shouldBeTrue = "enabled/on/true/1".IndexOf(value, StringComparison.OrdinalIgnoreCase) != -1;
						return svalue == (shouldBeTrue ? "1" : "0");
					}
					return string.Equals(svalue, value, StringComparison.OrdinalIgnoreCase);
				}
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
		return false;
	}

	private void OnConfigAssetsAvailable() {
		if (!buildSettings) {
			OnBuildSettingsAssetAvailable(); // get it anyway.
		}
	}

	private void OnBuildSettingsAssetAvailable() {
		SetBuildEnvironment();
	}

	void OnSceneActivating(object sender, Raltero.Utils.Events.ValueChangedEventArgs<string> e) {
		AddEnvironmentDescriptor(e.Value, levelKey);
		SignalEnvironmentDescriptor("OnActivatingScene", timingKey);
	}

	void OnSceneActivated(object sender, Raltero.Utils.Events.ValueChangedEventArgs<string> e) {
		SignalEnvironmentDescriptor("OnActivatedScene", timingKey);
	}

	void OnGameStateChanged(object sender, GameStateEventArgs e) {
		OnGameStateChangedTo(e.GameState);
	}

	void OnGameStateChangedTo(GameActivationState state) {
		switch (state) {
			case GameActivationState.Unloaded:
				SignalEnvironmentDescriptor("OnGameLoading", timingKey);
				break;
			case GameActivationState.Loaded:
				SignalEnvironmentDescriptor("OnGameLoaded", timingKey);
				break;
			case GameActivationState.Starting:
				SignalEnvironmentDescriptor("OnGameStarting", timingKey);
				break;
			case GameActivationState.Started:
				SignalEnvironmentDescriptor("OnGameStarted", timingKey);
				break;
			case GameActivationState.Unloading:
				SignalEnvironmentDescriptor("OnGameUnloading", timingKey);
				break;
		}
	}

	void OnActiveGameChanged(object sender, ActiveGameEventArgs e) {
		OnActiveGameChangedTo(e.ActiveGame);
	}

	void OnActiveGameChangedTo(IGameDescriptor game) {
		DisableChangeCallbacks(gameKey);
		ClearEnvironmentDescriptor(gameKey);
		SetBuildEnvironmentGame(gameKey);
		if (game != null) {
			AddEnvironmentDescriptor(game.GameId, gameKey);
			AddEnvironmentDescriptor(game.Title, gameKey);
		}
		ReenableChangeCallbacks(gameKey);
		SignalEnvironmentDescriptor("OnActiveGameChanged", timingKey);
	}

	IUser loggedInUser; // cached user info when logged in.

	void OnUserActivated(object sender, Raltero.Utils.Events.ValueChangedEventArgs<IUser> e) {
		IUser user = e.Value;
		loggedInUser = user;
		RalteroUserInfo.SetIsPayerOverride(false, loggedInUser);
		DisableChangeCallbacks(userKey);
		ClearEnvironmentDescriptor(userKey);
		SetPermanentUserEnvironment();
		ReenableChangeCallbacks(userKey);
		SignalEnvironmentDescriptor("OnUserActivated", timingKey);
		SignalEnvironmentDescriptor("OnLogIn", timingKey);
	}

	void OnUserDeactivating(object sender, Raltero.Utils.Events.ValueChangedEventArgs<IUser> e) {
		loggedInUser = null;
		RemoveEnvironmentDescriptor("loggedin", userKey);
		SignalEnvironmentDescriptor("OnUserDeactivating", timingKey);
		SignalEnvironmentDescriptor("OnLogOut", timingKey);
	}

	void OnUserDeactivated(object sender, Raltero.Utils.Events.ValueChangedEventArgs<IUser> e) {
		RalteroUserInfo.SetIsPayerOverride(false, loggedInUser);
		loggedInUser = null;
		SignalEnvironmentDescriptor("OnUserDeactivated", timingKey); // do this right away in case any changes will be made by this anticipation -- any changes to the dictionary environments during this callback will get a 2nd callback in, okay?
		DisableChangeCallbacks(userKey);
		ClearEnvironmentDescriptor(userKey);
		SetPermanentUserEnvironment();
		ReenableChangeCallbacks(userKey);
	}
		
	void OnPurchase() {
		if (loggedInUser != null) {
			RalteroUserInfo.SetIsPayerOverride(true, loggedInUser);
			AddEnvironmentDescriptor("payer", userKey);
		}
	}

	bool permanentEnvironmentSet;

	public void SetPermanentEnvironment() {
			// general environment stuff
			AddEnvironmentDescriptor("android", platformKey);
			AddEnvironmentDescriptor("UNITY_ANDROID", definesKey);
			AddEnvironmentDescriptor("device", platformKey);
			AddEnvironmentDescriptor("RELEASE_BUILD", buildKey, definesKey);
			AddEnvironmentDescriptor("prod", productionEnvironmentKey);

			AddEnvironmentDescriptor(Application.platform, platformKey);
			AddEnvironmentDescriptor(DeviceInfo.IsDecent ? "decent" : "crappy", platformKey);
			AddEnvironmentDescriptor(SystemInfo.graphicsDeviceVersion, platformKey);
			AddEnvironmentDescriptor(SystemInfo.graphicsDeviceName, platformKey);
			AddEnvironmentDescriptor(SystemInfo.operatingSystem, platformKey);
			AddEnvironmentDescriptor(SystemInfo.deviceModel, platformKey);
			AddEnvironmentDescriptor(SystemInfo.deviceType, platformKey);
			SetPermanentUserEnvironment();

		if (buildSettings) {
			OnBuildSettingsAssetAvailable();
		}
		EnsureAllBuiltinKeysExist();
		permanentEnvironmentSet = true;
	}

	public void SetPermanentUserEnvironment() {
		// environment affected by events:
		if (loggedInUser != null) {
			AddEnvironmentDescriptor("loggedin", userKey);
			AddEnvironmentDescriptor(loggedInUser.IsGuest ? "guest" : "gartania", userKey);
			AddEnvironmentDescriptor(loggedInUser.UserID,   false, 0, 1, userKey);
			AddEnvironmentDescriptor(loggedInUser.Username, false, 0, 1, userKey);
			if (RalteroUserInfo.IsPayer(loggedInUser)) {
				AddEnvironmentDescriptor("payer", userKey);
			}
		}
		AddEnvironmentDescriptor(SystemInfo.deviceName, userKey);
		AddEnvironmentDescriptor(customUserName,   false, 0, 1, userKey);
	}
		

	/// <summary> SetDisplayEnvironment: keeps track of the dynamic hardware display environment: resolution and aspect ratio. </summary>
	private void SetDisplayEnvironment() {
		DisableChangeCallbacks(displayKey);
		ClearEnvironmentDescriptor(displayKey);
		int rw = DeviceInfo.ScreenWidth;

		int rh = DeviceInfo.ScreenHeight;
		int largerDimension = MathUtil.Max(rw, rh);

		if (largerDimension >= 1920) {
			AddEnvironmentDescriptor("hiRes", displayKey);
			AddEnvironmentDescriptor("highRes", displayKey);
			AddEnvironmentDescriptor("highResolution", displayKey);
		} else if (largerDimension >= 960) {
			AddEnvironmentDescriptor("standard", displayKey);
			AddEnvironmentDescriptor("standardRes", displayKey);
			AddEnvironmentDescriptor("standardResolution", displayKey);
			if (largerDimension >= 1440) {
				AddEnvironmentDescriptor("standardPlus", displayKey);
			} else {
				AddEnvironmentDescriptor("standardMinus", displayKey);
			}
		} else {
			AddEnvironmentDescriptor("loRes", displayKey);
			AddEnvironmentDescriptor("lowRes", displayKey);
			AddEnvironmentDescriptor("lowResolution", displayKey);
		}

		if (rw > rh) {
			AddEnvironmentDescriptor("landscape", displayKey);
		} else {
			if (rw < rh) {
				AddEnvironmentDescriptor("portrait", displayKey);
			} else {
				AddEnvironmentDescriptor("square", displayKey);
			}
		}
		ReenableChangeCallbacks(displayKey);
	}


	bool buildEnvironmentSet;

	private void SetBuildEnvironment() {
		if (buildSettings == null) {
			buildSettings = BuildSettingsInfoAsset.Inst;
		}
		if (buildSettings != null) {
			SetBuildEnvironmentGame(buildKey, gameKey);
			AddEnvironmentDescriptor("v" + buildSettings.bundleVersion, buildKey);
			if (buildSettings.svnRevision >= 0) {
				// v[semantic version]:
				AddEnvironmentDescriptor("v" + buildSettings.Version, buildKey);
			}
			// r[revision:svnbzr]:
			AddEnvironmentDescriptor("r" + buildSettings.svnRevision, buildKey);
			string[] scriptCompilationDefines = buildSettings.scriptCompilationDefines;
			foreach (string scriptCompilationDefine in scriptCompilationDefines) {
				// We'll consider "UNITY_EDITOR" to be uninteresting, and avoid filling up our logs with it.
				if (scriptCompilationDefine == "UNITY_EDITOR") {
					continue;
				}
				AddEnvironmentDescriptor(scriptCompilationDefine, false, 2, 4, definesKey);
			}
		}
		buildEnvironmentSet = true;
	}

	private void SetBuildEnvironmentGame(params EnvKey[] environmentNames) {
		if (buildSettings != null) {
			AddEnvironmentDescriptor(buildSettings.bundleIdentifier, false, 2, 5, environmentNames);
			AddEnvironmentDescriptor(buildSettings.productName, true, 0, 1, environmentNames);
		}
	}

	static string customUserName;

	public static void SetCustomUserName(string name) {
		if (name != null && name.Length == 0) {
			name = null;
		}
		if (inst) {
			inst.RemoveEnvironmentDescriptor(customUserName, inst.userKey);
			inst.AddEnvironmentDescriptor (name,              false, 0, 1, inst.userKey);
		}
		customUserName = name;
	}

	public static void StaticCleanup() {
		customUserName = null;
		inst = null;
	}


	public class Environment {
		public bool callbacksDisabled;

		public Delegates.ActionWithReturn<bool, string> lookupFunc;

		public char[] andSeparators = new char[]{'&',';',',',' '};
		public char[] orSeparators  = new char[]{'|'};
		char[] tempSeparator = new char[1];

		private Delegates.Action onEnvironmentChangedHandlers;
		public event Delegates.Action onEnvironmentChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add    { onEnvironmentChangedHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onEnvironmentChangedHandlers -= value; }
		}

		public bool CheckIsInEnvironment(string descriptor) {
			bool returnThis = true;
			if (descriptor.StartsWith("!") && descriptor.IndexOfAny(andSeparators) == -1 && descriptor.IndexOfAny(orSeparators) == -1) {
				descriptor = descriptor.Substring(1);
				returnThis = !returnThis;
			}
			bool ret = (CheckIsInEnvironmentInternal(descriptor) == returnThis);
			return ret;
		}

		private bool CheckIsInEnvironmentInternal(string descriptor){
			if (lookupFunc != null && lookupFunc(descriptor)) return true;
			bool b;
			lookup.TryGetValue(descriptor,out b);//false if doesn't exist
			return b;
		}

		// indicates whether every single one of the provided descriptors is present in our environment.
		private bool CheckAllInEnvironment(string[] descriptors) {
			if (descriptors == null) {
				return false;
			}
			foreach (string descriptor in descriptors) {
				if (!CheckAreInEnvironment(descriptor)) {
					return false;
				}
			}
			return true;
		}

		// indicates whether any single one of the provided descriptors is present in our environment.
		private bool CheckAnyInEnvironment(string[] descriptors) {
			if (descriptors != null) {
				foreach (string descriptor in descriptors) {
					if (CheckAreInEnvironment(descriptor)) {
						return true;
					}
				}
			}
			return false;
		}

		public bool CheckAreInEnvironment(string separatedDescriptors) {
			if (separatedDescriptors == null) return true;
			while (true) {
				separatedDescriptors = separatedDescriptors.Trim();
				if (separatedDescriptors.Length == 0) { // we've reached the end, probably exhausted a stack of parens
					return true;
				}

				if (CheckIsInEnvironment(separatedDescriptors)) { // Yay nonseparated string matches!
					return true;
				}
				if (separatedDescriptors[0] == '(' && GetParenEndIndex(separatedDescriptors, separatedDescriptors.Length, 0) == (separatedDescriptors.Length - 1)) {
					separatedDescriptors = separatedDescriptors.Substring(1, separatedDescriptors.Length - 2);
				} else {
					break;
				}
			}

			int nAnds = 0;
			foreach (char sep in andSeparators) {
				tempSeparator[0] = sep;
				string[] ands = TrySplit(separatedDescriptors, tempSeparator);
				if (ands != null) {
					++nAnds;
					if (CheckAllInEnvironment(ands)) { // Yay at least one ands match!
						return true;
					}
				}
			}
			if (nAnds > 1) {
				string[] ands = TrySplit(separatedDescriptors, andSeparators);
				if (ands != null) {
					if (CheckAllInEnvironment(ands)) { // Yay merged ands match!
						return true;
					}
				}
			}

			int nOrs =  0;
			foreach (char sep in orSeparators) {
				tempSeparator[0] = sep;
				string[] ors = TrySplit(separatedDescriptors, tempSeparator);
				if (ors != null) {
					++nOrs;
					if (CheckAnyInEnvironment(ors)) { // Yay at least one ors match!
						return true;
					}
				}
			}
			if (nOrs > 1) {
				string[] ors = TrySplit(separatedDescriptors, orSeparators);
				if (ors != null) {
					if (CheckAnyInEnvironment(ors)) { // Yay merged ors match!
						return true;
					}
				}
			}
			return false;
		}
		
		private static string[] TrySplit(string s, params char[] cSearch) {
			bool mark = false;
			int nOccurences = 1;
			int minFirst = 0;
			int maxLast = -1;
			int len = s.Length;
			for (int i = 0; i < len; ++i) {
				char cTest = s[i];
				if (cTest == '(') {
					i = GetParenEndIndex(s,len,i);
				} else if (Array.IndexOf(cSearch, cTest) != -1) {
					if (!mark) {
						mark = true;
						++nOccurences;
					}
					if (minFirst == 0) {
						minFirst = i;
					}
					maxLast = i;
					continue;
				}
				mark = false;
			}
			if (nOccurences < 2) {
				return null;
			}

			//note address are relative to the substring search loop they're used in:
			string[] ret = new string[nOccurences];
			mark = false;
			int lastIndex = 0;
			int nthSubstring = 0;
			for (int i = minFirst; i <= maxLast; ++i) {
				char cTest = s[i];
				if (cTest == '(') {
					i = GetParenEndIndex(s,len,i);
				} else if (Array.IndexOf(cSearch, cTest) != -1) {
					if (!mark) {
						mark = true;
						ret[nthSubstring++] = s.Substring(lastIndex, i - lastIndex);
					}
					lastIndex = i + 1;
					continue;
				}
				mark = false;
			}
			ret[nthSubstring] = s.Substring(lastIndex, len - lastIndex);
			return ret;
		}
		
		private static int GetParenEndIndex(string s, int len, int start) {
			int numClosingParensNeeded = 0;
			for (int i = start; i < len; ++i) {
				char c = s[i];
				if (c == '(') {
					++numClosingParensNeeded;
				}
				if (c == ')') {
					--numClosingParensNeeded;
				}
				if (numClosingParensNeeded == 0) {
					return i;
				}
			}
			return len;
		}


		
		public void Clear() {
			lookupFunc = null;
			if (lookup.Count > 2) { // More than our fixture pairs, then we'll call for a refresh.
				CallEnvironmentChangedCallbacks();
			}
			lookup.Clear();
			Add("any", false, 0, 1);
			Add("all", false, 0, 1);
		}


		public Dictionary<string, bool> lookup = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
		public List<Delegates.Action> onEnvironmentChangedReverseOrder = new List<Delegates.Action>();

		// Constructor.
		public Environment() {
			Clear();
		}

		public string[] GetCurrentKeys() { // removes are way more common than getters, and getters can be expensive :/
			Dictionary<string, bool>.KeyCollection k = lookup.Keys;
			string[] keys = new string[k.Count];
			k.CopyTo(keys, 0); // Enumeration of a Dictionary.KeyCollection with an array is O(N)
			return keys;
		}

		public string GetCurrentKeys(string separator) {
			string[] keys = GetCurrentKeys();
			ArrayHelper.Remove(ref keys, "any");
			ArrayHelper.Remove(ref keys, "all");
			return string.Join(separator, keys);
		}
		

		static bool IsDigitOrDecimal(char c) { return (c >= '0' && c <= '9') || c == '.'; }
		static bool IsLetter(char c) { return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'); }
		static bool IsSeparator(char c) { return c == ' ' || c == '-' || c == ',' || c == '/'; }

		private void AddOrRemove(object descriptorObj, bool bothSpaceNormalizations, int minSeparatorSplit, int maxEntries, bool add) {
			if (descriptorObj == null) {
				return;
			}
			string descriptor = descriptorObj.ToString();
			if (descriptor.StartsWith("!")) {
				descriptor = descriptor.Substring(1);
				add = !add;
			}
			char[] separators = {' ', '-', '_', ',', '/',
				'0', '1', '2', '3', '4',
				'5', '6', '7', '8', '9', '.'};

			int index = -1;
			int nEntriesAdded = 0;
			int seqNum = 0;
	
			if (nEntriesAdded < maxEntries) {
				while (nEntriesAdded < maxEntries - 1) {
					index = descriptor.IndexOfAny(separators, index + 1);
					// annoying exceptions to the allowed splits:
					while (index >= 0 && IsDigitOrDecimal(descriptor[index]) && (index < 2 || (!IsLetter(descriptor[index - 1]) || IsSeparator(descriptor[index - 2])))) {
						index = descriptor.IndexOfAny(separators, index + 1);
					}

					if (index == -1) {
						break; // we're done splitting and the remaining string will suffice (below)
					}
					seqNum++;
					if ((seqNum >= minSeparatorSplit) && (seqNum <= maxEntries)) {
						AddOrRemoveSpecific(descriptor.Substring(0, index), add);
						++nEntriesAdded;
					}
				}
				AddOrRemoveSpecific(descriptor, add);
			}
	
			if (bothSpaceNormalizations && nEntriesAdded < maxEntries) {
				char[] subsep1 = {'-','_',',','/'};
				string d = descriptor;
				if (d.IndexOfAny(subsep1, 0) != -1) {
					foreach (char c in subsep1) {
						d = d.Replace(c.ToString(), " ");
					}
					AddOrRemove(d, false, minSeparatorSplit, maxEntries - nEntriesAdded, add); // will use a normal split for any whitespaces added in this manner.
				}
			}
		}

		private void AddOrRemoveSpecific(string key, bool add) {
			if (add) {
				AddSpecificKey(key);
			} else {
				RemoveSpecificKey(key);
			}
		}

		public void Add(object descriptorObj, bool bothSpaceNormalizations, int minSeparatorSplit, int maxEntries) {
			AddOrRemove(descriptorObj, bothSpaceNormalizations, minSeparatorSplit, maxEntries, true);
		}

		public void Remove(object descriptorObj, bool bothSpaceNormalizations, int minSeparatorSplit, int maxEntries) {
			AddOrRemove(descriptorObj, bothSpaceNormalizations, minSeparatorSplit, maxEntries, false);
		}

		public void DisableCallbacks() {
			callbacksDisabled = true;
		}
		public void ReenableCallbacks() {
			if (callbacksDisabled) {
				callbacksDisabled = false;
				CallEnvironmentChangedCallbacks();
			}
		}

		public void NotifyEnvironmentChanged() {
			if (!callbacksDisabled) {
				CallEnvironmentChangedCallbacks();
			}
		}

		public void AddSpecificKey(string key) {
			bool b;
			if (!lookup.TryGetValue(key, out b) || (b == false)) {
				lookup[key] = true;
				if (!callbacksDisabled) {
					CallEnvironmentChangedCallbacks();
				}
			}
		}

		public void RemoveSpecificKey(string key) {
			bool b;
			if (lookup.TryGetValue(key, out b)) {
				lookup.Remove(key);
				if (b && !callbacksDisabled) {
					// removing a value that was stored as false (but name existed) should not call this.
					CallEnvironmentChangedCallbacks();
				}
			}
		}

		private void CallEnvironmentChangedCallbacks() {
			for (int i = onEnvironmentChangedReverseOrder.Count - 1; i >= 0; --i) {
				onEnvironmentChangedReverseOrder[i]();
			}
			if (onEnvironmentChangedHandlers != null) {
				onEnvironmentChangedHandlers();
			}
		}

	}
}
}
