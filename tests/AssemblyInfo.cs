using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class ThreadPoolSetup {
	/// <summary>The tests' peers and the in-process server block pool threads in reads, while every session polls on
	/// the pool: enough threads up front, so a session is never starved waiting for the pool to grow.</summary>
	[ModuleInitializer]
	internal static void Init() => ThreadPool.SetMinThreads(64, 64);
}
