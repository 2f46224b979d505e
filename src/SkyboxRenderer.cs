/*
 * Sets up the environment of the current theme on Awake: fog, skybox, shadow distance, terrain
 * trees and splats, and vertex filtering of meshes under "Meshes". On its first Update it renders
 * the scene from a child camera into a cubemap, sets it as the texture of a shared skybox material
 * and can then load the Main scene. The static members load a theme's cubemap from six image
 * assets, apply it, or unload it. They share currentTex, currentTheme, skyMaterial and
 * asyncLoadInProgress across instances and scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SkyboxRenderer : MonoBehaviour {
	/// <summary>
	/// This is set for the whole run of a load coroutine, so ApplySkybox does not start a second
	/// load while one is in progress.
	/// </summary>
	public static bool asyncLoadInProgress = false;
	public static Cubemap currentTex = null;
	public static Material skyMaterial = null;

	/// <summary>
	/// -1 means no theme's cubemap is loaded. A matching index lets a load return early.
	/// </summary>
	static int currentTheme = -1;
	public bool proceedToGame = true;
	public int faceSize = 1024;
	public int forceTheme = -1;
	public bool writeToDisk;
	Camera camera;
	bool rendered;
	
	const string CACHE_VERSION = "0";
	static FileCache cache;
	
	void Awake() {
		if(forceTheme >= 0) ThemeInfo.SetTheme(forceTheme);
		// Set skyboxcamera to the theme that we're starting with
		camera = transform.Find("Front").GetComponent<Camera>();
		// The camera stays inactive so it only draws during Render.
		camera.gameObject.SetActive(false);
		var theme = ThemeInfo.current;
		RenderSettings.fogColor = theme.envFogColor;
		RenderSettings.fogStartDistance = theme.envFogStart;
		RenderSettings.fogEndDistance = theme.envFogEnd;
		if(theme.envSky != null) RenderSettings.skybox = theme.envSky;
		
	    QualitySettings.shadowDistance = 350.0f;
		
		if((theme.envTrees != null && theme.envTrees.Length > 0) || (theme.envSplats != null && theme.envSplats.Length > 0)) {
			// ModifyTerrain works on an instantiated copy, so the terrain asset itself is not
			// edited.
			Terrain.activeTerrain.terrainData = ModifyTerrain(Terrain.activeTerrain.terrainData, theme);
		}
		
		// remove mesh regions
		int flags = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);
		if(flags != 0) {
			GameObject meshRoot = GameObject.Find("Meshes");
			if(meshRoot != null) {
				MeshFilter[] meshFilters = meshRoot.GetComponentsInChildren<MeshFilter>();
				foreach(MeshFilter mf in meshFilters) {
					VertexFilter.RebakeMesh(mf, flags);
				}
			}
		}
	}
	
	TerrainData ModifyTerrain(TerrainData oldTerrain, ThemeInfo theme) {
		TerrainData newTerrain = Instantiate(oldTerrain) as TerrainData;

		// Trees
		if(theme.envTrees != null && theme.envTrees.Length > 0) {
			// The tree list is replaced wholesale, with one prototype per theme prefab.
			newTerrain.treePrototypes = Array.ConvertAll(theme.envTrees, x => new TreePrototype { prefab = x });
		}

		// Splats
		if(theme.envSplats != null && theme.envSplats.Length > 0) {
			Texture2D[] splats = theme.envSplats;
			var oldSplats = newTerrain.splatPrototypes;
			var newSplats = new SplatPrototype[oldSplats.Length];
			// The layer count stays at the old length. For example, with 4 old layers and 2 theme
			// textures, layers 0 and 1 take the new textures with their old settings and layers 2
			// and 3 are kept. Theme textures beyond the old count are ignored.
			for(int i = 0; i < oldSplats.Length; i++) {
				if(i < splats.Length) {
					newSplats[i] = new SplatPrototype();
					newSplats[i].metallic = oldSplats[i].metallic;
					newSplats[i].smoothness = oldSplats[i].smoothness;
					newSplats[i].specular = oldSplats[i].specular;
					newSplats[i].tileOffset = oldSplats[i].tileOffset;
					newSplats[i].tileSize = oldSplats[i].tileSize;
					newSplats[i].normalMap = oldSplats[i].normalMap;
					newSplats[i].texture = splats[i];
				}
				else {
					newSplats[i] = oldSplats[i];
				}
			}
			newTerrain.splatPrototypes = newSplats;
		}
		newTerrain.RefreshPrototypes();
		return newTerrain;
	}
	
	public static void ApplySkybox(int theme = -1) {
		// A synchronous load has no yields, so it finishes inside StartCoroutine before the next
		// line runs. During an async load the material is assigned now and gets its texture when
		// the load ends.
		if(currentTex == null && !asyncLoadInProgress) LoadFromResources(theme, false);
		if(skyMaterial != null) RenderSettings.skybox = skyMaterial;
	}
	
	public static void Unload(int exceptTheme = -1) {
		// A negative argument means the current theme. Nothing is released if the loaded cubemap
		// belongs to the theme being kept.
		if(exceptTheme < 0) exceptTheme = ThemeInfo.currentIndex;
		if(currentTheme == exceptTheme) {
			return;
		}
		// The texture is detached from the material before the cubemap is destroyed.
		if(skyMaterial != null) skyMaterial.SetTexture("_Tex", null);
		if(currentTex != null) Destroy(currentTex);
		currentTex = null;
		currentTheme = -1;
	}
	
	public static void LoadFromResources(int theme = -1, bool loadAsync = true, Action onLoaded = null) {
		if(cache == null) cache = new FileCache("skybake", CACHE_VERSION);
		if(theme < 0) {
			ThemeInfo.EnsureInit();
			theme = ThemeInfo.currentIndex;
		}
		// When the theme is already loaded, onLoaded is not called.
		if(currentTheme == theme) {
			return;
		}
		// A static method owns no MonoBehaviour, so the coroutine runs on Global.instance.
		Global.instance.StartCoroutine(LoadFromResourcesCo(theme, loadAsync, onLoaded));
	}
	
	static IEnumerator LoadFromResourcesCo(int theme, bool loadAsync, Action onLoaded) {
		asyncLoadInProgress = true;
		if(skyMaterial == null) {
			skyMaterial = new Material(Shader.Find("Custom/Skybox"));
			skyMaterial.name = "NewSky";
		}
		else {
			skyMaterial.SetTexture("_Tex", null);
		}
		
		int memTotal = SystemInfo.systemMemorySize;
		// systemMemorySize is in megabytes, and 0 is treated as not low. Up to 768 MB gives
		// 512-pixel RGB565 faces; otherwise the faces are 1024-pixel RGB24.
		bool lowMem = memTotal > 0 && memTotal <= 768;
		int size = lowMem ? 512 : 1024;
		TextureFormat format = lowMem ? TextureFormat.RGB565 : TextureFormat.RGB24;
		string themeName = ThemeInfoSet.instance.data[theme].name;
		// An existing cubemap is reused with the size and format it was created with.
		Cubemap cubemap = currentTex != null ? currentTex : new Cubemap(size, format, false);
		for(int i = 0; i < 6; i++) {
			byte[] tex = null;
			if(!loadAsync) {
				// Face i is read from the image named i under the theme's SkyBox folder, in
				// CubemapFace order from 0 to 5.
				tex = Resources.Load<TextAsset>(string.Format(Global.ResourceRoot + "/SkyBox/{0}/{1}.jpg", themeName, i)).bytes;
			}
			else {
				ResourceRequest request = Resources.LoadAsync<TextAsset>(string.Format(Global.ResourceRoot + "/SkyBox/{0}/{1}.jpg", themeName, i));
				yield return request;
				tex = ((TextAsset)request.asset).bytes;
			}
			
			// The 16×16 size is replaced by LoadImage. Only in low memory does the texture get a
			// mip chain and read mip level 1, so a 1024-pixel face yields 512-pixel data.
			Texture2D cacheTex = new Texture2D(16, 16, TextureFormat.RGB24, lowMem);
			cacheTex.LoadImage(tex);
			Color[] colors = cacheTex.GetPixels(lowMem ? 1 : 0);
			Destroy(cacheTex);
			cubemap.SetPixels(colors, (CubemapFace)i);
		}
		// All six faces are uploaded in one Apply after every face is filled.
		cubemap.Apply();
		currentTex = cubemap;
		currentTheme = theme;
		skyMaterial.SetTexture("_Tex", currentTex);
		asyncLoadInProgress = false;
		if(onLoaded != null) {
			onLoaded();
		}
	}
	
	static void FlipFace(Color[] colors, int faceSize) {
		for(int row = 0; row < faceSize/2; row++) {
			int otherRow = faceSize - 1 - row;
			for(int col = 0; col < faceSize; col++) {
				Color temp = colors[col + row * faceSize];
				colors[col + row * faceSize] = colors[col + otherRow * faceSize];
				colors[col + otherRow * faceSize] = temp;
			}
		}
	}
	
	void Render() {
		camera.gameObject.SetActive(true);
		
		Cubemap cubemap = currentTex != null ? currentTex : new Cubemap(faceSize, TextureFormat.RGB24, false);
		// If the render fails, both currentTex and skyMaterial are cleared, so ApplySkybox has no
		// material to assign.
		if(camera.RenderToCubemap(cubemap)) {
			currentTex = cubemap;
			currentTheme = ThemeInfo.currentIndex;
		}
		else {
			currentTex = null;
		}
		
		// apply to SkyBox Object
		if(currentTex != null) {
			if(skyMaterial == null) {
				skyMaterial = new Material(Shader.Find("Custom/Skybox"));
				skyMaterial.name = "NewSky";
			}
			skyMaterial.SetTexture("_Tex", currentTex);
		}
		else {
			skyMaterial = null;
		}
		
		camera.gameObject.SetActive(false);
		rendered = true;
	}
	
	void Update() {
		// The rendered flag limits the render to the first Update, and the Main scene load follows
		// in that same frame.
		if(rendered) return;
		Render();
		if(proceedToGame) SceneManager.LoadScene("Main");
	}
}
