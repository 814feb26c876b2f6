/// <summary>
/// Characters by name; costume config keys must match these spellings exactly.
/// </summary>
public enum Character
{
	ANNA,
	KRISTOFF,
	OLAF,
	SVEN,
	ELSA,
	MARSHMALLOW,
	Sophie
}
