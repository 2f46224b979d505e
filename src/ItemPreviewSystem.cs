/*
 * Renders pooled preview models, or any given object, into a square render texture and can turn
 * the result into a sprite. Awake maps the pool's children to item types and creates the texture.
 * RenderItem fits the camera to the object and centres it. RenderSprite renders, copies the pixels
 * into a new texture, and returns the object to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemPreviewSystem : MonoBehaviour {

	public static ItemPreviewSystem instance;

	public enum ItemType{MaleCostume, FemaleCostume, Vehicle};

	private Dictionary<ItemType, ItemPreviewObject> itemPreviewPool = new Dictionary<ItemType, ItemPreviewObject>();

	private Transform spawnPoint;
	private Transform poolRoot;

	private Camera cam;

	public float renderEdgeWidth = 0.2f;

	/// <summary>
	/// Width and height in pixels of the render texture and of each sprite texture.
	/// </summary>
	private const int ITEM_TEX_SIZE = 512;

	private RenderTexture rTexture;

	private Rect spriteRect{ get { return new Rect(0, 0, rTexture.width, rTexture.height); } }

	void Awake () {

		cam = GetComponentInChildren<Camera>(true);

		rTexture = new RenderTexture(ITEM_TEX_SIZE, ITEM_TEX_SIZE, 16, RenderTextureFormat.ARGB32);

		cam.targetTexture = rTexture;

		spawnPoint = transform.Find("RenderPosition");

		poolRoot = transform.Find("Pool");

		for (int i = 0; i < poolRoot.childCount; i++){
			ItemPreviewObject o = poolRoot.GetChild(i).GetComponent<ItemPreviewObject>();
			// Maps pool children by order: child 0 is MaleCostume, 1 is FemaleCostume and 2 is
			// Vehicle. Each child needs an ItemPreviewObject.
			itemPreviewPool.Add((ItemType)i, o);
			o.Initialize();
		}

		instance = this;

	}

	public Texture RenderItem(GameObject item){

		Bounds bounds = FindItemBounds(item);

		Vector3 e = bounds.size;

		// A wider-than-tall object is sized by its width over the camera aspect; otherwise by its
		// height.
		float size = e.x > e.y ? e.x / cam.aspect : e.y;

		// Sets the field of view so half the size plus the margin fits at the camera's local z
		// distance. For height 2, margin 0.2 and distance 5 it is 2 * atan(1.2 / 5), about 27
		// degrees.
		cam.fieldOfView = 2.0f * Mathf.Atan((size * 0.5f + renderEdgeWidth) / cam.transform.localPosition.z) * Mathf.Rad2Deg;
		
		item.transform.SetParent(spawnPoint, false);
		// Moves the spawn point by minus the bounds centre, using bounds measured before the item
		// was moved.
		spawnPoint.position = new Vector3(-bounds.center.x, -bounds.center.y, transform.position.z);

		cam.enabled = true;

		// Making the render texture active lets ReadPixels in RenderSprite read from it.
		RenderTexture.active = rTexture;
		
		return rTexture;
		
	}

    public Sprite RenderSprite(GameObject item){

        RenderItem(item);

        Texture2D t = new Texture2D(ITEM_TEX_SIZE, ITEM_TEX_SIZE);

        // Renders once so the pixels are current before they are copied.
        cam.Render();
        
        t.ReadPixels(spriteRect, 0, 0);
        t.Apply();

        Release(item);

        // The pivot is centred and the sprite uses 100 pixels per unit.
        return Sprite.Create(t, spriteRect, Vector2.one/2, 100);

    }

    public Sprite RenderSprite(ItemType type, int index){

		ItemPreviewObject item = GetPreviewObject(type);

		item.GetComponent<ItemPreviewObject>().Skin(index);

		return RenderSprite(item.gameObject);

	}

	private Bounds FindItemBounds(GameObject item){

		Renderer[] rs = item.GetComponentsInChildren<Renderer>();
		// Starts from the first renderer and grows to include the rest, so the item needs at least
		// one renderer.
		Bounds bounds = rs[0].bounds;

		for (int i = 1; i < rs.Length; i++){
			bounds.Encapsulate(rs[i].bounds);
		}

		return bounds;

	}

	private ItemPreviewObject GetPreviewObject(ItemType type){
		ItemPreviewObject itemPreviewObject = itemPreviewPool[type];
		itemPreviewObject.gameObject.SetActive(true);
		return itemPreviewObject;
	}

	/// <summary>
	/// Deactivates the item and puts it back under the pool root for reuse.
	/// </summary>
	public void Release(GameObject item){
		item.SetActive(false);
		item.transform.SetParent(poolRoot);
	}

}
