using UnityEngine;

/// <summary>
/// Two-bone arm IK on the upper arm bone: bends the elbow and turns the arm so the hand reaches
/// target (a hand anchor on the steering wheel).
/// </summary>
public class ArmIK : MonoBehaviour
{
	public Transform target;

	Transform upperArm;
	Transform lowerArm;
	Transform hand;

	/// <summary>
	/// The bones are this object (UpperArm), its first child (LowerArm) and that child's first
	/// child (Hand), as in the driver rig.
	/// </summary>
	void Awake()
	{
		upperArm = transform;
		lowerArm = upperArm.GetChild(0);
		hand = lowerArm.GetChild(0);
	}

	/// <summary>
	/// Runs after animation, so the arm follows the target whatever the animator set.
	/// </summary>
	void LateUpdate()
	{
		if (target == null)
			return;

		Vector3 shoulder = upperArm.position;
		Vector3 elbow = lowerArm.position;
		Vector3 goal = target.position;
		float upperLength = Vector3.Distance(shoulder, elbow);
		float lowerLength = Vector3.Distance(elbow, hand.position);
		// A target out of reach leaves the arm stretched towards it; one too close, folded.
		float reach = Mathf.Clamp(Vector3.Distance(shoulder, goal), Mathf.Abs(upperLength - lowerLength) + 0.001f, upperLength + lowerLength - 0.001f);

		// Elbow: from its present angle to the one whose sides give that reach (law of cosines).
		Vector3 toShoulder = shoulder - elbow;
		Vector3 toHand = hand.position - elbow;
		float currentAngle = Vector3.Angle(toShoulder, toHand);
		float wantedAngle = Mathf.Acos(Mathf.Clamp((upperLength * upperLength + lowerLength * lowerLength - reach * reach) / (2f * upperLength * lowerLength), -1f, 1f)) * Mathf.Rad2Deg;
		Vector3 bendAxis = Vector3.Cross(toShoulder, toHand);
		// A straight arm has no bend plane of its own; the upper arm's forward axis gives one.
		if (bendAxis.sqrMagnitude < 1e-8f)
			bendAxis = Vector3.Cross(toShoulder, upperArm.forward);
		lowerArm.rotation = Quaternion.AngleAxis(wantedAngle - currentAngle, bendAxis.normalized) * lowerArm.rotation;

		// Shoulder: turn the whole arm so the hand points at the target.
		upperArm.rotation = Quaternion.FromToRotation(hand.position - shoulder, goal - shoulder) * upperArm.rotation;
	}
}
