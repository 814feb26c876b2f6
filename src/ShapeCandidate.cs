/*
 * Adds no members to Candidate; it only gives this candidate kind its own type.
 */
using UnityEngine;

public class ShapeCandidate:Candidate
{
	
}
