/*
 * Declares the contract for a job: a single parameterless Execute method.
 */
namespace FluentScheduler
{
	public interface IJob
	{
		void Execute();
	}
}
