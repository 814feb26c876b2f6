/// <summary>
/// Types that take a Bomb through their single Explode method.
/// </summary>
public interface IExplodeObject
{
	void Explode(Bomb bomb);
}
