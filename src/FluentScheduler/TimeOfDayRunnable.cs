/*
 * Internal enum with three values, numbered 0 to 2 in declaration order.
 */
namespace FluentScheduler
{
	internal enum TimeOfDayRunnable
	{
		TooEarly,
		CanRun,
		TooLate
	}
}
