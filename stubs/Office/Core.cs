// Stand-in for the Office core interop assembly (Microsoft.Office.Core): Excel's command bars, kept in memory.
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
	public enum MsoControlType { msoControlButton = 1 }
	public enum MsoButtonStyle { msoButtonCaption = 2 }
	public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

	public class CommandBars : Dictionary<string, CommandBar> { }

	public class CommandBar
	{
		public CommandBarControls Controls = new CommandBarControls();
	}

	public class CommandBarControls : List<CommandBarButton>
	{
		/// <summary>
		/// This stub ignores every argument and always appends a button, while Office inserts
		/// before position Before when that is given.
		/// </summary>
		public CommandBarButton Add(object Type, object Id, object Parameter, object Before, object Temporary)
		{
			var button = new CommandBarButton { controls = this };
			Add(button);
			return button;
		}
	}

	public class CommandBarButton
	{
		internal CommandBarControls controls;
		public string Caption;
		public MsoButtonStyle Style;
		public event _CommandBarButtonEvents_ClickEventHandler Click;

		public void Delete(object Temporary) => controls.Remove(this);

		/// <summary>Clicks the button.</summary>
		public void Execute()
		{
			bool cancel = false;
			Click?.Invoke(this, ref cancel);
		}
	}
}
