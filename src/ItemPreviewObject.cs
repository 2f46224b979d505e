/*
 * Base for pooled preview models that ItemPreviewSystem sets up once and reskins by index.
 */
using UnityEngine;

public abstract class ItemPreviewObject : MonoBehaviour {

	public abstract void Skin(int index);

	public virtual void Initialize(){} 

}
