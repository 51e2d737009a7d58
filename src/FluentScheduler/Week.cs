/*
 * Internal enum with five ordinal values from First to Last, numbered 0 to 4.
 */
namespace FluentScheduler
{
	internal enum Week
	{
		First,
		Second,
		Third,
		Fourth,
		Last
	}
}
