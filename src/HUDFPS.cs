/*
 * Shows an average frame rate on the debug canvas. Readings are gathered every frame and published
 * once per updateInterval, coloured by how high the rate is.
 */
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
    public float updateInterval = 0.5f;

    private float accum = 0f;
    private int frames = 0;
    private float timeleft;

    void Start(){
        
        timeleft = updateInterval;

    }
    
    void Update(){

		timeleft -= Time.deltaTime;
		// Adds this frame's rate, scaled by timeScale. At timeScale 1 and a 1/60 s frame this adds
		// 60.
		accum += Time.timeScale / Time.deltaTime;
		++frames;

		// Interval ended - update DebugCanvas
		if (timeleft <= 0.0){

            // About 30 frames of 1/60 s in a 0.5 s interval sum to 1800, so the average is 60 and
            // the colour is green. Under 10 is red and under 30 is yellow.
            float fps = accum / frames;

            DebugCanvas.line1 = string.Format("FPS {0:F2}", fps);

            if (fps < 10){
                DebugCanvas.color1 = Color.red;
            }else if (fps < 30){
                DebugCanvas.color1 = Color.yellow;
            }
            else{
                DebugCanvas.color1 = Color.green;
            }

			// Reset
			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;

		}

	}

}
