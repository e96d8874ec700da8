/*
 * Dialog hooks for scripts: show a message, or ask for typed input.
 */
namespace UFE_DramedorFrontEnd.Scripting
{
	public interface UFE_IScriptDialogs
	{
		void ShowDialog(string x_message);
		T ShowInputDialog<T>(string x_message);
	}
}
