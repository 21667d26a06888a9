/*
 * Handles group-level actions in the animation library view and builds the visual tree for each
 * item in a group. The hide, remove and move-down handlers each take the shared write lock, look
 * up the group's position in the library's group list, and pass a command to the application
 * controller with the same flags. Removal first asks the user to confirm in a modal dialog owned
 * by the parent window. The group name is read under the lock before the dialog, and the lock is
 * taken again only after a Yes. A reactive selection context turns highlight and selection flags
 * into display properties. A builder creates each item's grid of margins, bordered animation view
 * and drag-and-drop overlay.
 */
using Avalonia.Controls;

namespace LSS.GUI.AnimationLibrary;

using FenbeRa.SystemUtils;
using Avalonia;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using ReactiveUI;

using System;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

public partial class ALGroupUC
{
    private async void OnHideClick()
    {
        // The write lock spans both the index lookup and the command call, so the index refers to
        // the same list state the command runs against.
        using (LockManager.Instance.WriteLock())
        {
            var animLib = ApplicationController.GetInstance().Context.Library;

            // IndexOf yields -1 if the group is no longer in the library, and that value is passed
            // to the command as is.
            int index = animLib.Groups.IndexOf(animGroup.Group);

            ApplicationController.GetInstance().ExecuteCommand(
                new HideLibGroupAction(index), ActionKind.None, true, false);
        }
    }

    private async void OnRemove()
    {
        string animGroupName = "";

        // The name is copied under a short lock so the dialog can show it without holding the lock
        // while waiting for the user.
        using (LockManager.Instance.WriteLock())
        {
            animGroupName = animGroup.Group.Name;
        }

        var box = MessageBoxManager.
            GetMessageBoxStandard(
                new MessageBoxStandardParams
                {
                    ContentTitle = "",
                    ContentMessage = 
                        $"Do you want delete \"{animGroupName}\"?",
                    ButtonDefinitions = ButtonEnum.YesNo,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation =
                        WindowStartupLocation.CenterOwner,
                    WindowIcon = new Avalonia.Controls.WindowIcon(
                        AssetLoader.Open(
                            new Uri("avares://LSS4/Assets/logo_icon.ico")))
            });

        // The lock is not held while the dialog is open, so the group's index is looked up only
        // after the answer, under a fresh lock.
        var res = await box
            .ShowWindowDialogAsync((Avalonia.Controls.Window)ParentWindow);

        // Any result other than Yes, including closing the dialog, leaves the library untouched.
        if (res == ButtonResult.Yes)
        {
            using (LockManager.Instance.WriteLock())
            {
                var animLib = ApplicationController.GetInstance().Context.Library;

                int index = animLib.Groups.IndexOf(animGroup.Group);

                // One composite command carries a SelectLibGroupAction given -1 and an
                // IndexPosition for the group's index. Its label is built from the name, e.g.
                // Remove "Walk" for a group named Walk.
                ApplicationController.GetInstance().ExecuteCommand(
                    new CompositeCommand(
                        new SelectLibGroupAction(-1),
                        new IndexPosition(index),
                        true,
                        "Remove \"" + animGroupName + "\""),
                    ActionKind.None,
                    true,
                    false);
            }
        }
    }

    private async void OnMoveDown()
    {
        using (LockManager.Instance.WriteLock())
        {
            var animLib = ApplicationController.GetInstance().Context.Library;

            // The same lookup-then-execute pattern runs under one lock, as in hiding and removing.
            int index = animLib.Groups.IndexOf(animGroup.Group);

            ApplicationController.GetInstance().ExecuteCommand(
                new MoveGroupDownCommand(index), ActionKind.None, true, false);
        }
    }

    /// <summary>
    /// ShowNormal and ShowHighlighted derive only from isHighlighted, ShowSelected only from
    /// isSelected, and ShowHighlightedAndSelected needs both flags true.
    /// </summary>
    class SelectionContext_ : ReactiveObject
    {
        public enum Status { Normal, Highlighted, Selected }
        public bool ShowNormal => isHighlighted == false;
        public bool ShowHighlighted => isHighlighted;
        public bool ShowHighlightedAndSelected => 
                        isHighlighted == true &&
                        isSelected == true;
        public bool ShowSelected => isSelected;


