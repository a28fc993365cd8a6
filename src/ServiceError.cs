/*
 * Lists four error severity levels, numbered 0 (Ignore) through 3 (Critical).
 */
namespace VxServer
{
	public enum ServiceError
	{
		Ignore,
		Normal,
		Severe,
		Critical
	}
}
