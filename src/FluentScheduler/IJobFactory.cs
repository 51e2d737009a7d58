/*
 * Declares a factory that returns an IJob instance for a job type T.
 */
namespace FluentScheduler
{
	public interface IJobFactory
	{
		IJob GetJobInstance<T>() where T : IJob;
	}
}
