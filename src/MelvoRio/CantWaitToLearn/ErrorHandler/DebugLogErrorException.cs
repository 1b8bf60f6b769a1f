/*
 * Exception that carries a logged error's message together with the stack trace captured by the
 * log, and reports that trace as its own StackTrace and in ToString.
 */
namespace MelvoRio.CantWaitToLearn.ErrorHandler
{
	public class DebugLogErrorException : System.Exception
	{
		protected string stackTrace;
		public override string StackTrace => stackTrace;

		public DebugLogErrorException(string message, string stackTrace) : base(message)
		{
			this.stackTrace = stackTrace;
		}

		public override string ToString()
		{
			return string.Format("DebugLogErrorException - Message:{0}\nLog Stack Trace:{1}", Message, StackTrace);
		}
	}
}
