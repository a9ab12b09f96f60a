/*
 * Lists no action, creation or extraction; ZipNone comes first, so it is the default value.
 */
namespace Evvevia
{
	public enum ZipAction
	{
		ZipNone,
		ZipCreation,
		ZipExtraction
	}
}
