/*
 * Script timing hooks for sleeping, waiting on a condition, pausing, naming a log file and
 * checking for a pending cancel.
 */
using System;

namespace UFE_DramedorFrontEnd.Scripting
{
	public interface UFE_IScriptSynchronization
	{
		void Sleep(int x_milliSeconds, bool x_verbose = false);
		void SleepUntil(Func<bool> x_predicate, bool x_verbose = false);
		void Pause(bool x_verbose = false);
		string LogFileName { get; set; }
		bool CheckPendingCancel();
	}
}
