/*
 * Classifies a message as Success, Warning or Error, numbered 0 to 2.
 */
namespace VxServer
{
	public enum TypeOfMessage
	{
		Success,
		Warning,
		Error
	}
}
