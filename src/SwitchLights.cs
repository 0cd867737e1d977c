/*
 * Switches a tavern between a dark and a bright baked lighting setup, driven by a networked flag
 * that marks the candle as lit. On network spawn it saves the scene's baked light probes and hooks
 * the interaction and variable callbacks. The server then restores the flag from a save, and the
 * dark setup is applied if the flag is false. Clicking the candle sends a server RPC, and the
 * server sets the flag on the third click. Each peer's change callback then swaps lightmaps,
 * probes, reflection probes, light objects and fog to bright. While the candle is unlit, entering
 * the tavern darkens the fog.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;
using AudioSettings = UnityEngine.AudioSettings;

public class SwitchLights : NetworkBehaviour
{
    public static SwitchLights Instance;
    
    /// <summary>
    /// Written by the server and restored from the save in LoadGame; its change to true switches
    /// every peer to bright lighting.
    /// </summary>
    public NetworkVariable<bool> candleWasLighted = new();

    [SerializeField] private bool isActive = true;

    [SerializeField] private float fogTavernEntranceDuration = 0.1f;
    [SerializeField] private float fogCandleDuration = 0.5f;
    
    [SerializeField] private List<GameObject> candleParticlesDefault = new List<GameObject>();
    [SerializeField] private List<ParticleSystem> candleParticlesBurst = new List<ParticleSystem>();
    [SerializeField] private List<GameObject> brightLightsContainer = new List<GameObject>();

    [Serializable]
    private class DarkLight
    {
        public Light light;
        public float intensity;
    }
    
    /// <summary>
    /// Lights whose contribution is written into the probes during the dark state; each entry's
    /// intensity divides that light's own intensity.
    /// </summary>
    [SerializeField] private List<DarkLight> darkBakedLights = new List<DarkLight>();
    
    [Serializable]
    private class LightmapSwitchData
    {
        [field: SerializeField]
        public Texture2D DirTexture { get; private set; }
        [field: SerializeField]
        public Texture2D ColorTexture { get; private set; }
        [field: SerializeField]
        public Texture2D ShadowmaskTexture { get; private set; }
        [field: SerializeField]
        public GameObject ReflectionProbe { get; private set; }
    }

    [SerializeField] private LightmapSwitchData darkData;
    [SerializeField] private LightmapSwitchData brightData;

    [SerializeField] private Interactive candleInteractive;

    private SphericalHarmonicsL2[] defaultLightProbes;

    [SerializeField] private ParticleSystem candleClickParticle;
    [SerializeField] private ParticleSystem candleDefaultParticle;
    [SerializeField] private GameObject godRaysContainer;
    /// <summary>
    /// Server-counted candle clicks; reaching 3 lights the candle.
    /// </summary>
    private NetworkVariable<int> clicksCount = new NetworkVariable<int>();

    [SerializeField] private float darkFogDensity;

    private void Awake()
    {
        Instance = this;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        
        if (!isActive)
        {
            return;
        }

        SaveDefaultLightProbes();
        SubscribeEvents();
        SetCandleInteract();

        if (IsServer)
        {
            // This runs after SubscribeEvents, so on the server a saved true value already reaches
            // OnCandleLight through the change callback.
            LoadGame();
        }
        
        
        // The default probes, captured above, are what the bright state restores after SetDark.
        if (!candleWasLighted.Value)
        {
            SetDark();
        }
    }

    private void LoadGame()
    {
        if (SaveManager.Instance.isLoadingGame  && SaveManager.Instance.saveData.savedTutorialTavernLight != null)
        {
            candleWasLighted.Value = SaveManager.Instance.saveData.savedTutorialTavernLight.candleWasLighted;
        }
    }

    private void OnCandleLight(bool previousValue, bool newValue)
    {
        // Only the change to true is handled; nothing here returns the tavern to the dark state.
        if (newValue)
        {
            SetLightmap(brightData);
            ToggleLights(true);
            DisableDarkFog(fogCandleDuration);
            // Restores the probes saved in OnNetworkSpawn.
            LightmapSettings.lightProbes.bakedProbes = defaultLightProbes;
            foreach (var p in candleParticlesBurst)
            {
                p.Play();
            }

            darkData.ReflectionProbe.SetActive(false);
            brightData.ReflectionProbe.SetActive(true);
            candleDefaultParticle.transform.DOScale(1f, 0.2f);
            candleInteractive.SetInteractParams(Interactive.Event.UseDown, false, "");
        }
    }
    
    private void EnableDarkNearFog()
    {
        DayNight.Instance.canChangeFogByTime = false;
        RenderSettings.fogColor = Color.black;
        // A zero duration sets the density at once. Time-driven fog is paused first so DayNight
        // does not overwrite the value.
        DOTween.To(() => RenderSettings.fogDensity, v => RenderSettings.fogDensity = v, darkFogDensity, 0f);
    }
    
    private void DisableDarkFog(float duration)
    {
        // Tweens back to the density DayNight gives for the current hour, and only then hands fog
        // control back to it. The fog color is not restored here.
        DOTween.To(() => RenderSettings.fogDensity, v => RenderSettings.fogDensity = v, DayNight.Instance.GetFogDensityByTime(), duration).OnComplete(() =>
        {
            DayNight.Instance.canChangeFogByTime = true;
        });
    }

    private void SetDark()
    {
        candleDefaultParticle.transform.localScale = Vector3.one * 0.3f;
        ToggleLights(false);
        SetLightmap(darkData);
        DisableLightProbes();
        darkData.ReflectionProbe.SetActive(true);
        brightData.ReflectionProbe.SetActive(false);
    }

    /// <summary>
    /// Replaces the whole lightmap array with this single entry, so afterwards only lightmap index
    /// 0 exists.
    /// </summary>
    private void SetLightmap(LightmapSwitchData data)
    {
        LightmapData lightMapData = new LightmapData
        {
            lightmapDir = data.DirTexture,
            lightmapColor = data.ColorTexture,
            shadowMask = data.ShadowmaskTexture
        };
     
        List<LightmapData> lightMapDatas = new List<LightmapData>();
        lightMapDatas.Add(lightMapData);
     
        LightmapSettings.lightmaps = lightMapDatas.ToArray();
    }


    private void DisableLightProbes()
    {
        // Rebuilds each probe from scratch: it is cleared, then lit only by the dark lights.
        // Assigning the array back at the end is what applies the edits.
        SphericalHarmonicsL2[] sh = LightmapSettings.lightProbes.bakedProbes;
        Vector3[] lightProbesPositions = LightmapSettings.lightProbes.positions;

        for (int i = 0; i < sh.Length; i++)
        {
            sh[i].Clear();
            
            foreach (var darkLight in darkBakedLights)
            {
                AddPointLight(lightProbesPositions[i], darkLight, ref sh[i]);
            }
        }

        LightmapSettings.lightProbes.bakedProbes = sh;
    }

    private void AddPointLight(Vector3 probePosition, DarkLight darkLight, ref SphericalHarmonicsL2 sh)
    {
        Vector3 toLight = darkLight.light.transform.position -  probePosition;
        
        // Squared distance over squared range. A probe at half the range gives 0.25, so falloff is
        // 1 / (1 + 6.25) ≈ 0.14; at the full range it is 1 / 26 ≈ 0.04, and at the light itself 1.
        float newDistance = Vector3.Dot(toLight, toLight) / (darkLight.light.range * darkLight.light.range);
        float distanceFalloff =  1.0f / (1.0f + 25f * newDistance);
        
        // Strength is the light's intensity divided by the configured value (2 / 4 = 0.5), times
        // the falloff.
        sh.AddDirectionalLight(toLight.normalized,  darkLight.light.color,  darkLight.light.intensity / darkLight.intensity * distanceFalloff);
    }
    
    private void ToggleLights(bool newValue)
    {
        for (var i = 0; i < brightLightsContainer.Count; i++)
        {
            brightLightsContainer[i].SetActive(newValue);
        }

        //Enable/Disable particles
        for (var i = 0; i < candleParticlesDefault.Count; i++)
        {
            candleParticlesDefault[i].SetActive(newValue);
        }

        // God rays show only in the dark state, the inverse of the bright lights and candle
        // particles.
        godRaysContainer.SetActive(!newValue);
    }

    private void SaveDefaultLightProbes()
    {
        defaultLightProbes = LightmapSettings.lightProbes.bakedProbes;
    }
    
    
    private void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseDown)
        {
            if (candleWasLighted.Value)
            {
                return;
            }
            // Clients never change the count directly. Any client may call this RPC, since
            // ownership is not required.
            InteractServerRpc();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void InteractServerRpc()
    {
        if (NetworkManager is not { IsListening: true })
        {
            return;
        }
        
        clicksCount.Value += 1;

        // With the hit sound in OnCandleClick, the first and second clicks play the candle hit;
        // the third click sets the flag and plays the lever sound.
        if (clicksCount.Value >= 3)
        {
            OnCandleLight();
        }
    }

    private void SetCandleInteract()
    {
        candleInteractive.SetInteractParams(Interactive.Event.UseDown, !candleWasLighted.Value, "");
    }

    public void OnCandleLight()
    {
        candleWasLighted.Value = true;
        Game.Instance.InvokeGameEvent(GameEvent.QuestEvent, (uint)QuestEvent.CandlelightLeverHasTurned, 1);
    }

    private void OnCandleClick(int previousValue, int newValue)
    {
        // Runs on every peer when the count changes; the particle plays only when the count
        // increases.
        if (newValue > previousValue)
        {
            candleClickParticle.Play();
        }

        if (newValue >= 3)
        {
            SoundManager.Instance.Play(SoundEvent.Lever, candleInteractive.transform.position);
        }
        else
        {
            SoundManager.Instance.Play(SoundEvent.CandleHit, candleInteractive.transform.position);
        }
    }


    public void OnTavernEnter()
    {
        // Both tavern hooks act only while the candle is unlit and the component is active.
        if (!candleWasLighted.Value && isActive)
        {
            EnableDarkNearFog();
        }
    }

    public void OnTavernExit()
    {
        if (!candleWasLighted.Value && isActive)
        {
            DisableDarkFog(fogTavernEntranceDuration);
        }
    }

    private void SubscribeEvents()
    {
        candleInteractive.onInteract += Interact;
        candleWasLighted.OnValueChanged += OnCandleLight;
        clicksCount.OnValueChanged += OnCandleClick;
    }
    
    public override void OnNetworkDespawn()
    {
        UnsubscribeEvents();
    }

    private void UnsubscribeEvents()
    {
        candleInteractive.onInteract -= Interact;
        candleWasLighted.OnValueChanged -= OnCandleLight;
        clicksCount.OnValueChanged -= OnCandleClick;
    }
}
