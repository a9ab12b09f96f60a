/*
 * Lists three path styles; Relative comes first, so default(EnumPathStyles) is Relative, not None.
 */
namespace Evvevia
{
	public enum EnumPathStyles
	{
		Relative,
		Full,
		None
	}
}
