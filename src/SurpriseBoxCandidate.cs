/*
 * Candidate that also carries an animation type, which defaults to Fade.
 */
using UnityEngine;

public class SurpriseBoxCandidate:Candidate
{
	public SurpriseBoxCandidateAnimType animType = SurpriseBoxCandidateAnimType.Fade;
}
