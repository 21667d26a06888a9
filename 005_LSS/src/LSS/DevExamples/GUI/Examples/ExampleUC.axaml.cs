/*
 * A dockable panel for editing example workspace data: a text, a number, a flat list of items, and
 * a list of groups that hold objects. In design mode the constructor fills AppContext.WEExamples
 * directly with sample data. The event handlers take the LockManager write lock for their whole
 * body and make changes by running commands through WindowContext or ApplicationController, not by
 * editing the model. Selection and value handlers do nothing while a command is already
 * processing. This stops control updates caused by a running command from issuing commands of
 * their own. The rename buttons open an EditNameDialog, and its confirmation callback builds the
 * change command from a duplicate of the target.
 */
namespace LSS.DevExamples.GUI.Examples
{
	using System;
	using Avalonia;
	using Avalonia.Controls;
	using Avalonia.Data;
	using Avalonia.LogicalTree;
	using Avalonia.Media;

	using LSS;
	using LSS.GUI;
	using LSS.GUI.Tools;
	
	using FenbeRa;
	using FenbeRa.GUIUtils;
	using FenbeRa.SystemUtils;
	using FenbeRa.Performance;
	
	using LSS.DevExamples;
	

	public partial class ExampleUC : DockWidget
	{	
		public ExampleUC()
		{			
			this.InitializeComponent(true);

			
			// True only inside the designer previewer, so the sample data below is written
			// straight into the model without commands and never reaches a running application.
			if (Design.IsDesignMode)
			{
				AppContext.WEExamples.ExampleWorkspaceObject.ExampleText = "Hello world";
				AppContext.WEExamples.ExampleWorkspaceObject.ExampleDoubleNumber = 987.654321d;

				// example item list
				AppContext.WEExamples.AddExampleListItem(new ExampleWorkspaceItem("Example 1", 123.21d));
				AppContext.WEExamples.AddExampleListItem(new ExampleWorkspaceItem("Example 2", 456.34d));
				AppContext.WEExamples.AddExampleListItem(new ExampleWorkspaceItem("Example 3", 789.77d));
				AppContext.WEExamples.AddExampleListItem(new ExampleWorkspaceItem("Example 4", 777.99d));
				
				// example list of groups
				ExampleGroup eg1 = new ExampleGroup("Group 1");
				eg1.AddObject(new ExampleWorkspaceItem("Object 1", 1.0));
				eg1.AddObject(new ExampleWorkspaceItem("Object 2", 2.0));
				eg1.AddObject(new ExampleWorkspaceItem("Object 3", 3.0));
				// Each group is filled before it is added, so group 2 arrives already holding five
				// objects.
				AppContext.WEExamples.AddGroup(eg1);

				ExampleGroup eg2 = new ExampleGroup("Group 2");
				eg2.AddObject(new ExampleWorkspaceItem("Object A", 12.3));
				eg2.AddObject(new ExampleWorkspaceItem("Object B", 23.4));
				eg2.AddObject(new ExampleWorkspaceItem("Object C", 45.6));
				eg2.AddObject(new ExampleWorkspaceItem("Object D", 56.7));
				eg2.AddObject(new ExampleWorkspaceItem("Object E", 67.8));
				AppContext.WEExamples.AddGroup(eg2);

				ExampleGroup eg3 = new ExampleGroup("Group 3");
				eg3.AddObject(new ExampleWorkspaceItem("Object X", 123.0));
				eg3.AddObject(new ExampleWorkspaceItem("Object Y", 456.0));
				AppContext.WEExamples.AddGroup(eg3);
				
				// selected item
				AppContext.SelExampleListItemIndex = 2;
			}
	        
	    }
	    
	    public override bool IsHelpVisible => true;
	    /// <summary>
	    /// Opens a relative documentation path through GUIUtils.OpenUrl, with ParentWindow as the
	    /// owner.
	    /// </summary>
	    public override void OnHelp()
	    {
		    string url = "docs/mapping/drawing/index.html#led-strip-settings";
		    
		    FenbeRa.GUIUtils.GUIUtils.OpenUrl(url, ParentWindow);
	    }
	        
	    /// <summary>
	    /// Left empty: this panel has no controls to refresh here.
	    /// </summary>
	    public override void UpdateControls()
	    {
	    }
	    
	    private void exampleTextBox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{							
			// PropertyChanged fires for every Avalonia property of the text box, so anything other
			// than Text is ignored.
			if (e.Property.Name != nameof(exampleTextBox.Text)) return;

			using var dummy1 = LockManager.Instance.WriteLock();

			// While a command runs, the text box may be updated by that command itself; returning
			// here keeps that update from issuing a second command.
			if (ApplicationController.GetInstance()!.CommandIsProcessing) return;

			// An unchanged value issues no command, so echoes of the model's own value are
			// dropped.
			if (AppContext.WEExamples.ExampleWorkspaceObject.ExampleText == exampleTextBox.Text) return;
			WindowContext.ExecuteCommand(new ChangeExampleTextAction(exampleTextBox.Text), false);
		}
	    	    
