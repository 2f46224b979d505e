/*
 * Holds the ambient colours and one directional light used to bake lighting into vertex colours:
 * UseCurrentAmbient or the Set overloads fill the fields, then CalcLighting turns a normal into a
 * colour.
 */
using System;
using UnityEngine;

[Serializable]
public class LightBakeParams {
    public Color ambientTop, ambientMid, ambientBot;
    public Color lightColor;
    public Vector3 lightDir;

    public void UseCurrentAmbient() {
        ambientTop = RenderSettings.ambientSkyColor.linear;
        ambientMid = RenderSettings.ambientEquatorColor.linear;
        ambientBot = RenderSettings.ambientGroundColor.linear;
    }

    public void Set(Light light) {
        lightDir = -light.transform.forward;
        lightColor = light.color * light.intensity;
    }

    public void Set(Vector3 direction, Color color) {
    	lightDir = direction;
    	lightColor = color;
    }

    public Color CalcLighting(Vector3 normal) {
        float dotUp = normal.y;
        // Blends mid with top for upward normals and with bottom for downward ones; y = 1 gives
        // ambientTop, y = 0 gives ambientMid.
        Color ambientLighting = (dotUp > 0f) ? (ambientMid * (1f - dotUp) + ambientTop * dotUp) :
											   (ambientMid * (1f + dotUp) + ambientBot * -dotUp);
        Color diffLighting = lightColor * Mathf.Max(0f, Vector3.Dot(normal, lightDir));
        return ambientLighting.gamma + diffLighting;
    }
}
