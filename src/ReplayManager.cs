using UnityEngine;


// ReplayManager is a static class that makes it easy to start and stop recording
// at any point in your game.
//
// This class provides static members for convenience and does not have to exist in every scene.
public class ReplayManager : MonoBehaviour
{
	static ReplayManager instance;

	public static bool canRecord { get; private set; }
	public static bool isRecording { get; private set; }
	public static bool hasRecording { get; private set; }

	public static bool IsStarting()
	{
		return false;
	}

	public static void Init ()
    {
           
    }

	public static void StartRecording( bool enableMic = false)
	{
	}

	public static void StopRecording()
	{
	}



	/// <summary>
	/// Converts the anchor's bottom-left and top-right world corners to fractions of the screen
	/// before passing position and size on.
	/// </summary>
	public static void ShowUI( RectTransform anchor, System.Action callback = null )
	{
		// z is scaled by 0, so only screen x and y carry through.
		var s = new Vector3( 1/(float)Screen.width, 1/(float)Screen.height, 0 );
		Vector3[] corners = new Vector3[4];
		anchor.GetWorldCorners( corners );
		corners[0].Scale( s );
		corners[2].Scale( s );
		ShowUI( corners[0], corners[2] - corners[0], callback );
	}

	public static void ShowUI( Vector3 anchorPos, Vector3 anchorSize, System.Action callback = null )
	{
	}

	public static void Discard()
	{
	}
}
