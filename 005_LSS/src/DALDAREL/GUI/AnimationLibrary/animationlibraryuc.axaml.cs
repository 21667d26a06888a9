/*
 * An Avalonia control that shows the animation library as a list of groups, each holding
 * animations. The user can add groups and animations through dialogs, drag an animation onto
 * another group, and narrow the visible animations by color. Each change is made under the
 * LockManager write lock and sent to ApplicationController.ExecuteCommand as one CompositeCommand.
 * The nested Presented* classes wrap the library's groups and animations in observable lists that
 * the view binds to. Those lists are rebuilt or re-filtered whenever the library's group count or
 * the color filter changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using FenbeRa.SystemUtils;
using DALDAREL.Data.Scenes.StripScene;
using DALDAREL.GUI.Tools;
using Avalonia.Input;
using FenbeRa.FileUtils;
using ReactiveUI;
using System.Reactive.Disposables;
using FenbeRa.GUIUtils;
using Avalonia;
using FenbeRa.Performance;
using DALDAREL.WindowComponents;
using Avalonia.Collections;
using Avalonia.Data;
using Avalonia.VisualTree;

namespace DALDAREL.GUI.AnimationLibrary;

public partial class AnimationLibraryUC : ChildWidget
{
    /// <summary>
    /// Registers SelectedGroup as a one-way direct property whose unset value is null. Its setter
    /// assigns the group while holding the write lock.
    /// </summary>
    public static readonly DirectProperty<AnimationLibraryUC, AnimationGroup> SelGroupProperty = AvaloniaProperty.RegisterDirect<AnimationLibraryUC, AnimationGroup>("SelectedGroup",
        o => o.SelectedGroup,
        (o, v) =>
        {
            using var wrLock = LockManager.Instance.WriteLock();
            o.SelectedGroup = v;
        }, unsetValue: null, defaultBindingMode: BindingMode.OneWay);

    private AnimationGroup selGroup;


    /// <summary>
    /// Built at construction time, so it already mirrors the library's groups before the control is
    /// activated.
    /// </summary>
    private PresentedLibrary_ presentedLibrary = new PresentedLibrary_();

    /// <summary>
    /// Static, so every instance of this control shares one dialog; UpdateControls forwards to it.
    /// </summary>
    private static ALEditAnimationDialog editLibAnimDialog = null;


    /// <summary>
    /// Both subscriptions are disposed with the activation disposable and again in OnDispose.
    /// </summary>
    private IDisposable subscriptionOfSelLib;
    private IDisposable subscriptionOfSelGroup;

    public AnimationLibraryUC()
    {
        // Runs on every construction of the control, before any bindings are set up.
        ALPreviewManager.DeleteAllUnusedPreviews();

        this.WhenActivated(disposable =>
        {
            subscriptionOfSelLib =
                this.OneWayBind(ViewModel, viewModel => viewModel.SelLibGroup, view => view.SelectedGroup)
                    .DisposeWith(disposable);

            // WhenAnyValue emits the current count as soon as it subscribes, so the presented list
            // is refreshed on every activation as well as on each change in group count.
            subscriptionOfSelGroup =
                AppContext.Library
                    .WhenAnyValue(x => x.Groups.Count)
                    .Subscribe(x =>
                    {
                        // With no colors selected, the presented groups are fully rebuilt.
                        // Otherwise Filter keeps the existing PresentedGroup objects, inserts or
                        // removes groups as needed and reapplies the colors.
                        if (ColorFilter.Colors.Count == 0)
                        {
                            PresentedLibrary.Update();
                            return;
                        }

                        PresentedLibrary.Filter(ColorFilter.Colors);
                    })
                    .DisposeWith(disposable);

        });
        InitializeComponent();
        // These handlers are added after InitializeComponent because groupsListBox only exists
        // once it has run. Direct plus Bubble lets drops and drag-overs on child group items reach
        // them.
        groupsListBox.AddHandler(DragDrop.DropEvent, groupsListBox_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        groupsListBox.AddHandler(DragDrop.DragOverEvent, groupsListBox_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        UpdateControls();
    }

    public AnimationGroup SelectedGroup
    {
        get => selGroup;
        set
        {
            var buff = selGroup;
            // Returns early when the same reference is assigned, so no property change is raised.
            if (buff == value) return;
            SetAndRaise(SelGroupProperty, ref selGroup, value);
        }
    }

    public PresentedLibrary_ PresentedLibrary => presentedLibrary;

    public static ALEditAnimationDialog EditLibAnimDialog
    {
        get => editLibAnimDialog;
        set => editLibAnimDialog = value;
    }

    public ColorFilterUC ColorFilter => colorFilters;

    /// <summary>
    /// After this runs, PresentedLibrary returns null, so nothing should call Filter or Update on
    /// it afterwards.
    /// </summary>
    protected override void OnDispose()
    {
        if (subscriptionOfSelLib is not null) subscriptionOfSelLib.Dispose();
        if (subscriptionOfSelGroup is not null) subscriptionOfSelGroup.Dispose();

        SelectedGroup = null;
        presentedLibrary = null;
    }

    private void colorFilters_Changed(object? sender, ColorFilterUC.EventArgs e)
    {
        using var wrLock = LockManager.Instance.WriteLock();
        PresentedLibrary.Filter(e.Colors);
    }

    public override void UpdateControls()
    {
        if (editLibAnimDialog is not null)
            editLibAnimDialog.UpdateControls();
    }

    /// <summary>
    /// Does nothing when no library group is selected (index -1). With neither a strip nor a video
    /// element selected, a dialog asks for a name and a type and an empty animation is created.
    /// Otherwise only a name is asked for, and the animation is copied from the selection.
    /// </summary>
    private void addAnimationButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            int selLibGroupIndex = ApplicationController.GetInstance().Context.SelLibGroupIndex;

            if (selLibGroupIndex == -1)
                return;

            if (AppContext.SelectedStrip is null && AppContext.SelVideoElement is null)
            {
                var lw = ApplicationController.GetInstance().Context.LastOpenedWindow;

                var addAnimDialog = new ALNewAnimationDialog("Animation");
                addAnimDialog.ClickOk += AddAnimDialog_ClickOk;
                addAnimDialog.ShowDialog(lw);
                CenterDialogInParent(addAnimDialog);
            }
            else
            {
                var lw = ApplicationController.GetInstance().Context.LastOpenedWindow;
                var addAnimDialog = new EditNameDialog("Add Animation", "Animation");
                addAnimDialog.NameConfirmed += AddAnimDialog_NameChanged;
                addAnimDialog.ShowDialog(lw);
                CenterDialogInParent(addAnimDialog);
            }
        }
    }

    /// <summary>
    /// Any type other than "Digital" produces an empty analog animation. The name is made unique
    /// within the target group before the add and MoveGroupDownCommand run as one composite
    /// command.
    /// </summary>
    private async void AddAnimDialog_ClickOk(string name, string type)
    {
        int groupIndex = -1;
        using (LockManager.Instance.WriteLock())
        {
            groupIndex = ApplicationController.GetInstance().Context.SelLibGroupIndex;

            if (groupIndex == -1)
                return;

            StripAnimation anim;

            if (type == "Digital")
                anim = DigitalAnim.GenerateEmptyAnim();
            else anim = AnalogAnim.GenerateEmptyAnim();


            var group = ApplicationController.GetInstance().Context.Library.Groups[groupIndex];
            name = GenerateUniqueNameForAnim(group, name);


            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                new AddLibraryAnimAction(groupIndex, new LibraryAnimation(name, anim)),
                new MoveGroupDownCommand(groupIndex),
                true, "Add animation"), ActionKind.None, true, false);
        }
        // The scroll happens after the lock is released and a 10 ms pause, so it looks up the list
        // container only after the command has run.
        await Task.Delay(TimeSpan.FromMilliseconds(10));
        ScrollToItem(groupIndex);
    }

    /// <summary>
    /// Universe is read as the group position and Channel as the animation position within the
    /// group items found in the visual tree. Any value out of range gives null.
    /// </summary>
    public ALAnimationUC GetAnimUC(AddressKind addr)
    {
        var groupUCs = GetAllListboxItems();
        if (addr.Universe < 0 || groupUCs.Count <= addr.Universe) return null;
        var groupUC = groupUCs[addr.Universe];
        var animUCs = groupUC.GetAnimationUCs();
        if (addr.Channel < 0 || animUCs.Count <= addr.Channel) return null;
        var animUC = animUCs[addr.Channel];
        return animUC;
    }


    /// <summary>
    /// Strips trailing whitespace, then keeps applying IncrementCounterForName until no group in
    /// the library has that name.
    /// </summary>
    private string GenerateUniqueNameForGroup(string groupName)
    {
        groupName = FilePaths.RemoveLastWhiteSpaces(groupName);

        AnimationLibrary2 lib = ApplicationController.GetInstance().Context.Library;

        while (lib.ContainsGroup(groupName) == true)
            groupName = FilePaths.IncrementCounterForName(groupName);

        return groupName;
    }

    /// <summary>
    /// Same loop as for groups, but uniqueness is checked only against the animations of the given
    /// group.
    /// </summary>
    private string GenerateUniqueNameForAnim(AnimationGroup group, string animName)
    {
        animName = FilePaths.RemoveLastWhiteSpaces(animName);

        while (group.HasAnimation(animName) == true)
            animName = FilePaths.IncrementCounterForName(animName);

        return animName;
    }

    /// <summary>
    /// A selected strip takes priority. Its selected animation is cloned, or, if it has none, an
    /// empty analog or digital animation is created depending on IsDigital. For a video element, an
    /// animation is added only when its IG is an IGColorEffect2D; other generators add nothing, yet
    /// the scroll still runs.
    /// </summary>
    private async void AddAnimDialog_NameChanged(string name)
    {
        int groupIndex = -1;
        using (LockManager.Instance.WriteLock())
        {
            groupIndex = ApplicationController.GetInstance().Context.SelLibGroupIndex;

            if (groupIndex == -1)
                return;


            var group = ApplicationController.GetInstance().Context.Library.Groups[groupIndex];
            name = GenerateUniqueNameForAnim(group, name);

            if (AppContext.SelectedStrip is not null)
            {
                var anim = AppContext.SelStripAnim;
                StripAnimation clone = null;

                if (anim is null)
                {
                    if (AppContext.SelectedStrip.IsDigital != true)
                        clone = AnalogAnim.GenerateEmptyAnim();
                    else clone = DigitalAnim.GenerateEmptyAnim();
                }
                else clone = anim.Clone();


                ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                    new AddLibraryAnimAction(groupIndex, new LibraryAnimation(name, clone)),
                    new MoveGroupDownCommand(groupIndex),
                    true, "Add animation"), ActionKind.None, true, false);
            }
            else if (AppContext.SelVideoElement is not null)
            {
                if (AppContext.SelVideoElement.IG is DALDAREL.Data.Scenes.VideoScenes.ImageGenerators.IGColorEffect2D)
                {
                    var vElem = AppContext.SelVideoElement.IG as DALDAREL.Data.Scenes.VideoScenes.ImageGenerators.IGColorEffect2D;
                    var clone = vElem.Animation.Clone();

                    ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                        new AddLibraryAnimAction(groupIndex, new LibraryAnimation(name, clone)),
                        new MoveGroupDownCommand(groupIndex),
                        true, "Add animation"), ActionKind.None, true, false);
                }
            }
        }

        await Task.Delay(TimeSpan.FromMilliseconds(10));
        ScrollToItem(groupIndex);
    }

    /// <summary>
    /// Scrolls only when the item's bottom edge is above the viewport or below the viewport's
    /// bottom. An item that is partly visible at the top is left alone.
    /// </summary>
    private void ScrollToItem(int index)
    {
        if (index >= 0 && index < groupsListBox.Items.Count())
        {
            var container = groupsListBox.ItemContainerGenerator.ContainerFromIndex(index);
            if (container is not null)
            {
                if (scrollViewer is not null)
                {
                    // Example: top 300, height 50, viewport 200, offset 0. Since 0 + 200 < 350,
                    // the offset becomes 300. If the height were 250, the offset would be 300 + 50
                    // = 350, aligning the item's bottom with the viewport's bottom.
                    var topPosition = container.Bounds.Y;
                    var height = container.Bounds.Height;
                    var containerHeight = scrollViewer.Bounds.Height;

                    var offset = scrollViewer.Offset.Y;
                    if (
                            topPosition + height <
                                offset ||
                            offset + containerHeight < topPosition + height)
                    {
                        var value = topPosition;
                        if (containerHeight < height)
                            value = topPosition + (height - containerHeight);
                        var position = new Point(0, value);
                        scrollViewer.Offset = new Vector(scrollViewer.Offset.X, position.Y);
                    }
                }
            }
        }
    }

    private void addGroupButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var lw = ApplicationController.GetInstance().Context.LastOpenedWindow;
            
            // The dialog is pre-filled with a name that is already unique, starting from "Group".
            var addGroupDialog = new EditNameDialog("Add Group",
                                 GenerateUniqueNameForGroup("Group"));
            addGroupDialog.NameConfirmed += AddGroupDialog_NameChanged;
            addGroupDialog.ShowDialog(lw);
            CenterDialogInParent(addGroupDialog);
        }
    }

    private async void AddGroupDialog_NameChanged(string name)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The name is checked again because the user may have typed a name that already
            // exists.
            name = GenerateUniqueNameForGroup(name);
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                new SelectLibGroupAction(-1),
                new AddLibGroupAction(name),
                new SelectLibGroupAction(AppContext.Library.Groups.Count),
                true, "Add group"), ActionKind.None, true, false);
        }

        await Task.Delay(TimeSpan.FromMilliseconds(10));

        scrollViewer.ScrollToEnd();
    }


    /// <summary>
    /// The drag payload must be text of the form "libAnim:&lt;group&gt;;&lt;animation&gt;" with two
    /// integers. Anything else is ignored. The highlight is cleared first, so even a rejected drop
    /// removes it.
    /// </summary>
    private void groupsListBox_Drop(object? sender, DragEventArgs e)
    {
        ClearDragOverStyles();

        if (e.Data.Contains(DataFormats.Text) == false)
            return;

        using var wrLock = LockManager.Instance.WriteLock();

        var text = e.Data.GetText();
        var data = text.Split(':');
        if (data.Length != 2)
            return;

        if (data[0] != "libAnim")
            return;

        var parameters = data[1].Split(';');
        if (parameters.Length != 2)
            return;

        var start = new AddressKind();
        if (int.TryParse(parameters[0], out start.Universe) == false) return;
        if (int.TryParse(parameters[1], out start.Channel) == false) return;

        var anim = AppContext.Library.GetAnimationAt(start);
        var groupIndex = GetGroupIndex(e);
        if (groupIndex == -1)
            return;
        var group = AppContext.Library.Groups[groupIndex];
        // The destination index equals the animation count, so the animation is placed after the
        // last animation of the target group.
        var end = new AddressKind(groupIndex, group.Animations.Count);

        // Dropping onto the group the animation came from does nothing.
        if (start.Universe == end.Universe)
            return;

        // The selection is cleared before the move and set to the target group after it, all as
        // one command named after the moved animation.
        ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
            new SelectLibGroupAction(-1),
            new MoveAnimationsCommand(start, end),
            new MoveGroupDownCommand(end.Universe),
            new SelectLibGroupAction(end.Universe),
            true, $"Move \"{anim.Name}\""), ActionKind.None, true, false);
    }

    /// <summary>
    /// Parses the payload exactly as Drop does. It then highlights the group under the pointer,
    /// unless that is the group the animation came from.
    /// </summary>
    private void groupsListBox_DragOver(object? sender, DragEventArgs e)
    {
        using var wrLock = LockManager.Instance.WriteLock();

        ClearDragOverStyles();

        // Only allow if the dragged data contains text.
        if (e.Data.Contains(DataFormats.Text) == false)
            return;

        var text = e.Data.GetText();
        var data = text.Split(':');
        if (data.Length != 2)
            return;

        if (data[0] != "libAnim")
            return;

        var parameters = data[1].Split(';');
        if (parameters.Length != 2)
            return;

        var start = new AddressKind();
        if (int.TryParse(parameters[0], out start.Universe) == false) return;
        if (int.TryParse(parameters[1], out start.Channel) == false) return;

        var groupIndex = GetGroupIndex(e);


        if (start.Universe == groupIndex) return;

        var group = ItemAt(groupIndex);
        if (group is not null)
            group.Highlighted = true;
    }

    private void ClearDragOverStyles()
    {
        var allItems = GetAllListboxItems();
        foreach (var item in allItems)
        {
            item.Highlighted = false;
            item.ClearDragOverStyles();
        }

        // Removes every style class from the list box, not only drag-related ones.
        groupsListBox.Classes.Clear();
    }

    private List<ALGroupUC> GetAllListboxItems()
    {
        var allItems = new List<ALGroupUC>();
        GetAllListboxItems(ref allItems, groupsListBox);
        return allItems;
    }

    /// <summary>
    /// Walks the visual tree depth first and collects ALGroupUC instances in visual order. It does
    /// not descend into a collected item, so groups nested inside one are not collected.
    /// </summary>
    private void GetAllListboxItems(ref List<ALGroupUC> refAllItems, Visual control)
    {
        var children = control.GetVisualChildren();
        foreach (var child in children)
        {
            if (child is ALGroupUC)
                refAllItems.Add(child as ALGroupUC);
            else if (child is not null)
                GetAllListboxItems(ref refAllItems, child);
        }
    }


    /// <summary>
    /// Returns the library index of the first group item whose vertical range contains the pointer.
    /// Only Y is tested. It returns -1 when the pointer is over no item.
    /// </summary>
    private int GetGroupIndex(DragEventArgs e)
    {
        var container = GetAllListboxItems();

        for (int i = 0; i < container.Count; i++)
        {
            var pointable = container[i];
            var position = GUIUtils.GetPosition(e, pointable);
            

            if (position.Y >= 0 && position.Y <= pointable.Bounds.Height)
            {
                return AppContext.Library.Groups.IndexOf(pointable.AnimationGroup.Group);
            }
        }
        return -1;
    }
}

public partial class AnimationLibraryUC
{
    /// <summary>
    /// Wraps one library animation so it can sit in an observable list.
    /// </summary>
    public class PresentedAnimation : ReactiveObject
    {
        private LibraryAnimation animation;

        public PresentedAnimation(LibraryAnimation animation)
        {
            this.animation = animation;
        }

        public LibraryAnimation Animation => animation;
    }

    /// <summary>
    /// Holds a group plus the list of its animations that are currently shown. That list is either
    /// all of them or only those that match the color filter.
    /// </summary>
    public class PresentedGroup : ReactiveObject
    {
        private AnimationGroup group;
        private AvaloniaList<PresentedAnimation> animations = new AvaloniaList<PresentedAnimation>();
        private bool isFiltered;
        /// <summary>
        /// Passed to ContaintsColorWithTreshold for every color tested in Filter.
        /// </summary>
        private const int searchFilterTreshold = 60;

        public PresentedGroup(AnimationGroup group)
        {
            this.group = group;

            // Whenever the group's show or hide flag changes, every derived property is raised
            // again, because each of them depends on these flags.
            group.WhenAnyValue(x => x.AnimationsAreShown)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged("AnimationsAreShown");
                    this.RaisePropertyChanged("AnimationsAreHidden");
                    this.RaisePropertyChanged("IsFilter");
                    this.RaisePropertyChanged("ExpandButtonIsEnabled");
                    this.RaisePropertyChanged("NoMatchingResultsFound");
                });

            group.WhenAnyValue(x => x.AnimationsAreHidden)
                .Subscribe(x =>
                {
                    this.RaisePropertyChanged("AnimationsAreShown");
                    this.RaisePropertyChanged("AnimationsAreHidden");
                    this.RaisePropertyChanged("IsFilter");
                    this.RaisePropertyChanged("ExpandButtonIsEnabled");
                    this.RaisePropertyChanged("NoMatchingResultsFound");
                });

            Update();
        }

        public AnimationGroup Group => group;

        /// <summary>
        /// Unfiltered, this follows the group's own flag. Filtered, it is true whenever at least
        /// one animation matched, even if the group is collapsed.
        /// </summary>
        public bool AnimationsAreShown
        {
            get
            {
                if (!isFiltered && group.AnimationsAreShown) return true;
                if (isFiltered) return Animations.Count > 0;
                return false;
            }
        }

        /// <summary>
        /// True only when the group is hidden and no filter is active.
        /// </summary>
        public bool AnimationsAreHidden
        {
            get
            {
                if (!group.AnimationsAreHidden) return false;
                return !isFiltered;
            }
        }

        public bool ExpandButtonIsEnabled => !isFiltered;

        public bool IsFilter => isFiltered;

        public bool NoMatchingResultsFound
        {
            get
            {
                if (isFiltered) return Animations.Count == 0;
                return false;
            }
        }

        public AvaloniaList<PresentedAnimation> Animations => animations;

        /// <summary>
        /// Builds a new list rather than clearing the old one, and raises Animations so bindings
        /// pick up the new instance.
        /// </summary>
        public void Update()
        {
            var animations = new AvaloniaList<PresentedAnimation>();

            foreach (var animation in group.Animations)
                animations.Add(new PresentedAnimation(animation));

            this.animations = animations;
            this.RaisePropertyChanged("Animations");
        }

        /// <summary>
        /// An animation is kept only if it contains every filter color. For example, with red and
        /// blue selected, an animation containing only red is dropped. An empty filter keeps all
        /// animations and clears isFiltered.
        /// </summary>
        public void Filter(IList<ColorRGBW> filter)
        {
            var animations = new AvaloniaList<PresentedAnimation>();

            foreach (var libAnim in Group.Animations)
            {
                bool found = true;
                foreach (var color in filter)
                {
                    if (libAnim.Animation.ContaintsColorWithTreshold(color, searchFilterTreshold) == false)
                    {
                        found = false;
                        break;
                    }
                }
                if (found == true)
                    animations.Add(new PresentedAnimation(libAnim));
            }

            this.animations = animations;

            isFiltered = filter.Count > 0;

            this.RaisePropertyChanged("Animations");
            this.RaisePropertyChanged("AnimationsAreShown");
            this.RaisePropertyChanged("AnimationsAreHidden");
            this.RaisePropertyChanged("IsFilter");
            this.RaisePropertyChanged("ExpandButtonIsEnabled");
            this.RaisePropertyChanged("NoMatchingResultsFound");
        }

        /// <summary>
        /// Matches by reference and searches only the presented list, so an animation removed by
        /// the filter gives -1.
        /// </summary>
        public int IndexOf(LibraryAnimation libAnim)
        {
            for (int i = 0; i < animations.Count; i++)
            {
                var item = animations[i];
                if (item.Animation == libAnim)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Mirrors the library's groups as PresentedGroup objects in the same order.
    /// </summary>
    public class PresentedLibrary_ : ReactiveObject
    {
        private AvaloniaList<PresentedGroup> groups = new AvaloniaList<PresentedGroup>();

        public PresentedLibrary_()
        {
            Update();
        }

        public AvaloniaList<PresentedGroup> Groups => groups;

        /// <summary>
        /// First inserts missing groups just after the last group already present. For example,
        /// presented [A, C] against library [A, B, C]: A is found at 0, so B is inserted at 1, and
        /// C is then found at 2. Next it removes groups no longer in the library. Finally it
        /// applies the filter to every group.
        /// </summary>
        public void Filter(IList<ColorRGBW> filter)
        {
            int index, groupIndex;

            var library = ApplicationController.GetInstance().Context.Library.Groups;
            groupIndex = 0;
            foreach (var libGroup in library)
            {
                index = IndexOf(libGroup);
                if (index != -1)
                {
                    groupIndex = index + 1;
                    continue;
                }

                groups.Insert(groupIndex, new PresentedGroup(libGroup));
                groupIndex++;
            }

            index = 0;
            while (index < groups.Count)
            {
                var group = groups[index].Group;
                if (library.Contains(group) == false)
                {
                    groups.RemoveAt(index);
                    continue;
                }
                index++;
            }

            foreach (var group in Groups)
            {
                group.Filter(filter);
            }
        }

        public int IndexOf(AnimationGroup libGroup)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                var item = groups[i];
                if (item.Group == libGroup)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Creates a new PresentedGroup for every group, so any filtered state held by the old
        /// objects is discarded.
        /// </summary>
        public void Update()
        {
            Groups.Clear();

            var lib = ApplicationController.GetInstance().Context.Library;
            foreach (var group in lib.Groups)
            {
                Groups.Add(new PresentedGroup(group));
            }
        }
    }
}
