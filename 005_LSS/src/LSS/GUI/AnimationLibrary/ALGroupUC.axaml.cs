/*
 * Shows one group of the animation library as a list of its animations, with buttons to rename,
 * remove, show or hide the group and drag-and-drop to reorder animations. Once activated, it keeps
 * its selected state in step with the application's selected library group. It also rebuilds or
 * re-filters the shown animations whenever the group's animation count changes. Each user action
 * takes LockManager's write lock and runs its change as a command through ApplicationController.
 * Drag over the list parses the dragged text, finds the insertion point among the shown animations
 * and marks the neighbouring items with margin style classes. Drop finds the insertion point in
 * library terms and runs a composite move command.
 */
namespace LSS.GUI.AnimationLibrary
{
    using Avalonia;
    using Avalonia.Collections;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Input;
    using Avalonia.Interactivity;
    using Avalonia.Media;
    using Avalonia.Rendering.Composition;
    using Avalonia.VisualTree;
    using LSS.GUI.Tools;
    using FenbeRa.FileUtils;
    using FenbeRa.GUIUtils;
    using FenbeRa.SystemUtils;
    using ReactiveUI;
    using Spectra;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Runtime.InteropServices;

    public partial class ALGroupUC : ChildWidget
    {
        /// <summary>
        /// Holds the selected and highlighted flags; the Highlighted property and the pointer
        /// handlers read and write it.
        /// </summary>
        private readonly SelectionContext_ selectionContext;
        /// <summary>
        /// The subscription is kept in a field rather than added to the activation disposable, so
        /// it lives until OnDispose releases it.
        /// </summary>
        private IDisposable subscriptionOfSelGroup;
        private IDisposable subscriptionOfAnimations;
        /// <summary>
        /// Backing field of AnimationGroup; it stays null until a group is bound and again after
        /// OnDispose.
        /// </summary>
        private AnimationLibraryUC.PresentedGroup animGroup;
        public ALGroupUC()
        {
            // Created before WhenActivated is registered, because the subscription callbacks write
            // to it.
            selectionContext = new SelectionContext_();
            this.WhenActivated(disposable => {
                // WhenAnyValue also emits the current value on subscribe, so the selected flag is
                // right from activation. It is then updated on every selection change.
                subscriptionOfSelGroup = AppContext.WhenAnyValue(x => x.SelLibGroup).Subscribe(x => {
                    // With no group bound, the control can never match the selected group.
                    if (animGroup == null)
                    {
                        SelectionContext.IsSelected = false;
                        return;
                    }
                    SelectionContext.IsSelected = AppContext.SelLibGroup == animGroup.Group;
                });

                // AnimationGroup.Group is read when the subscription is made, so a group must be
                // bound before the control is activated. Only count changes trigger a rebuild;
                // replacing an animation without changing the count does not.
                subscriptionOfAnimations = AnimationGroup.Group.WhenAnyValue(x => x.Animations.Count).Subscribe(x => {
                    // The group may have been cleared by the time the callback runs.
                    if (AnimationGroup == null)
                        return;
                    // While a color filter is active, the shown list is rebuilt with the enclosing
                    // library control's filter colors instead of the full list.
                    if(AnimationGroup.IsFilter)
                        AnimationGroup.Filter(this.AnimationLibraryUC.ColorFilter.Colors);
                    else
                        AnimationGroup.Update();
                });
            });
            InitializeComponent();
            // UpdateControls has an empty body here, so this call changes nothing yet.
            UpdateControls();

            // Drag Events.
            libraryAnimationsListBox.AddHandler(DragDrop.DropEvent, libraryAnimationsListBox_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // Direct and Bubble routing lets drops and drag-overs on inner list items reach these
            // handlers.
            libraryAnimationsListBox.AddHandler(DragDrop.DragOverEvent, libraryAnimationsListBox_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // On macOS no DragLeave handler is added, so margin styles there are cleared only by
            // the next DragOver or by Drop.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                libraryAnimationsListBox.AddHandler(DragDrop.DragLeaveEvent, libraryAnimationsListBox_DragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            }
        }

        #region Properties

        /// <summary>
        /// Writes through the property system go to the setter under the write lock. The default
        /// binding mode is one-way.
        /// </summary>
        public static readonly DirectProperty<ALGroupUC, AnimationLibraryUC.PresentedGroup> AnimationGroupProperty =
            AvaloniaProperty.RegisterDirect<ALGroupUC, AnimationLibraryUC.PresentedGroup>(
            "AnimationGroup",
            o => o.AnimationGroup,
            (o, v) => { using (LockManager.Instance.WriteLock()) o.AnimationGroup = v; },
            defaultBindingMode: BindingMode.OneWay);

        public AnimationLibraryUC.PresentedGroup AnimationGroup
        {
            get => animGroup;
            set
            {
                // Skipping equal values avoids raising a change notification when nothing changed.
                if (animGroup == value)
                    return;
                SetAndRaise(AnimationGroupProperty, ref animGroup, value);
            }
        }

        public static readonly DirectProperty<ALGroupUC, bool> HighlightedProperty =
            AvaloniaProperty.RegisterDirect<ALGroupUC, bool>(
            nameof(Boolean),
            o => o.Highlighted,
            (o, v) => { using (LockManager.Instance.WriteLock()) o.Highlighted = v; },
            defaultBindingMode: BindingMode.OneWay);

        public bool Highlighted
        {
            // The value lives in SelectionContext, not in a field of this control.
            get { return SelectionContext.IsHighlighted; }
            set
            {
                // Unchanged values return early, so SelectionContext is written only on a real
                // change.
                if(value == SelectionContext.IsHighlighted)
                    return;
                SelectionContext.IsHighlighted = value;
                bool highlighted = false;
                SetAndRaise(HighlightedProperty, ref highlighted, value);
            }
        }

        public bool CanDrag
        {
            get
            {
                // True only while a scene is open for editing and that scene is a LedStripScene; a
                // null scene also fails the type check.
                return (ApplicationController.GetInstance().Context.SceneForEdit != null && ApplicationController.GetInstance().Context.SceneForEdit is LedStripScene) ? true : false;
            }
        }

        #endregion

        /// <summary>
        /// Releases both subscriptions and then clears AnimationGroup, which goes through the
        /// setter and raises a property change.
        /// </summary>
        protected override void OnDispose()
        {
            // Each field is nulled after disposal, so a second OnDispose call does nothing.
            if (subscriptionOfSelGroup != null)
            {
                subscriptionOfSelGroup.Dispose();
                subscriptionOfSelGroup = null;
            }
            if (subscriptionOfAnimations != null)
            {
                subscriptionOfAnimations.Dispose();
                subscriptionOfAnimations = null;
            }
            AnimationGroup = null;
        }

        public override void UpdateControls()
        {

        }

        /// <summary>
        /// Walks up the visual tree, starting at this control, to the nearest AnimationLibraryUC.
        /// It returns null when the control is not inside one.
        /// </summary>
        public AnimationLibraryUC AnimationLibraryUC
        {
            get
            {
                Visual parent = this;
                while (parent != null)
                {
                    if (parent is AnimationLibraryUC)
                    {
                        return parent as AnimationLibraryUC;
                    }
                    parent = parent.GetVisualParent();
                }
                return null;
            }
        }

        /// <summary>
        /// Removes every style class from each list item, not only the drag margin classes.
        /// </summary>
        public void ClearDragOverStyles()
        {
            var items = libraryAnimationsListBox.GetListBoxItems();
            foreach (var item in items)
            {
                item.Classes.Clear();
            }
        }

        /// <summary>
        /// Trims trailing whitespace and then increments the name's counter until no group in the
        /// library has that name. The group's own current name counts as taken.
        /// </summary>
        private string GenerateUniqueNameForGroup(string groupName)
        {
            groupName = FilePaths.RemoveLastWhiteSpaces(groupName);
            var library = ApplicationController.GetInstance().Context.Library;
            while (library.ContainsGroup(groupName))
            {
                groupName = FilePaths.IncrementCounterForName(groupName);
            }
            return groupName;
        }

        #region Event handlers

        /// <summary>
        /// Pressing anywhere on the control selects its group by its current index in the library.
        /// </summary>
        protected override void OnPointerPressed(Avalonia.Input.PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            using (LockManager.Instance.WriteLock())
            {
                var library = ApplicationController.GetInstance().Context.Library;
                var index = library.Groups.IndexOf(animGroup.Group);
                ApplicationController.GetInstance().ExecuteCommand(new SelectLibGroupAction(index), ActionKind.None, true, false);
            }
        }

        /// <summary>
        /// Hovering turns on the highlight, and leaving turns it off; both writes happen under the
        /// write lock.
        /// </summary>
        protected override void OnPointerEntered(Avalonia.Input.PointerEventArgs e)
        {
            base.OnPointerEntered(e);
            using (LockManager.Instance.WriteLock())
            {
                SelectionContext.IsHighlighted = true;
            }
        }

        protected override void OnPointerExited(Avalonia.Input.PointerEventArgs e)
        {
            base.OnPointerExited(e);
            using (LockManager.Instance.WriteLock())
            {
                SelectionContext.IsHighlighted = false;
            }
        }

        /// <summary>
        /// The group is selected before the rename dialog opens. ShowDialog is not awaited, so the
        /// centering runs right after the dialog is shown.
        /// </summary>
        private void editButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                LSSWindow? parent = AppContext.LastOpenedWindow;

                var index = AppContext.Library.Groups.IndexOf(animGroup.Group);

                var group = AppContext.Library.Groups[index];

                // Change selected group.
                ApplicationController.GetInstance().ExecuteCommand(new SelectLibGroupAction(index), ActionKind.None, true, false);

                // Change group name.
                var changeNameDialog = new EditNameDialog("Rename Group", group.Name, null);
                // The actual rename happens later, in the handler, when the user confirms a name.
                changeNameDialog.NameConfirmed += ChangeNameDialog_NameChanged;
                changeNameDialog.ShowDialog(parent);
                CenterDialogInParent(changeNameDialog);
            }
        }

