/*
 * Dock window that hosts an ExampleUC, which UC returns typed.
 */
using LSS.GUI;

namespace LSS.DevExamples.GUI.Examples
{
	public class ExampleDockWindow : ParentDockWindow
	{
		public ExampleDockWindow()
		{
			Content = new ExampleUC();
		}

		public ExampleUC UC => (ExampleUC)Content;
	}
}
