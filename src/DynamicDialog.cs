/*
 * Wraps a PopupDialog's hierarchy of header, message text, image field and option buttons, all
 * found by path in the constructor, and fills them before passing the result callback to
 * PopupDialog.Show. One overload takes a sprite directly, another shows no image, and a third
 * builds everything from a DraranorMessages.Popup. That third overload fetches the icon from a URL
 * and maps the chosen index to the popup's button action or abort callback. Dismiss ends the
 * dialog with result -1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DynamicDialog
{
		// components
	protected PopupDialog popupDialog;
	private Text messageText;
	
	// headers
	private Text headerTxt;
	
	// images
	private ImageField messageImg;
	
	
	// buttons
	private GameObject headerObj;
    private GameObject[] buttonObjs;
    private Text[] buttonTxts;
    
	/// <summary>
	/// Holds separate Image components for plain and SDF sprites; Set enables exactly one of them,
	/// or hides the whole field when the sprite is null.
	/// </summary>
	private struct ImageField {
		private GameObject obj;
		private Image img;
		private Image sdf;
		
		public ImageField (Transform root){
			img = root.Find("Image").GetComponent<Image>();
			sdf = root.Find("SDF").GetComponent<Image>();
			obj = root.gameObject;
		}
		
		public void Set (Sprite sprite, bool isSdf){
			if (sprite == null){
				obj.SetActive(false);
				return;
			}
			
			img.enabled = !isSdf;
			sdf.enabled = isSdf;
			sdf.sprite = img.sprite = sprite;
			obj.SetActive(true);
		}
	}
	
	public DynamicDialog(Transform xForm)
	{
		popupDialog = xForm.GetComponent<PopupDialog>();
		
		var dialogXform = popupDialog.transform.Find("Dialog");
        headerObj = dialogXform.Find("Header").gameObject;
        headerTxt = headerObj.GetComponentInChildren<Text>(true);
        
        messageText = dialogXform.Find("Content/Text").GetComponent<Text>();
        
        messageImg = new ImageField(dialogXform.Find("Content/ImageField"));
        
        var buttonRoot = dialogXform.Find("Options");
        
        // The button count is fixed by the children under Options at construction time.
        buttonObjs = new GameObject[buttonRoot.childCount];
        buttonTxts = new Text[buttonRoot.childCount];

        for (int i=0; i<buttonRoot.childCount; i++)
        {
            buttonObjs[i] = buttonRoot.GetChild(i).gameObject;
            buttonTxts[i] = buttonObjs[i].GetComponentInChildren<Text>(true);
        }

    }
    public bool active
    {
    	get { return popupDialog.gameObject.activeSelf; }
    }

    public void Show(string header, string message, Sprite image, bool sdf, Action<int> result, params string[] options)
    {
        headerObj.SetActive(!string.IsNullOrEmpty(header));
        
        headerTxt.text = header;
        
        messageText.text = message;
        messageImg.Set(image, sdf);

		// Buttons beyond the number of options are left untouched here and keep whatever label
		// they had before.
		for (int i=0; i<buttonObjs.Length; i++){
			if (i >= options.Length) {
				continue;
			}
            buttonTxts[i].text = options[i];
        }
        
        popupDialog.Show(result);
    }
    
    public void Show(string header, string message, Action<int> result, params string[] options)
    {
    	Show(header, message, null, false, result, options);
    }
    
    /// <summary>
    /// Show the specified popup.
    /// </summary>
    /// <param name="popup">Structured popup deta from the cloud</param>
    public void Show (DraranorMessages.Popup popup)
    {
    	// set data relevant to this dialog instance
    	string header = popup.GetHead();
    	string message = popup.GetBody();
   	
		Sprite icon = null;
		// With an empty icon URL the image field is hidden at once; otherwise it is set from the
		// fetch callback.
		if (!string.IsNullOrEmpty(popup.icon.url)) {
    	    // start downloading the image for it
    	    DraranorMessages.imageCache.FetchSprite(popup.icon.url, sprite => {
    	        if (this == null) {
    	            return;
    	        }
		        icon = sprite;
		        messageImg.Set(sprite, popup.icon.sdf);
	        });
	    }
	    else {
	    	messageImg.Set(null, false);
	    }
	    
	    // create a callback for this message
	    Action<int> onClick = (int res) => {
	        // An index of 0 or more with a non-null action runs that button's action; -1 (as sent
	        // by Dismiss) or a button without an action falls through to onAbort. onClose runs
	        // afterward in every case when set.
	        if (res > -1 && popup.buttonActions != null && popup.buttonActions[res] != null) {
	            popup.buttonActions[res]();
	        }
	        else if (popup.onAbort != null) {
	            popup.onAbort();
	        }
	        
	        // permanently close this popup from any input
	        if (popup.onClose != null) {
	            popup.onClose();
	        }
	    };
        
        // Labels are translated through Translation.Str before being passed to the buttons.
        string[] buttonLabels = Array.ConvertAll(popup.buttonLabels, label => Translation.Str(label));
		// The icon is there if the fetch answered at once from the texture cache; otherwise the
		// field stays hidden until the fetched sprite arrives.
		Show(header, message, icon, popup.icon.sdf, onClick, buttonLabels);
	}
	
	public void Dismiss()
	{
		popupDialog.DismissWithResult(-1);
	}
}
