/*
 * Delegate type for callbacks that receive a single bool named finish.
 */
using UnityEngine;

public delegate void RewardVideoComplete(bool finish);
