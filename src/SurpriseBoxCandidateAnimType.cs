/// <summary>
/// Surprise box candidate animation: fade, scale, or both at once.
/// </summary>
public enum SurpriseBoxCandidateAnimType
{
	Fade,
	Scale,
	ScaleAndFade
}
