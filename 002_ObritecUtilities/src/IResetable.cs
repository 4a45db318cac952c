/*
 * Declares one Reset method, which ObjectPool calls on released objects.
 */
namespace Obritec.Utilities
{
	public interface IResetable
	{
		void Reset ();
	}
} // namespace Obritec.Utilities