	    private void exampleNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
		{
			using var dummy1 = LockManager.Instance.WriteLock();

			if (ApplicationController.GetInstance()!.CommandIsProcessing) return;
			// NewValue is assumed non-null, and the exact comparison after the cast to double
			// skips values the model already holds.
			if (AppContext.WEExamples.ExampleWorkspaceObject.ExampleDoubleNumber == (double) e.NewValue!.Value) return;

			WindowContext.ExecuteCommand(new ExampleNumberCommand((double)e.NewValue!.Value), false); 
		}
		
		private void insertListItemButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var dummy1 = LockManager.Instance.WriteLock();

			// The new item copies whatever the text box and numeric box currently show.
			var newNode = new ExampleWorkspaceItem() {
				ExampleText = exampleTextBox.Text,
				ExampleDoubleNumber = (double)exampleNumericUpDown.Value!.Value,
			};

			// Read before the insert, so the count equals the index the appended item will get:
			// with 4 items the new one is selected at index 4.
			int nodeCount = ApplicationController.GetInstance()!.Context.WEExamples.ExampleList.Count;

			// The composite clears the list selection, inserts a copy of newNode, then selects
			// index nodeCount; the arguments are given in that order.
			WindowContext.ExecuteCommand(new CompositeCommand
				(new GroupRefArgument(ExampleLocation.ExampleWorkspaceObject),
					new SelectExampleListItemAction(-1),                    // prior to
					new ObjectArgument(newNode),                              // value to replicate
					new SelectExampleListItemAction(nodeCount),                             // index of created node
					true,
					"Insert new list item"
				), true
			);
		}
		
		private void removeListItemButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			// Each row's button carries its item in CommandParameter, and IndexOfNode turns it
			// into the list index the remove argument needs.
			var node = (sender as Button)!.CommandParameter as ExampleWorkspaceItem;
			int idx = AppContext.WEExamples.IndexOfNode(node!);

