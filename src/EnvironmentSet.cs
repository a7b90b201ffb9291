/*
 * Holds sprite name lists set in the inspector, one per scrolling layer.
 */
using UnityEngine;

public class EnvironmentSet : MonoBehaviour {
    public string[] backgroundSet;
    public string[] midgroundSet;
    public string[] foregroundSet;
    public string[] groundgroundSet;
}
