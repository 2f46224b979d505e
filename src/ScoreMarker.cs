/*
 * Places one leaderboard name marker on a world section and snaps it to the ground. After Setup
 * parents and positions the marker, Calc casts rays downward to find the ground and draws a
 * ground-hugging line through the sampled heights. The marker destroys itself when its section is
 * torn down.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreMarker : MonoBehaviour {
	public LayerMask layerMask;
	public float yBias = 0.25f;
	Text displayText;
	void Awake() {
		// Only this fixed child path is searched, so the prefab must keep that hierarchy for Setup
		// to set the name.
		displayText = transform.Find("Canvas/UserMarker/Text").GetComponent<Text>();
	}
	public void Setup(WorldSection section, float zPos, string displayName) {
		displayText.text = displayName;
		transform.SetParent(section.transform);
		// The section calls TearDown when it goes away, so the marker never outlives its section.
		section.OnTearDown(TearDown);
		transform.position = new Vector3(0, 0, zPos);
		Calc();
	}
	void TearDown() {
		Destroy(gameObject);
	}
	void Calc() {
		RaycastHit hit = new RaycastHit();
		// The ray starts 1000 units above and reaches 2000 units down. On a miss the marker stays
		// at y 0 and the ground line is left unchanged.
		if(!Physics.Raycast(transform.position + Vector3.up * 1000, Vector3.down, out hit, 2000, layerMask)) return;
		transform.position = hit.point;
		var line = transform.Find("GroundLine").GetComponent<LineRenderer>();
		Vector3 p = transform.position;
		int count = 17;
		float[] yPos = new float[count];
		bool[] hits = new bool[count];
		int numHits = 0;
		for(int i = 0; i < count; i++) {
			// There are 17 probes at x offsets of 2*(8-i): i=0 gives +16, i=8 gives 0 and i=16
			// gives -16, so the line spans -16 to +16 in steps of 2.
			if(!Physics.Raycast(new Vector3(p.x + 2 * (8 - i), p.y + 100, p.z), Vector3.down, out hit, 200, layerMask)) continue;
			yPos[i] = hit.point.y - transform.position.y + yBias;
			hits[i] = true;
			numHits++;
		}
		// Missed probes are dropped rather than zeroed, so the line joins only the probes that
		// hit.
		line.positionCount = numHits;
		int ind = 0;
		for(int i = 0; i < count; i++) {
			if(!hits[i]) continue;
			line.SetPosition(ind++, new Vector3(2 * (8 - i), yPos[i], 0));
		}
	}
}