			WindowContext.ExecuteCommand(new CompositeCommand
			(new GroupRefArgument(ExampleLocation.ExampleWorkspaceObject),
				new SelectExampleListItemAction(-1),                        // prior to
				new ItemIndexArgument(idx),
				true,
				"Remove list item \"" + node!.ExampleText + "\""), true);
		}
		
		private void exampleListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			if (WindowContext.IsCommandProcessing()) return;
			// Deselection (no added items) and multi-selection are ignored, so only a single newly
			// selected item becomes a command.
			if (e.AddedItems.Count != 1) return;
			
			var node = e.AddedItems[0] as ExampleWorkspaceItem;
			int idx = AppContext.WEExamples.IndexOfNode(node!);
			
			WindowContext.ExecuteCommand(new CompositeCommand
				(new GroupRefArgument(ExampleLocation.ExampleWorkspaceObject),
					new SelectExampleListItemAction(idx),
					true,
					"Select \"" + node!.ExampleText  + "\""
				)	, false);
		}
		
		private void editExampleTextButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			var wnd = AppContext.LastOpenedWindow;
			var target = (sender as Button)!.CommandParameter as ExampleWorkspaceItem;
			
			// The target item is handed to the dialog and comes back as the second argument of
			// TargetNameConfirmed.
			var dialog = new EditNameDialog("Rename example text ", target!.ExampleText, target);
		    dialog.TargetNameConfirmed += EditExampleTextDialog_NameChanged;
		    
		    // The task from ShowDialog isn't awaited, so CenterDialogInParent runs right after the
		    // dialog opens.
		    dialog.ShowDialog(AppContext.LastOpenedWindow!);
		    CenterDialogInParent(dialog);
		}
		
		private void EditExampleTextDialog_NameChanged(string name, object? target)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			var node = target as ExampleWorkspaceItem;
			int idx = AppContext.WEExamples.IndexOfNode(node!);
			
			// A duplicate with the new text is passed to ChangeExampleObjectCommand, so the node
			// shown in the list is not modified by this handler.
			var newNode = node!.Duplicate();
			newNode.ExampleText = name!;
			
			ApplicationController.GetInstance()!.ExecuteCommand(new ChangeExampleObjectCommand(idx, newNode), ActionKind.None, true, false);
		}
		
		private void insertGroupListItemButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			// With 3 groups the new group is named "Group 4" and then selected at FirstIndex 3,
			// the index it gets when appended.
			int nodeCount = AppContext.WEExamples.ExampleGroups.Count;

			var newNode = new ExampleGroup() {
				Name = $"Group {nodeCount+1}",
			};

			// Here the selection is cleared first, the group inserted, and the group location then
			// set to the new group.
			WindowContext.ExecuteCommand(new CompositeCommand
				(new SelectExampleListItemAction(-1),                    // prior to
					new GroupRefArgument(ExampleLocation.ExampleWorkspaceObject),
					new InsertExampleGroupAction(newNode),                  // value to replicate
					new GroupRefArgument(new ExampleLocation() { FirstIndex = nodeCount }),                        // index of created node
					true,
					"Insert new group"
				), true
			);
		}
		
		private void removeGroupListItemButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			var node = AppContext.SelExampleGroup;
			// Without a selected group the button does nothing.
			if (node == null) return;
			
			// IndexOfGroup returns an ExampleLocation whose FirstIndex identifies the group to
			// remove.
			var location = AppContext.WEExamples.IndexOfGroup(node);
			WindowContext.ExecuteCommand(new CompositeCommand
			(new SelectExampleListItemAction(-1),                        // prior to
				new GroupRefArgument(ExampleLocation.ExampleWorkspaceObject),
				new RemoveExampleGroupAction(location.FirstIndex),
				true,
				"Remove name \"" + AppContext.SelExampleGroup.Name + "\""), true); 
		}
		
		private void addObjectListItemButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			var group = AppContext.SelExampleGroup;
			if (group == null) return;
			// The new object goes into the selected group at location.FirstIndex.
			var location = AppContext.WEExamples.IndexOfGroup(group);
			
			// With 2 objects in the group the new one is named "Object 3" and selected at
			// SecondIndex 2.
			int nodeCount = AppContext.SelExampleGroup.Objects.Count;

			var newNode = new ExampleWorkspaceItem() {
				ExampleText = $"Object {nodeCount+1}",
			};

			WindowContext.ExecuteCommand(new CompositeCommand
			(new SelectExampleListItemAction(-1),                    // prior to
				new GroupRefArgument(ExampleLocation.ExampleWorkspaceObject),
				new ObjectInsertArgument(location.FirstIndex, newNode),                  // value to replicate
				new GroupRefArgument(new ExampleLocation() { FirstIndex = location.FirstIndex, SecondIndex = nodeCount }),                        // index of created node
				true,
				"Insert new object"
			), true);
		}
		
		private void exampleGroupListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			if (WindowContext.IsCommandProcessing()) return;
			if (e.AddedItems.Count != 1) return;
			
			var node = e.AddedItems[0] as ExampleGroup;
			// The group's location becomes the group reference while the flat list selection is
			// cleared to -1.
			var location = AppContext.WEExamples.IndexOfGroup(node!);
			
			WindowContext.ExecuteCommand(new CompositeCommand
				(new SelectExampleListItemAction(-1),
					new GroupRefArgument(location),
					true,
					"Select \"" + node!.Name  + "\""
				)	, false);
		}
		
		private void exampleGroupObjectListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
		{
			using var dummy1 = LockManager.Instance.WriteLock();

			if (WindowContext.IsCommandProcessing()) return;
			if (e.AddedItems.Count != 1) return;
			
			var node = e.AddedItems[0] as ExampleWorkspaceItem;
			// IndexOfGroupObject yields a location holding both the group index and the object
			// index within it.
			var location = AppContext.WEExamples.IndexOfGroupObject(node!);
			
			WindowContext.ExecuteCommand(new CompositeCommand
				(new SelectExampleListItemAction(-1),
					new GroupRefArgument(location),
					true,
					"Select \"" + node!.ExampleText  + "\""
				)	, false);
			
			// Marks the routed SelectionChanged event handled, so it does not bubble on to
			// handlers on ancestor controls.
			e.Handled = true;
		}
		

		private void editGroupObjectTextButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			var wnd = AppContext.LastOpenedWindow;
			var target = (sender as Button)!.CommandParameter as ExampleWorkspaceItem;
			
			var dialog = new EditNameDialog("Rename example text ", target!.ExampleText, target);
		    dialog.TargetNameConfirmed += editGroupObjectTextDialog_NameChanged;
		    
		    dialog.ShowDialog(AppContext.LastOpenedWindow!);
		    CenterDialogInParent(dialog);
		}
		
		private void editGroupObjectTextDialog_NameChanged(string name, object? target)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			var node = target as ExampleWorkspaceItem;
			// The object is found by its group location, not by a flat list index as in the list
			// item rename.
			var location = AppContext.WEExamples.IndexOfGroupObject(node!);
			
			var newNode = node!.Duplicate();
			newNode.ExampleText = name!;
			
			// Same duplicate-and-replace pattern as the list item rename, using
			// ChangeExampleGroupAction with the group location.
			ApplicationController.GetInstance()!.ExecuteCommand(new ChangeExampleGroupAction(location, newNode), ActionKind.None, true, false);
		}
		
		private void removeGroupObjectButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
		{
			using var dummy1 = LockManager.Instance.WriteLock();
			
			var node = (sender as Button)!.CommandParameter as ExampleWorkspaceItem;
			// The row button's CommandParameter gives the object, and its group location tells
			// GroupObjectArgument which object to remove.
			var location = AppContext.WEExamples.IndexOfGroupObject(node!);
			
			WindowContext.ExecuteCommand(new CompositeCommand
			(new SelectExampleListItemAction(-1),                        // prior to
				new GroupRefArgument(ExampleLocation.ExampleWorkspaceObject),
				new GroupObjectArgument(location),
				true,
				"Remove group object \"" + node!.ExampleText + "\""), true);
		}
	}
}
