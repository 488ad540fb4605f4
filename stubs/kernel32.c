/* Stand-in for Windows' kernel32.dll: only QueryPerformanceCounter and QueryPerformanceFrequency,
   which SolriTo.PinballEngine's PerformanceCounter calls, counting nanoseconds of a monotonic clock.
   Built by SolriTo.PinballEngine/SolriTo.PinballEngine.csproj; SolriTo.PinballEngine.dll.config sends
   Mono's kernel32.dll calls here. */
#include <time.h>

int QueryPerformanceFrequency(long long *frequency)
{
	*frequency = 1000000000LL;
	return 1;
}

int QueryPerformanceCounter(long long *counter)
{
	struct timespec now;

	clock_gettime(CLOCK_MONOTONIC, &now);
	*counter = now.tv_sec * 1000000000LL + now.tv_nsec;
	return 1;
}
