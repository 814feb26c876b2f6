/// <summary>
/// Three kinds of box content: promo, messages and costumes.
/// </summary>
public enum BoxContent
{
	Promo,
	Messages,
	Costumes
}
