/*
 * Runs an endless worker loop calling ChatServer.Proc_VirtualServerToRealClient with its number,
 * sleeping iSleepTime milliseconds between calls, so it needs a dedicated thread.
 */
using System.Net;

namespace VxServer
{
	public class ThreadVirtualServer
	{
		private int iSleepTime;

		private int iNum;

		private EndPoint ep;

		public ThreadVirtualServer(int _iNum, int _iSleepTime)
		{
			iNum = _iNum;
			iSleepTime = _iSleepTime;
		}

		public void ThreadProc()
		{
			while (true)
			{
				ChatServer.Proc_VirtualServerToRealClient(iNum, ep);
				System.Threading.Thread.Sleep(iSleepTime);
			}
		}
	}
}
