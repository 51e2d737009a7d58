/*
 * Declares a unit that exposes a read-only Schedule property.
 */
namespace FluentScheduler
{
	public interface ITimeRestrictableUnit
	{
		Schedule Schedule { get; }
	}
}
