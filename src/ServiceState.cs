namespace VxServer
{
	/// <summary>
	/// Current state of a service, from Stopped through Paused. NotFound is for a service that
	/// isn't installed.
	/// </summary>
	public enum ServiceState
	{
		NotFound,
		Stopped,
		StartPending,
		StopPending,
		Running,
		ContinuePending,
		PausePending,
		Paused
	}
}
