/*
 * Marks an object that can be switched to a frozen state.
 */
namespace UploadServiceCommon.Parsers
{
	public interface IFreezer
	{
		bool IsFrozen { get; }

		void Freeze();
	}
}
