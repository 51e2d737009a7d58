/*
 * Declares a unit that exposes a Schedule and a method mapping one DateTime to another.
 */
using System;

namespace FluentScheduler
{
	public interface IDayRestrictableUnit
	{
		Schedule Schedule { get; }

		DateTime DayIncrement(DateTime increment);
	}
}
