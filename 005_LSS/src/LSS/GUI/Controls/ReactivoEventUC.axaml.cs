/*
 * Shows and edits one ReactivoTrigger: its trigger index, condition, parameter, enabled flag and
 * command view. The edit handlers never change the bound trigger in place. Each builds a new
 * ReactivoTrigger that copies the unchanged fields and a clone of the command, then sends a
 * ChangeReactivoCommand through ApplicationHost.ExecuteCommand, using the trigger's position in
 * the device's ReactivoCommands list. Pointer presses send SelectReactivoCommand instead, and the
 * "selected" style class follows the window's SelectedReactivoCommands through a subscription made
 * on activation. Every handler takes LockManager's write lock first, and the edit handlers return
 * early before startup completes or while a command is processing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using LSS.Commands.Controls.Reactivos;
using LSS.Data.Controls;
using FenbeRa.SystemUtils;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace LSS.GUI.Controls
{
	public partial class ReactivoEventUC : ReactiveUserControl<MainViewModel>
	{
		/// <summary>
		/// Backing field, set only through the ReactivoEvent setter; while it is null the control
		/// shows no command view.
		/// </summary>
		private ReactivoTrigger reactivoEvent;

		public ReactivoEventUC()
		{
			InitializeComponent();
			// No trigger is assigned yet at this point, so this call only clears commandPanel.
			UpdateControls();
			this.WhenActivated(disposable =>
			{
				using var writeLock = LockManager.Instance.WriteLock();
				var windowContext = ApplicationHost.GetInstance().Context.LastOpenedWindow.WindowContext;
				// Restyles the control whenever the number of selected triggers in the last opened
				// window changes.
				windowContext.WhenAnyValue(x => x.SelectedReactivoCommands.Count)
				.Subscribe(x =>
				{
					using var writeLock = LockManager.Instance.WriteLock();
					UpdateSelectedStyle();
				});
			});
		}
		/// <summary>
		/// The setter drops incoming values while no window has been opened, because
		/// UpdateSelectedStyle dereferences LastOpenedWindow.
		/// </summary>
		public static readonly DirectProperty<ReactivoEventUC, ReactivoTrigger> ReactivoEventProperty =
			AvaloniaProperty.RegisterDirect<ReactivoEventUC, ReactivoTrigger>(
				nameof(ReactivoEvent), o => o.ReactivoEvent,
				(o, v) =>
				{
					using var writeLock = LockManager.Instance.WriteLock();
					if (ApplicationHost.GetInstance().Context.LastOpenedWindow == null)
						return;
					o.ReactivoEvent = v;
				}, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

		public ReactivoTrigger ReactivoEvent
		{
            get
            {
				return reactivoEvent;
            }
            set 
			{
				using var writeLock = LockManager.Instance.WriteLock();
				// Assigning the same instance returns here, so no second Command subscription is
				// added for it.
				if (reactivoEvent == value)
					return;
				reactivoEvent = value;
				SetAndRaise(ReactivoEventProperty, ref reactivoEvent, value);
				if (reactivoEvent != null)
				{
					// Rebuilds the command view whenever this trigger's Command is replaced.
					reactivoEvent.WhenAnyValue(x => x.Command)
						.Subscribe(x => {
							using var writeLock = LockManager.Instance.WriteLock();
							UpdateControls();
						});
				}
				UpdateSelectedStyle();
				UpdateControls();
			}
        }

		/// <summary>
		/// Looks the device up in the current context on every read.
		/// </summary>
		public ReactivoDevice Reactivo => ApplicationHost.GetInstance().Context.WEControls.Reactivo;
		/// <summary>
		/// Clears commandPanel, then adds one view built by the context for the trigger's command
		/// in edit mode; with a null trigger the panel stays empty.
		/// </summary>
		public void UpdateControls()
		{
            commandPanel.Children.Clear();
			if (reactivoEvent == null)
				return;

			var context = ApplicationHost.GetInstance().Context;
			Control commandControl = context.CreateCommandView(reactivoEvent.Command, ActionKind.Edit);
			commandPanel.Children.Add(commandControl);
		}

		/// <summary>
		/// Selection is checked by membership of this trigger in the window's collection. The
		/// Contains checks keep the class from being added twice or removed when absent.
		/// </summary>
		private void UpdateSelectedStyle()
		{
			var context = ApplicationHost.GetInstance().Context;
			var selectedClassName = "selected";
			if (context.LastOpenedWindow.WindowContext.SelectedReactivoCommands.Contains(reactivoEvent))
			{
				if (!Classes.Contains(selectedClassName))
					Classes.Add(selectedClassName);
			}
			else
			{
				if (Classes.Contains(selectedClassName))
					Classes.Remove(selectedClassName);
			}
		}
		/// <summary>
		/// A plain click sends this trigger's index with true. Ctrl or Meta makes the click toggle
		/// this trigger instead. The event is marked handled so enclosing controls do not also
		/// react to the press.
		/// </summary>
		protected override void OnPointerPressed(PointerPressedEventArgs e)
		{
			base.OnPointerPressed(e);
			using var writeLock = LockManager.Instance.WriteLock();
			
			bool multiSelectPressed = e.KeyModifiers.HasFlag(KeyModifiers.Control) ||
								e.KeyModifiers.HasFlag(KeyModifiers.Meta);
			
			var keyModifiers = e.KeyModifiers;
			
			var context = ApplicationHost.GetInstance().Context.WEControls;
			var reactivoControl = context.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
			int reactivoIndex = context.Controls.IndexOf(reactivoControl);
			int eventIndex = reactivoControl.ReactivoCommands.IndexOf(reactivoEvent);
			
			var windowContext = ApplicationHost.GetInstance().Context.LastOpenedWindow.WindowContext;
			
			if (multiSelectPressed)
			{
				// Deselecting rebuilds the selection without this trigger and sends it with true.
				// For example, if the selected triggers sit at indices 0, 2 and 5 and index 2 is
				// Ctrl-clicked, the list sent is [0, 5]. List.Remove drops only the first matching
				// index.
				if (windowContext.SelectedReactivoCommands.Contains(reactivoEvent))
				{
					// Find all currently selected indices
					var selectedIndices = new List<int>();
					foreach (var cmd in windowContext.SelectedReactivoCommands)
					{
						var idx = reactivoControl.ReactivoCommands.IndexOf(cmd);
						selectedIndices.Add(idx);
					}
					// Remove this one
					selectedIndices.Remove(eventIndex);
					ApplicationHost.GetInstance().ExecuteCommand(
						new SelectReactivoCommand(selectedIndices, true), ActionKind.None, true, false);
				}
				else
				{
					// A trigger that is not selected sends its single index with false, where a
					// plain click sends the same index with true.
					ApplicationHost.GetInstance().ExecuteCommand(
						new SelectReactivoCommand(eventIndex, false), ActionKind.None, true, false);
				}
			}
			else
			{
				ApplicationHost.GetInstance().ExecuteCommand(
					new SelectReactivoCommand(eventIndex, true), ActionKind.None, true, false);
			}
			
			e.Handled = true;
		}
		/// <summary>
		/// Replaces the trigger's command with a clone of the chosen combo item, so the item in the
		/// list is not shared with the trigger.
		/// </summary>
		private void commandComboBox_OnSelected(object sender, SelectionChangedEventArgs e)
		{
			using var writeLock = LockManager.Instance.WriteLock();
			if (!MainViewModel.GetStartupComplete())
				return;
			if (ApplicationHost.GetInstance().CommandIsProcessing)
				return;
			CommandBase2 reactivoCommand = commandCombobox.SelectedItem as CommandBase2;
			if (reactivoCommand == null)
				return;

			// Choosing the same command type as the current one is ignored, so its existing
			// settings are kept.
			if (reactivoEvent.Command.GetType() == reactivoCommand.GetType())
				return;

			var context = ApplicationHost.GetInstance().Context.WEControls;
			var reactivoControl = context.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
			int reactivoIndex = context.Controls.IndexOf(reactivoControl);
			int eventIndex = reactivoControl.ReactivoCommands.IndexOf(reactivoEvent);
			ReactivoTrigger newReactivo = new ReactivoTrigger(reactivoEvent.TriggerIndex, reactivoEvent.Condition, reactivoEvent.Parameter, reactivoEvent.IsEnabled, reactivoCommand.Clone());
			ApplicationHost.GetInstance().ExecuteCommand(
				new ChangeReactivoCommand(eventIndex, newReactivo), ActionKind.None, true, false);
		}
		/// <summary>
		/// The combo box's selected index is used directly as the new TriggerIndex; -1, meaning no
		/// selection, is ignored.
		/// </summary>
		private void triggerCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
		{
			using var writeLock = LockManager.Instance.WriteLock();
			if (!MainViewModel.GetStartupComplete())
				return;
			if (ApplicationHost.GetInstance().CommandIsProcessing)
				return;
			int index = triggerCombobox.SelectedIndex;
			if (index == -1)
				return;

			var context = ApplicationHost.GetInstance().Context.WEControls;
			var reactivoControl = context.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
			int reactivoIndex = context.Controls.IndexOf(reactivoControl);
			int eventIndex = reactivoControl.ReactivoCommands.IndexOf(reactivoEvent);
			// Returning when the index is unchanged keeps the combo box from issuing a change when
			// it is set to the current value.
			if (index == reactivoEvent.TriggerIndex)
				return;

			ReactivoTrigger newReactivo = new ReactivoTrigger(index, reactivoEvent.Condition, reactivoEvent.Parameter, reactivoEvent.IsEnabled, reactivoEvent.Command.Clone());
			ApplicationHost.GetInstance().ExecuteCommand(
				new ChangeReactivoCommand(eventIndex, newReactivo), ActionKind.None, true, false);
		}
		private void conditionCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
		{
			using var writeLock = LockManager.Instance.WriteLock();
			if (!MainViewModel.GetStartupComplete())
				return;
			if (ApplicationHost.GetInstance().CommandIsProcessing)
				return;
			int index = conditionCombobox.SelectedIndex;
			if (index == -1)
				return;
			var context = ApplicationHost.GetInstance().Context.WEControls;
			var reactivoControl = context.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
			int reactivoIndex = context.Controls.IndexOf(reactivoControl);
			int eventIndex = reactivoControl.ReactivoCommands.IndexOf(reactivoEvent);
			// The combo index is cast to ReactivoCondition, so item order must match the enum
			// values; for example, index 2 becomes (ReactivoCondition)2.
			if (index == (int)reactivoEvent.Condition)
				return;
			ReactivoTrigger newReactivo = new ReactivoTrigger(reactivoEvent.TriggerIndex, (ReactivoCondition)index, reactivoEvent.Parameter, reactivoEvent.IsEnabled, reactivoEvent.Command.Clone());
			ApplicationHost.GetInstance().ExecuteCommand(
				new ChangeReactivoCommand(eventIndex, newReactivo), ActionKind.None, true, false);
		}
		private void parameterNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
		{
			using var writeLock = LockManager.Instance.WriteLock();
			if (!MainViewModel.GetStartupComplete())
				return;
			if (ApplicationHost.GetInstance().CommandIsProcessing)
				return;
			if (reactivoEvent == null)
				return;

			// The decimal value is cast to int, which truncates toward zero, so 3.7 becomes 3; a
			// value that truncates to the current Parameter sends nothing.
			int newValue = (int)parameterNumericUpDown.Value.Value;
			if (reactivoEvent.Parameter == newValue)
				return;

			var context = ApplicationHost.GetInstance().Context.WEControls;
			var reactivoControl = context.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
			int reactivoIndex = context.Controls.IndexOf(reactivoControl);
			int eventIndex = reactivoControl.ReactivoCommands.IndexOf(reactivoEvent);
			ReactivoTrigger newReactivo = new ReactivoTrigger(reactivoEvent.TriggerIndex, reactivoEvent.Condition, newValue, reactivoEvent.IsEnabled, reactivoEvent.Command.Clone());
			ApplicationHost.GetInstance().ExecuteCommand(
				new ChangeReactivoCommand(eventIndex, newReactivo), ActionKind.None, true, false);
		}

		/// <summary>
		/// Sends a change only if the trigger is currently disabled, so checking the box for a
		/// trigger that is already enabled issues no command.
		/// </summary>
		private void activeCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var writeLock = LockManager.Instance.WriteLock();
			if (!MainViewModel.GetStartupComplete())
				return;
			if (ApplicationHost.GetInstance().CommandIsProcessing)
				return;
			if (reactivoEvent == null)
				return;

			var context = ApplicationHost.GetInstance().Context.WEControls;
			var reactivoControl = context.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
			int reactivoIndex = context.Controls.IndexOf(reactivoControl);
			int eventIndex = reactivoControl.ReactivoCommands.IndexOf(reactivoEvent);

			if (reactivoEvent.IsEnabled)
				return;

			ReactivoTrigger newReactivo = new ReactivoTrigger(reactivoEvent.TriggerIndex, reactivoEvent.Condition, reactivoEvent.Parameter, true, reactivoEvent.Command.Clone());
			ApplicationHost.GetInstance().ExecuteCommand(
			new ChangeReactivoCommand(eventIndex, newReactivo), ActionKind.None, true, false);
		}

		/// <summary>
		/// The mirror of activeCheckbox_Checked: it sends a change only if the trigger is currently
		/// enabled.
		/// </summary>
		private void activeCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var writeLock = LockManager.Instance.WriteLock();
			if (!MainViewModel.GetStartupComplete())
				return;
			if (ApplicationHost.GetInstance().CommandIsProcessing)
				return;
			if (reactivoEvent == null)
				return;

			var context = ApplicationHost.GetInstance().Context.WEControls;
			var reactivoControl = context.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
			int reactivoIndex = context.Controls.IndexOf(reactivoControl);
			int eventIndex = reactivoControl.ReactivoCommands.IndexOf(reactivoEvent);

			if (!reactivoEvent.IsEnabled)
				return;

			ReactivoTrigger newReactivo = new ReactivoTrigger(reactivoEvent.TriggerIndex, reactivoEvent.Condition, reactivoEvent.Parameter, false, reactivoEvent.Command.Clone());
			ApplicationHost.GetInstance().ExecuteCommand(
			new ChangeReactivoCommand(eventIndex, newReactivo), ActionKind.None, true, false);
		}
	}
}