        private bool isHighlighted;
        public bool IsHighlighted
        {
            get => isHighlighted;
            set
            {
                // Returning on an unchanged value avoids raising notifications when nothing
                // changed.
                if(isHighlighted == value)
                    return;

                this.isHighlighted = value;

                // The derived Show property names are raised rather than IsHighlighted itself, so
                // bound views re-read the values they display.
                this.RaisePropertyChanged("ShowNormal");
                this.RaisePropertyChanged("ShowHighlighted");
                this.RaisePropertyChanged("ShowSelected");
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if(isSelected == value)
                    return;

                this.isSelected = value;

                // This raises the same three names as the IsHighlighted setter, so either flag
                // refreshes every view bound to them.
                this.RaisePropertyChanged("ShowNormal");
                this.RaisePropertyChanged("ShowHighlighted");
                this.RaisePropertyChanged("ShowSelected");
            }
        }
    }

    private class GroupItemViewBuilder
    {
        public static object Build(IServiceProvider serviceProvider)
        {
            // "1,1,*,1,1" gives two 1-pixel rows, a star row taking the rest of the height, then
            // two more 1-pixel rows. Content goes in row 2 and margin panels in rows 0 and 4,
            // while rows 1 and 3 stay as empty spacers.
            var root = new Grid
            {
                Margin = new Thickness(2, 0, 2, 0),
                RowDefinitions = new RowDefinitions("1,1,*,1,1")
            };

            var topMargin = new Panel { Height = 1 };
            // Class tags such as "topMargin" let styles target each part of the item separately.
            topMargin.Classes.Add("topMargin");
            Grid.SetRow(topMargin, 0);
            root.Children.Add(topMargin);

            // itemBackground and itemBorder both occupy row 2. itemBorder is added later, so it
            // draws on top, and because it ignores hit tests, pointer input reaches the content
            // underneath.
            var itemBackground = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(2),
                Margin = new Thickness(0),
                CornerRadius = new CornerRadius(6),
                ClipToBounds = true
            };
            itemBackground.Classes.Add("itemBackground");
            Grid.SetRow(itemBackground, 2);
            root.Children.Add(itemBackground);

            var content = new Grid();
            itemBackground.Child = content;

            var animationBorder = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(0),
                Margin = new Thickness(3),
                CornerRadius = new CornerRadius(4),
                ClipToBounds = true
            };
            content.Children.Add(animationBorder);

            var animationView = new ALAnimationUC();
            animationBorder.Child = animationView;
            // An empty Binding binds LibraryAnimation to the item's own DataContext, the animation
            // this item represents.
            animationView.Bind(ALAnimationUC.LibraryAnimationProperty, new Binding());

            var dragAndDrop = new Border();
            // It is added after the animation border in the same Grid cell, so the overlay draws
            // over the animation view.
            content.Children.Add(dragAndDrop);
            dragAndDrop.Classes.Add("dragAndDrop");
            // Visibility follows CanDrag on the enclosing group control ("selfUC"), not the
            // item's DataContext. The item is built with no name scope, so it is found as the
            // ancestor.
            dragAndDrop.Bind(
                Visual.IsVisibleProperty,
                new Binding("CanDrag") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ALGroupUC) } });
            // The overlay ignores hit tests, so pointer input passes through to the animation view
            // below it.
            dragAndDrop.IsHitTestVisible = false;

            dragAndDrop.Child = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Text = "Drag & Drop"
            };

            var itemBorder = new Border
            {
                IsHitTestVisible = false,
                Background = new ImmutableSolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(6),
                ClipToBounds = true
            };
            itemBorder.Classes.Add("itemBorder");
            Grid.SetRow(itemBorder, 2);
            root.Children.Add(itemBorder);

            var bottomMargin = new Panel { Height = 1 };
            bottomMargin.Classes.Add("bottomMargin");
            Grid.SetRow(bottomMargin, 4);
            root.Children.Add(bottomMargin);

            return root;
        }
    }
}