        /// <summary>
        /// The index is looked up when the user confirms, since the group list may have changed
        /// while the dialog was open. A name equal to the current one is ignored before the
        /// uniqueness step runs.
        /// </summary>
        private void ChangeNameDialog_NameChanged(string name)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Rename group.
                var group = animGroup.Group;
                if (group.Name == name)
                    return;
                var index = AppContext.Library.Groups.IndexOf(group);
                // A name taken by another group gets a counter added, so the rename never makes a
                // duplicate group name.
                name = GenerateUniqueNameForGroup(name);
                ApplicationController.GetInstance().ExecuteCommand(new RenameGroupCommand(index, name), ActionKind.None, true, false);
            }
        }

        /// <summary>
        /// The group and its index are captured before the confirmation box opens. Nothing happens
        /// when no window is open to host it.
        /// </summary>
        private async void removeButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                var group = animGroup.Group;
                var library = AppContext.Library;
                var groupIndex = library.Groups.IndexOf(group);
                LSSWindow window = AppContext.LastOpenedWindow;
                if (window == null)
                    return;
                var resultYes = await MessageBoxFactory.ShowOptionAsync(window, "Confirm Removing Animation Group", $"Are you sure you want to remove \"{group.Name}\"?", MessageBoxFactory.ButtonEnum.YesNo);
                if (resultYes == MessageBoxFactory.ButtonResultEnum.Yes)
                {
                    // Remove group.
                    var action = new GroupRemovalAct(groupIndex);
                    // Removal runs only after a Yes answer; any other answer leaves the library
                    // unchanged.
                    ApplicationController.GetInstance().ExecuteCommand(action, ActionKind.None, true, false);
                }
            }
        }

        /// <summary>
        /// The group is selected first, and the user is then asked to confirm. After the await, the
        /// index is looked up again, since the library may have changed while the box was open.
        /// </summary>
        private async void showButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                var group = animGroup.Group;
                var library = AppContext.Library;
                var groupIndex = library.Groups.IndexOf(group);
                LSSWindow window = AppContext.LastOpenedWindow;
                ApplicationController.GetInstance().ExecuteCommand(new SelectLibGroupAction(groupIndex), ActionKind.None, false, false);
                var resultYes = await MessageBoxFactory.ShowOptionAsync(window, "Confirm Showing Animation Group", $"Are you sure to show all Animations in the Group \"{group.Name}\"?", MessageBoxFactory.ButtonEnum.YesNo);
                if (resultYes == MessageBoxFactory.ButtonResultEnum.Yes)
                {
                    // The group's animations are shown or hidden together by the group's own command.
                    var groupIndex2 = AppContext.Library.Groups.IndexOf(group);
                    ApplicationController.GetInstance().ExecuteCommand(new ShowLibGroupAction(groupIndex2), ActionKind.None, true, false);
                }
            }
        }

        /// <summary>
        /// Works like the show handler but runs HideLibGroupAction. The index is again looked up
        /// after the confirmation returns.
        /// </summary>
        private async void hideButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                var group = animGroup.Group;
                var library = AppContext.Library;
                var groupIndex = library.Groups.IndexOf(group);
                LSSWindow window = AppContext.LastOpenedWindow;
                ApplicationController.GetInstance().ExecuteCommand(new SelectLibGroupAction(groupIndex), ActionKind.None, false, false);
                var resultYes = await MessageBoxFactory.ShowOptionAsync(window, "Confirm Hiding Animation Group", $"Are you sure to hide all Animations in the Group \"{group.Name}\"?", MessageBoxFactory.ButtonEnum.YesNo);
                if (resultYes == MessageBoxFactory.ButtonResultEnum.Yes)
                {
                    // The group's animations are shown or hidden together by the group's own command.
                    var groupIndex2 = AppContext.Library.Groups.IndexOf(group);
                    ApplicationController.GetInstance().ExecuteCommand(new HideLibGroupAction(groupIndex2), ActionKind.None, true, false);
                }
            }
        }

        /// <summary>
        /// The dragged text must have the form "libAnim:&lt;a&gt;;&lt;b&gt;" with two integers; for
        /// example "libAnim:2;5" parses into row 2 and column 5. Any other text is ignored.
        /// </summary>
        private void libraryAnimationsListBox_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            ClearDragOverStyles();
            if (e.Data.Contains(DataFormats.Text))
            {
                using (LockManager.Instance.WriteLock())
                {
                    var text = e.Data.GetText();
                    var splittedText = text.Split(":");
                    if (splittedText.Length != 2)
                        return;

                    if (splittedText[0] != "libAnim")
                        return;

                    var addr = splittedText[1].Split(";");
                    if (addr.Length != 2)
                        return;

                    var indexAddress = new AddressKind();
                    if (!int.TryParse(addr[0], out indexAddress.row))
                        return;
                    if (!int.TryParse(addr[1], out indexAddress.column))
                        return;

                    var libAnim = AppContext.Library.GetAnimationAt(indexAddress);
                    // The result is -1 when the pointer is not near an item edge, and the drop is
                    // then dropped.
                    int destOffset = GetMarginAddress(e);
                    var groupIndex = AppContext.Library.Groups.IndexOf(animGroup.Group);
                    AddressKind destAddr = new AddressKind(groupIndex, destOffset);
                    if (destAddr.AnimationIndex == -1)
                        return;
                    // Same addess -> return;
                    if (indexAddress.GroupIndex == destAddr.GroupIndex && (indexAddress.AnimationIndex == destAddr.AnimationIndex || indexAddress.AnimationIndex + 1 == destAddr.AnimationIndex))
                        return;

                    // Clears the selection, moves the animation and then selects the target group,
                    // all in one command labelled with the animation's name.
                    var cic = new CompositeCommand(
                        new SelectLibGroupAction(-1),
                            new MoveAnimationsCommand(indexAddress, destAddr),
                        new SelectLibGroupAction(destAddr.GroupIndex),
                        true,
                        "Move \"" + libAnim.Name + "\"");
                    ApplicationController.GetInstance().ExecuteCommand(cic, ActionKind.None, true, false);
                }
            }
        }

        /// <summary>
        /// Marks where a drop would land, using the same text format as Drop but with indices among
        /// the shown animations.
        /// </summary>
        private void libraryAnimationsListBox_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            using (LockManager.Instance.WriteLock())
            {
                e.DragEffects = DragDropEffects.Move;
                ClearDragOverStyles();
                if (!e.Data.Contains(DataFormats.Text))
                {
                    return;
                }
                var text = e.Data.GetText();
                var splittedText = text.Split(":");
                if (splittedText.Length != 2)
                    return;

                if (splittedText[0] != "libAnim")
                    return;

                var addr = splittedText[1].Split(";");
                if (addr.Length != 2)
                    return;

                var indexAddress = new AddressKind();
                if (!int.TryParse(addr[0], out indexAddress.row))
                    return;
                if (!int.TryParse(addr[1], out indexAddress.column))
                    return;

                // For insertion point 2, item 1 gets "bottomMargin" and item 2 gets "topMargin".
                // For -1, both lookups fall outside the list, so no item is marked.
                var shownAnimationAdress = GetMarginAddressOfShownAnimations(e);

                // Set margins for dragging direction.
                // Mostly top margins will be set.
                var listItemBefore = ItemAt(shownAnimationAdress - 1);
                if (listItemBefore != null)
                {
                    listItemBefore.Classes.Clear();
                    listItemBefore.Classes.Add("bottomMargin");
                }
                var listItemAfter = ItemAt(shownAnimationAdress);
                if (listItemAfter != null)
                {
                    listItemAfter.Classes.Clear();
                    listItemAfter.Classes.Add("topMargin");
                }
            }
        }

        /// <summary>
        /// Clears all drag margin styles when the pointer leaves the list.
        /// </summary>
        private void libraryAnimationsListBox_DragLeave(object sender, DragEventArgs e)
        {
            e.Handled = true;
            using (LockManager.Instance.WriteLock())
            {
                ClearDragOverStyles();
            }
        }

        /// <summary>
        /// The list item shown at the given index among the shown animations; null outside them.
        /// </summary>
        private ListBoxItem? ItemAt(int index)
        {
            var items = libraryAnimationsListBox.GetListBoxItems();
            // Negative indices, such as -1 from a failed margin search, return null rather than
            // throwing.
            if (index < 0 || items.Count <= index)
                return null;
            return items[index];
        }

        /// <summary>
        /// The tolerance is three times the window's mouse sensitivity. A pointer within that
        /// distance of an item's top edge gives the item's index in the library. For the last item
        /// only, a pointer near its bottom edge gives that index plus one. For example, with
        /// sensitivity 2 the space is 6; on a 40-high last item at library index 4, Y = 37 lies in
        /// 34..46 and gives 5.
        /// </summary>
        private int GetMarginAddress(DragEventArgs e)
        {
            // 'item' represents an AnimationUC. In detail: The visible objects in the ListBox.
            var items = libraryAnimationsListBox.GetListBoxItems();

            var library = AppContext.Library;
            int space = this.WindowContext.MouseSensitivity * 3;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var pa = item.DataContext as AnimationLibraryUC.PresentedAnimation;

                // The search for the address must show results with respect to all animations contained in the group.
                // Position of mouse key on drop.
                var position = FenbeRa.GUIUtils.GUIUtils.GetPosition(e, item);
                // The top-edge test comes first, so a pointer near the boundary between two items
                // maps to the lower item's index.
                if (-space <= position.Y && position.Y <= space)
                {
                    var indexAddress = library.LocateAnimation(pa.Animation);
                    return indexAddress.AnimationIndex;
                }
                else if (i == items.Count - 1) // Last item in a group.
                {
                    if (-space + item.Bounds.Height <= position.Y && position.Y <= space + item.Bounds.Height)
                    {
                        var indexAddress = library.LocateAnimation(pa.Animation);
                        return indexAddress.AnimationIndex + 1;
                    }
                }
            }
            // No item edge is near the pointer.
            return -1;
        }

        /// <summary>
        /// Uses the same edge test as GetMarginAddress, but the result is an index into the group's
        /// shown animations. It can differ from the library index while a filter hides some
        /// animations.
        /// </summary>
        private int GetMarginAddressOfShownAnimations(DragEventArgs e)
        {
            var items = libraryAnimationsListBox.GetListBoxItems();
            var library = AppContext.Library;
            int space = this.WindowContext.MouseSensitivity * 3;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var pa = item.DataContext as AnimationLibraryUC.PresentedAnimation;
                // The search for the address result depends on the animations that are shown in the group,
                // which is the result of a filtering process. The filtering is based on multiple parameters.
                // Position of mouse key on drop.
                var position = FenbeRa.GUIUtils.GUIUtils.GetPosition(e, item);
                if (-space <= position.Y && position.Y <= space)
                {
                    // The index comes from the presented list that the list box shows, so it lines
                    // up with ItemAt.
                    int index = animGroup.Animations.IndexOf(pa);
                    return index;
                }
                else if (i == items.Count - 1) // Last item in a group.
                {
                    if (-space + item.Bounds.Height <= position.Y && position.Y <= space + item.Bounds.Height)
                    {
                        int index = animGroup.Animations.IndexOf(pa);
                        return index + 1;
                    }
                }
            }
            return -1;
        }

        #endregion

        #region Visual tree

        /// <summary>
        /// Collects all animation controls shown in the list box.
        /// </summary>
        /// <returns>The animation controls found in the visual tree.</returns>
        public List<ALAnimationUC> GetAnimationUCs()
        {
            // The list starts empty and is filled by the recursive overload below.
            var refAllItems = new List<ALAnimationUC>();
            GetAnimationUCs(ref refAllItems, libraryAnimationsListBox);
            return refAllItems;
        }

        /// <summary>
        /// Recursively collects the animation controls below the given visual.
        /// </summary>
        /// <param name="refAllItems">The list that receives the found controls.</param>
        /// <param name="control">The visual whose children are searched.</param>
        private void GetAnimationUCs(ref List<ALAnimationUC> refAllItems, Visual control)
        {
            // Descent stops at each ALAnimationUC found, so controls nested inside one are not
            // collected.
            IEnumerable<Visual> childral = control.GetVisualChildren();
            foreach (Visual child in childral)
            {
                if (child is ALAnimationUC)
                {
                    refAllItems.Add(child as ALAnimationUC);
                    continue;
                }
                // A null child is skipped instead of being searched.
                if (child != null)
                    GetAnimationUCs(ref refAllItems, child);
            }
        }
        #endregion

        /// <summary>
        /// Read-only access to the selection state created in the constructor.
        /// </summary>
        private SelectionContext_ SelectionContext
        {
            get => selectionContext;
        }
    }
}
