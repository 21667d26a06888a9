/*
 * Shows the animation library as a list of group panels, each listing its animations, and lets the
 * user filter them by color, add groups and animations, and drag an animation onto another group.
 * PresentedLibrary_ mirrors the library's groups as PresentedGroup wrappers, and each wrapper
 * holds the PresentedAnimation entries currently visible, either all of them or only those that
 * match the color filter. Every change to the library runs as a MultiCommand2 transaction through
 * ApplicationHost.ExecuteCommand while LockManager's write lock is held. After a change, the async
 * handlers release the lock, wait briefly and then scroll the list. Drag payloads are text of the
 * form "libAnim:row;column".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.VisualTree;
using LSS.Data.Scenes.StripScene;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.Tools;
using FenbeRa.FileUtils;
using FenbeRa.GUIUtils;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using ReactiveUI;

namespace LSS.GUI.AnimationLibrary
{
    public partial class AnimationLibraryUC : ChildWidget
    {
        /// <summary>
        /// Unused previews are deleted before anything else is set up. The bindings are only
        /// registered here and take effect when the view is activated. The drag handlers are
        /// attached after InitializeComponent, because groupsListBox exists only from that point.
        /// </summary>
        public AnimationLibraryUC() : base()
        {
            // We need to clear any existing unused previews just
            // in case the app crashed earlier and could not cleanup.
            ALPreviewManager.DeleteAllUnusedPreviews();

            // On each activation this binds the view model's selected group to SelectedGroup and
            // watches the library's group count. Both subscriptions are disposed on deactivation
            // and are also kept in fields so that OnDispose can release them.
            this.WhenActivated(Disposable =>
            {
                subscriptionOfSelLib =
                    this.OneWayBind(ViewModel, viewModel => viewModel.SelLibGroup, view => view.SelectedGroup)
                        .DisposeWith(Disposable);
                // WhenAnyValue emits the current count when it subscribes and again on every
                // change. The presented groups are therefore rebuilt on activation and whenever a
                // group is added or removed.
                subscriptionOfSelGroup = AppContext.Library
                    .WhenAnyValue(x => x.Groups.Count)
                    .Subscribe(x =>
                    {
                        // While colors are selected, Filter keeps the existing PresentedGroup
                        // objects and reapplies the filter to them. Update would replace them with
                        // unfiltered wrappers.
                        if (ColorFilter.Colors.Count > 0)
                            PresentedLibrary.Filter(ColorFilter.Colors);
                        else
                            PresentedLibrary.Update();
                    })
                    .DisposeWith(Disposable);
            });

            InitializeComponent();

            // Registering for both Direct and Bubble lets drops and drag-overs that start on child
            // panels inside the list box reach these handlers.
            groupsListBox.AddHandler(DragDrop.DropEvent, groupsListBox_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            groupsListBox.AddHandler(DragDrop.DragOverEvent, groupsListBox_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            UpdateControls();
        }

        #region Properties
        /// <summary>
        /// SelectedGroup is one-way by default, so it is normally written by the binding. The
        /// setter takes the write lock, which makes every binding update hold it.
        /// </summary>
        public static readonly DirectProperty<AnimationLibraryUC, EffectGroup> SelGroupProperty =
        AvaloniaProperty.RegisterDirect<AnimationLibraryUC, EffectGroup>(
            "SelectedGroup",
            o => o.SelectedGroup,
            (o, v) =>
            {
                using (LockManager.Instance.WriteLock())
                    o.SelectedGroup = v;
            },
            null,
            BindingMode.OneWay);

        EffectGroup selGroup = null;
        IDisposable subscriptionOfSelLib;
        /// <summary>
        /// Holds the subscription to the library's group count, which refreshes PresentedLibrary.
        /// </summary>
        IDisposable subscriptionOfSelGroup;

        public EffectGroup SelectedGroup
        {
            get => selGroup;
            set
            {
                // Assigning the same group again returns early, so no change notification is
                // raised.
                if (selGroup == value)
                    return;

                SetAndRaise(SelGroupProperty, ref selGroup, value);
            }
        }

        /// <summary>
        /// Built when the control is constructed, and its constructor reads the library from
        /// ApplicationHost. That context must therefore exist before this control is created.
        /// </summary>
        PresentedLibrary_ presentedLibrary = new PresentedLibrary_();

        public PresentedLibrary_ PresentedLibrary => presentedLibrary;

        /// <summary>
        /// Static, so one edit dialog is shared by every instance of this control. UpdateControls
        /// forwards to it only while it is set.
        /// </summary>
        static private ALEditAnimationDialog editLibAnimDialog = null;
        
        static public ALEditAnimationDialog EditLibAnimDialog
        {
            get { return editLibAnimDialog; }
            set { editLibAnimDialog = value; }
        }

        public ColorFilterUC ColorFilter => colorFilters;
        #endregion Properties
        #region Handle Events

        /// <summary>
        /// The subscriptions are disposed before presentedLibrary is set to null. A later
        /// group-count change therefore cannot reach a null PresentedLibrary. Setting SelectedGroup
        /// to null raises its change notification.
        /// </summary>
        protected override void OnDispose()
        {
            subscriptionOfSelLib?.Dispose();
            subscriptionOfSelGroup?.Dispose();

            SelectedGroup = null;
            presentedLibrary = null;
        }

        /// <summary>
        /// An empty color list keeps every animation, because no color can fail to match, and it
        /// also clears each group's filtered state.
        /// </summary>
        private void colorFilters_Changed(object? sender, ColorFilterUC.EventArgs e)
        {
            using (LockManager.Instance.WriteLock())
                PresentedLibrary.Filter(e.Colors);
        }
        #endregion Handle Events

        public override void UpdateControls()
        {

            if (editLibAnimDialog != null)
                editLibAnimDialog.UpdateControls();
        }

        /// <summary>
        /// Does nothing when no group is selected. If a strip or video element is selected, only a
        /// name is asked for and the animation comes from that selection. Otherwise a dialog asks
        /// for both a name and a type. Each dialog is centered right after ShowDialog returns its
        /// pending result, since the result is not awaited.
        /// </summary>
        private void addAnimationButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                int selectedIndex = ApplicationHost.GetInstance().Context.SelLibGroupIndex;
                if (selectedIndex == -1)
                    return;

                if (AppContext.SelectedStrip != null || AppContext.SelVideoElement != null)
                {
                    // Open a dialog for typing th e name

                    LSSWindow ownerLSSWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;
                    LSS.GUI.Tools.EditNameDialog editNameDialog = new LSS.GUI.Tools.EditNameDialog("Add Animation", "Animation", null);
                    editNameDialog.NameConfirmed += AddAnimDialog_NameChanged;
                    editNameDialog.ShowDialog(ownerLSSWindow);
                    CenterDialogInParent(editNameDialog);

                    return;
                }
                else
                {
                    LSSWindow ownerLSSWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;

                    ALNewAnimationDialog addAnimDialog = new ALNewAnimationDialog("Animation");
                    addAnimDialog.ClickOk += AddAnimDialog_ClickOk;
                    addAnimDialog.ShowDialog(ownerLSSWindow);
                    CenterDialogInParent(addAnimDialog);
                }
            }
        }

        #region User is Adding new Animation
        /// <summary>
        /// Any type other than "Digital" produces an analog animation. The entry is added and its
        /// group is shown in one undoable transaction. The lock is released before the delay, so
        /// the wait does not hold it. The group index captured under the lock is reused for
        /// scrolling afterwards, even if the selection has changed since.
        /// </summary>
        async private void AddAnimDialog_ClickOk(string name, string type)
        {
            int selectedIndex;
            using (LockManager.Instance.WriteLock())
            {
                selectedIndex = ApplicationHost.GetInstance().Context.SelLibGroupIndex;
                if (selectedIndex == -1)
                    return;

                StripAnimation newStripAnim;
                if (type == "Digital")
                    newStripAnim = DigitalAnim.GenerateEmptyAnim();
                else
                    newStripAnim = AnalogAnim.GenerateEmptyAnim();

                // The name is made unique only within the target group, so the same name can exist
                // in other groups.
                EffectGroup selGroup = ApplicationHost.GetInstance().Context.Library.Groups[selectedIndex];

                name = GenerateUniqueNameForAnim(selGroup, name);

                MultiCommand2 transaction =
                    new MultiCommand2(
                        new AddLibraryAnimationAction(selectedIndex, new StripSceneEntry(name, newStripAnim)),
                        new ShowLibGroupAction(selectedIndex),
                        true,
                        "Add animation");

                ApplicationHost.GetInstance().ExecuteCommand(transaction, ActionKind.None, true, false);
            }

            await Task.Delay(TimeSpan.FromMilliseconds(10));
            
            ScrollToItem(selectedIndex);
          
        }
     
        #endregion//User is Adding new Animation

        /// <summary>
        /// Row and column are positions in the visual tree, not library indices. Row selects a
        /// group panel and column selects an animation panel inside it. For example, with two group
        /// panels, the address (2,0) returns null, as does any negative part.
        /// </summary>
        public ALAnimationUC GetAnimUC(GridCell2 addr)
        {
            List<ALGroupUC> groupUCs = GetAllListboxItems();
            if (addr.row < 0 || groupUCs.Count <= addr.row)
                return null;

            ALGroupUC groupUC = groupUCs[addr.row];
            List<ALAnimationUC> animationUCs = groupUC.GetAnimationUCs();
            if (addr.column < 0 || animationUCs.Count <= addr.column)
                return null;

            return animationUCs[addr.column];
        }

        #region User is Adding new Animation from Strip or VEl Selection

        /// <summary>
        /// Trailing whitespace is removed first, so "Group " and "Group" are treated as the same
        /// name. The counter is then incremented until no group has that name.
        /// </summary>
        private string GenerateUniqueNameForGroup(string groupName)
        {
            groupName = FilePaths.RemoveLastWhiteSpaces(groupName);
            AnimationLibrary2 library = ApplicationHost.GetInstance().Context.Library;
            while (library.HasGroup(groupName))
                groupName = FilePaths.IncrementCounterForName(groupName);

            return groupName;
        }

        /// <summary>
        /// Same scheme as the group version, but uniqueness is checked only against the animations
        /// of the given group.
        /// </summary>
        private string GenerateUniqueNameForAnim(EffectGroup group, string animName)
        {
            animName = FilePaths.RemoveLastWhiteSpaces(animName);
            while (group.HasAnimation(animName))
                animName = FilePaths.IncrementCounterForName(animName);

            return animName;
        }

        /// <summary>
        /// A selected strip takes priority over a video element. If the strip has no selected
        /// animation, an empty one is created, digital or analog to match the strip. Otherwise the
        /// selected animation is cloned. A video element is used only when its IG is an
        /// IGColorEffect2D. If neither case applies, for example because the selection changed
        /// while the dialog was open, nothing is added but the list still scrolls.
        /// </summary>
        async private void AddAnimDialog_NameChanged(string name)
        {
            int selectedIndex;
            using (LockManager.Instance.WriteLock())
            {
                selectedIndex = ApplicationHost.GetInstance().Context.SelLibGroupIndex;
                if (selectedIndex == -1)
                    return;

                EffectGroup selGroup = ApplicationHost.GetInstance().Context.Library.Groups[selectedIndex];
                name = GenerateUniqueNameForAnim(selGroup, name);

                if (AppContext.SelectedStrip != null)
                {
                    // If there's no selected animation in the strip, create an empty one
                    Data.Scenes.StripScene.StripAnimation selectedStripAnim =
                    AppContext.SelStripAnim;
                    StripAnimation newAnimation = null;
                    if (selectedStripAnim == null)
                    {
                        if (!AppContext.SelectedStrip.IsDigital)
                            newAnimation = AnalogAnim.GenerateEmptyAnim();
                        else
                            newAnimation = DigitalAnim.GenerateEmptyAnim();
                    }
                    else
                        newAnimation = selectedStripAnim.Clone();

                    MultiCommand2 transaction =
                        new MultiCommand2(
                                new AddLibraryAnimationAction(selectedIndex, new StripSceneEntry(name, newAnimation)),
                                new ShowLibGroupAction(selectedIndex),
                                true,
                                "Add animation"
                               );
                    ApplicationHost.GetInstance().ExecuteCommand(transaction, ActionKind.None, true, false);
                }
                else if (AppContext.SelVideoElement != null && AppContext.SelVideoElement.IG is IGColorEffect2D)
                {
                    IGColorEffect2D colorEffect = AppContext.SelVideoElement.IG as IGColorEffect2D;
                    StripAnimation newAnimation = colorEffect.Animation.Clone();

                    MultiCommand2 transaction =
                       new MultiCommand2(
                               new AddLibraryAnimationAction(selectedIndex, new StripSceneEntry(name, newAnimation)),
                               new ShowLibGroupAction(selectedIndex),
                               true,
                               "Add animation"
                              );
                    ApplicationHost.GetInstance().ExecuteCommand(transaction, ActionKind.None, true, false);
                }
            }

            await Task.Delay(TimeSpan.FromMilliseconds(10));
     
            ScrollToItem(selectedIndex);
        }
        #endregion

        /// <summary>
        /// Runs only when the index is in range, a container exists for it and the scroll viewer is
        /// present. The offset changes only when the item's bottom edge is outside the viewport.
        /// For example, with the item top at 500, a height of 100, a viewport of 300 and an offset
        /// of 0, the condition 0+300 &lt; 600 holds and the offset becomes 500. With a height of
        /// 400 instead, the item is taller than the viewport, so the offset becomes
        /// 500+(400-300)=600 and the item's bottom is shown.
        /// </summary>
        private void ScrollToItem(int index)
        {
            if (index >= 0 && index < groupsListBox.Items.Count())
            {
                Visual item = groupsListBox.ItemContainerGenerator.ContainerFromIndex(index);
                if (item != null)
                {
                    if (scrollViewer != null)
                    {
                        // Get the bounds of the item
                        double itemTop = item.Bounds.Y;
                        double itemHeight = item.Bounds.Height;

                        // Get the visible area of the ScrollViewer
                        double viewportHeight = scrollViewer.Bounds.Height;
                        double currentOffset = scrollViewer.Offset.Y;

                        // Check if the item's bottom is out of view
                        if (itemTop + itemHeight < currentOffset || currentOffset + viewportHeight < itemTop + itemHeight)
                        {
                            // Scroll to bring the item into view
                            double newOffsetY = itemTop;
                            if (viewportHeight < itemHeight) // If the item is larger than the viewport
                            {
                                newOffsetY = itemTop + (itemHeight - viewportHeight); // Show the bottom of the item
                            }

                            Point offset = new(0, newOffsetY);
                            // Only the vertical offset changes. The horizontal scroll position is
                            // kept.
                            scrollViewer.Offset = new Vector(scrollViewer.Offset.X, offset.Y);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The dialog is pre-filled with a name that is unique at the moment it opens. The name is
        /// checked again on confirm, because groups may have been added in the meantime.
        /// </summary>
        private void addGroupButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                LSSWindow ownerLSSWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;
                LSS.GUI.Tools.EditNameDialog editNameDialog = new LSS.GUI.Tools.EditNameDialog("Add Group", GenerateUniqueNameForGroup("Group"), null);
                editNameDialog.NameConfirmed += AddGroupDialog_NameChanged;
                editNameDialog.ShowDialog(ownerLSSWindow);
                CenterDialogInParent(editNameDialog);
            }
        }

        #region User is Adding new Animation Group
        /// <summary>
        /// Groups.Count is read while the transaction is built, before the group is added. With
        /// three groups, the transaction selects index 3, the position after the existing groups.
        /// Clearing the selection first gives undo a defined state to return to.
        /// </summary>
        async private void AddGroupDialog_NameChanged(string name)
        {
            using (LockManager.Instance.WriteLock())
            {
                name = GenerateUniqueNameForGroup(name);
                MultiCommand2 transaction =
                    new MultiCommand2(
                        new SelectLibGroupAction(-1),
                        new AddLibraryGroupAction(name),
                        new SelectLibGroupAction(AppContext.Library.Groups.Count),
                        true, "Add group");

                ApplicationHost.GetInstance().ExecuteCommand(transaction, ActionKind.None, true, false);
            }

            await Task.Delay(TimeSpan.FromMilliseconds(10));


            // New groups go to the end of the list, so the list scrolls to the end rather than to
            // an index.
            scrollViewer.ScrollToEnd();
        }
        #endregion//User is Adding new Animation Group

        #region Drag&Drop
        /// <summary>
        /// Highlights are cleared before any check, so a rejected drop also removes them. The
        /// animation is appended at the end of the target group, with the column set to the current
        /// count. Dropping onto the group the animation came from does nothing. The animation's
        /// name is read before the move so it can be used in the command title.
        /// </summary>
        private void groupsListBox_Drop(object? sender, DragEventArgs e)
        {

            ClearDragOverStyles();

            if (!e.Data.Contains(DataFormats.Text))
                return;
            using (LockManager.Instance.WriteLock())
            {
                string text = e.Data.GetText();
                string[] parts = text.Split(":");
                if (parts.Length != 2)
                    return;
                string typeName = parts[0];
                if (typeName != "libAnim")
                    return;
                string[] indexStrings = parts[1].Split(";");
                if (indexStrings.Length != 2)
                    return;
                GridCell2 libAnimIndex = new GridCell2();
                // A non-numeric row or column ends the drop without changes.
                if (!int.TryParse(indexStrings[0], out libAnimIndex.row))
                    return;
                if (!int.TryParse(indexStrings[1], out libAnimIndex.column))
                    return;

                StripSceneEntry animation = AppContext.Library.GetAnimationAt(libAnimIndex);
                int groupToMoveToIndex = GetGroupIndex(e);
                EffectGroup groupToMoveTo = AppContext.Library.Groups[groupToMoveToIndex];
                GridCell2 prospectiveAddress = new GridCell2(groupToMoveToIndex, groupToMoveTo.Animations.Count);
                if (libAnimIndex.row == prospectiveAddress.row)
                    return;

                MultiCommand2 transaction =
                    new MultiCommand2(
                        new SelectLibGroupAction(-1),
                        new MoveLibAnimAction(libAnimIndex, prospectiveAddress),
                        new ShowLibGroupAction(prospectiveAddress.row),
                        new SelectLibGroupAction(prospectiveAddress.row),
                        true,
                        "Move \"" + animation.Name + "\""
                        );

                ApplicationHost.GetInstance().ExecuteCommand(transaction, ActionKind.None, true, false);
            }
        }

        /// <summary>
        /// The same payload parsing as in the drop handler. Clearing first on every event keeps at
        /// most one group highlighted. The source group is never highlighted.
        /// </summary>
        private void groupsListBox_DragOver(object? sender, DragEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                ClearDragOverStyles();
                if (!e.Data.Contains(DataFormats.Text))
                    return;
                string text = e.Data.GetText();
                string[] parts = text.Split(":");
                if (parts.Length != 2)
                    return;
                string typeName = parts[0];
                if (typeName != "libAnim")
                    return;
                string[] indexStrings = parts[1].Split(";");
                if (indexStrings.Length != 2)
                    return;
                GridCell2 libAnimIndex = new GridCell2();
                if (!int.TryParse(indexStrings[0], out libAnimIndex.row))
                    return;
                if (!int.TryParse(indexStrings[1], out libAnimIndex.column))
                    return;

                int dropTargetIndex = GetGroupIndex(e);
                if (libAnimIndex.row == dropTargetIndex)
                    return;
                ALGroupUC? dropTarget = ItemAt(dropTargetIndex);
                if (dropTarget != null)
                    dropTarget.Highlighted = true;
            }
        }

        /// <summary>
        /// Resets every group panel and removes all style classes from the list box itself.
        /// </summary>
        private void ClearDragOverStyles()
        {
            var allItems = GetAllListboxItems();
            foreach (var item in allItems)
            {
                item.Highlighted = false;
                item.ClearDragOverStyles();
            }
            groupsListBox.Classes.Clear();
        }

        /// <summary>
        /// The group panel that shows the library group at the given index; null when none does.
        /// </summary>
        private ALGroupUC? ItemAt(int groupIndex)
        {
            var groups = AppContext.Library.Groups;
            if (groupIndex < 0 || groups.Count <= groupIndex)
                return null;
            // Panels are matched by their library group object, so the result does not depend on
            // the order of the panels in the visual tree.
            return GetAllListboxItems().FirstOrDefault(item => item.AnimationGroup?.Group == groups[groupIndex]);
        }

        /// <summary>
        /// Collects group panels depth-first, in visual-tree order.
        /// </summary>
        private List<ALGroupUC> GetAllListboxItems()
        {
            List<ALGroupUC> allItems = new List<ALGroupUC>();
            GetAllListboxItems(ref allItems, groupsListBox);
            return allItems;
        }

        /// <summary>
        /// Recursion stops at an ALGroupUC, so group panels nested inside another group panel are
        /// not collected.
        /// </summary>
        private void GetAllListboxItems(ref List<ALGroupUC> refAllItems, Visual control)
        {
            var children = control.GetVisualChildren();
            foreach (var child in children)
            {
                if (child is ALGroupUC)
                    refAllItems.Add(child as ALGroupUC);
                else if (child != null)
                    GetAllListboxItems(ref refAllItems, child);
            }
        }
        /// <summary>
        /// Only the vertical position is checked. The first panel whose height contains the pointer
        /// is used, and its group is mapped back to a library index. For example, a pointer at Y=20
        /// inside a panel 80 high matches that panel. When no panel matches, the result is -1.
        /// </summary>
        private int GetGroupIndex(DragEventArgs e)
        {
            var allItems = GetAllListboxItems();
            for (int i = 0; i < allItems.Count; i++)
            {
                var item = allItems[i];
                Point positionInItem = GUIUtils.GetPosition(e, item);
                if (0 <= positionInItem.Y && positionInItem.Y <= item.Bounds.Height)
                    return AppContext.Library.Groups.IndexOf(item.AnimationGroup.Group);
            }
            return -1;
        }

        #endregion//Drag&Drop

        /// <summary>
        /// Wraps a library entry so that it can appear in the presented group's list.
        /// </summary>
        public class PresentedAnimation : ReactiveObject
        {
            StripSceneEntry animation;

            public PresentedAnimation(StripSceneEntry animation)
            {
                this.animation = animation;
            }

            public StripSceneEntry Animation => animation;
        }

        /// <summary>
        /// Wraps one library group and holds the animations currently shown for it. Visibility
        /// properties are derived from the group's own flags, and from the filter result while a
        /// filter is active.
        /// </summary>
        public class PresentedGroup : ReactiveObject
        {
            EffectGroup group;
            AvaloniaList<PresentedAnimation> animations;
            bool isFiltered;
            /// <summary>
            /// Passed as is to ContaintsColorWithTreshold for every filter color.
            /// </summary>
            const int searchFilterTreshold = 60;

            public PresentedGroup(EffectGroup group)
            {
                animations = new AvaloniaList<PresentedAnimation>();
                // Changes to the group's shown or hidden flags raise every derived visibility
                // property of this wrapper.
                group.WhenAnyValue(x => x.AnimationsAreShown)
                    .Subscribe(x => RaiseVisibilityChanged());
                group.WhenAnyValue(x => x.AnimationsAreHidden)
                    .Subscribe(x => RaiseVisibilityChanged());
                this.group = group;
                Update();
            }

            public EffectGroup Group => group;

            /// <summary>
            /// When not filtered, this follows the group's flag. When filtered, the group is shown
            /// exactly when at least one animation matched, whatever the group's own flag is.
            /// </summary>
            public bool AnimationsAreShown
            {
                get
                {
                    if (!isFiltered && group.AnimationsAreShown)
                        return true;
                    if (!isFiltered)
                        return false;
                    return animations.Count != 0;
                }
            }

            /// <summary>
            /// While filtering, a group is never reported as hidden.
            /// </summary>
            public bool AnimationsAreHidden => group.AnimationsAreHidden && !isFiltered;

            public bool ExpandButtonIsEnabled => !isFiltered;

            public bool IsFilter => isFiltered;

            public bool NoMatchingResultsFound => isFiltered && animations.Count == 0;

            public AvaloniaList<PresentedAnimation> Animations => animations;

            /// <summary>
            /// Replaces the list with a new instance instead of changing it in place. The
            /// "Animations" notification is therefore what makes bindings switch to the new list.
            /// The filtered state is left unchanged.
            /// </summary>
            public void Update()
            {
                AvaloniaList<PresentedAnimation> newAnimations = new AvaloniaList<PresentedAnimation>();
                foreach (StripSceneEntry animation in group.Animations)
                    newAnimations.Add(new PresentedAnimation(animation));

                animations = newAnimations;
                this.RaisePropertyChanged("Animations");
            }

            /// <summary>
            /// An animation is kept only if it contains every filter color. For example, with the
            /// filter [red, blue], an animation that contains red but not blue is dropped. An empty
            /// filter keeps every animation and turns filtering off.
            /// </summary>
            public void Filter(IList<ColorRGBW> filter)
            {
                AvaloniaList<PresentedAnimation> filteredAnimations = new AvaloniaList<PresentedAnimation>();
                foreach (StripSceneEntry animation in Group.Animations)
                {
                    bool matches = true;
                    foreach (ColorRGBW color in filter)
                    {
                        if (!animation.Animation.ContaintsColorWithTreshold(color, searchFilterTreshold))
                        {
                            matches = false;
                            break;
                        }
                    }
                    if (matches)
                        filteredAnimations.Add(new PresentedAnimation(animation));
                }

                animations = filteredAnimations;
                isFiltered = filter.Count != 0;
                this.RaisePropertyChanged("Animations");
                this.RaisePropertyChanged("AnimationsAreShown");
                this.RaisePropertyChanged("AnimationsAreHidden");
                this.RaisePropertyChanged("IsFilter");
                this.RaisePropertyChanged("ExpandButtonIsEnabled");
                this.RaisePropertyChanged("NoMatchingResultsFound");
            }

            /// <summary>
            /// Returns the position among the animations currently presented, which can be a
            /// filtered subset, compared by reference. Returns -1 if the entry is not found.
            /// </summary>
            public int IndexOf(StripSceneEntry libAnim)
            {
                for (int i = 0; i < animations.Count; i++)
                {
                    if (animations[i].Animation == libAnim)
                        return i;
                }
                return -1;
            }

            private void RaiseVisibilityChanged()
            {
                this.RaisePropertyChanged("AnimationsAreShown");
                this.RaisePropertyChanged("AnimationsAreHidden");
                this.RaisePropertyChanged("IsFilter");
                this.RaisePropertyChanged("ExpandButtonIsEnabled");
                this.RaisePropertyChanged("NoMatchingResultsFound");
            }
        }

        /// <summary>
        /// An ordered list of PresentedGroup wrappers that follows the library's groups.
        /// </summary>
        public class PresentedLibrary_ : ReactiveObject
        {
            AvaloniaList<PresentedGroup> groups = new AvaloniaList<PresentedGroup>();

            public PresentedLibrary_()
            {
                Update();
            }

            public AvaloniaList<PresentedGroup> Groups => groups;

            /// <summary>
            /// Syncs the wrappers with the library without rebuilding the existing ones. Each group
            /// that is already present moves the insert position to just after it, and each missing
            /// group is inserted at that position. For example, with the wrappers [A,C] and the
            /// library [A,B,C], A sets the insert position to 1, B is inserted at 1, and C is then
            /// found at index 2. Groups no longer in the library are removed afterwards, and then
            /// each remaining group is filtered.
            /// </summary>
            public void Filter(IList<ColorRGBW> filter)
            {
                AvaloniaList<EffectGroup> libGroups = ApplicationHost.GetInstance().Context.Library.Groups;

                int insertIndex = 0;
                foreach (EffectGroup libGroup in libGroups)
                {
                    int existingIndex = IndexOf(libGroup);
                    if (existingIndex != -1)
                        insertIndex = existingIndex + 1;
                    else
                    {
                        groups.Insert(insertIndex, new PresentedGroup(libGroup));
                        insertIndex++;
                    }
                }

                // i advances only when nothing is removed, because RemoveAt shifts the next item
                // into position i.
                int i = 0;
                while (i < groups.Count)
                {
                    if (!libGroups.Contains(groups[i].Group))
                        groups.RemoveAt(i);
                    else
                        i++;
                }

                foreach (PresentedGroup group in Groups)
                    group.Filter(filter);
            }

            /// <summary>
            /// Groups are compared by reference. Returns -1 when the group has no wrapper.
            /// </summary>
            public int IndexOf(EffectGroup libGroup)
            {
                for (int i = 0; i < groups.Count; i++)
                {
                    if (groups[i].Group == libGroup)
                        return i;
                }
                return -1;
            }

            /// <summary>
            /// Every wrapper is recreated, so all groups come back unfiltered, whatever filter was
            /// applied before.
            /// </summary>
            public void Update()
            {
                Groups.Clear();
                AnimationLibrary2 library = ApplicationHost.GetInstance().Context.Library;
                foreach (EffectGroup group in library.Groups)
                    Groups.Add(new PresentedGroup(group));
            }
        }
    }
}
