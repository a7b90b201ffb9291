/*
 * Subclass of Objective that adds no members of its own.
 */
using UnityEngine;

public class SecondaryObjective:Objective {
}
