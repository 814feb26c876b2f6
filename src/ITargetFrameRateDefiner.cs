/// <summary>
/// One parameterless, void method, SetTargetFrameRate, for implementers to supply.
/// </summary>
public interface ITargetFrameRateDefiner
{
	void SetTargetFrameRate();
}
