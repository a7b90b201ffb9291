/*
 * Plain class with no members; it is not a MonoBehaviour component.
 */
using UnityEngine;

public class CrisisSystem {
}
