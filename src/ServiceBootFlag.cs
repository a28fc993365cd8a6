/*
 * Names five service start modes, numbered 0 to 4 in declaration order.
 */
namespace VxServer
{
	public enum ServiceBootFlag
	{
		Start,
		SystemStart,
		AutoStart,
		DemandStart,
		Disabled
	}
}
