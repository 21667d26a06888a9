/*
 * Builds the timeline's right-click menu, with edit commands grouped by separators followed by
 * graph commands. Every item, plain or with a shortcut label, attaches the owner's
 * ContextMenu_Click handler, so one handler serves the whole menu. Shortcut items carry a
 * two-column Grid as their header instead of a text header.
 */
using Avalonia.Controls;

namespace LSS.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
        private static partial class TimelineBuilders
        {
            public static ContextMenu BuildContextMenu(TimelineUC owner)
            {
                var menu = new ContextMenu();
                // The style class lets styles target this menu specifically.
                menu.Classes.Add("menu_with_shortcuts");
                menu.MinWidth = 180d;

                // edit
                menu.Items.Add(CreateShortcutItem(owner, "Delete", "Del"));
                menu.Items.Add(new Separator());
                menu.Items.Add(CreateShortcutItem(owner, "Cut", "Ctrl+X"));
                menu.Items.Add(CreateShortcutItem(owner, "Copy", "Ctrl+C"));
                menu.Items.Add(CreateShortcutItem(owner, "Paste", "Ctrl+P"));
                menu.Items.Add(new Separator());
                menu.Items.Add(CreateShortcutItem(owner, "Select All", "Ctrl+A"));
                menu.Items.Add(new Separator());

                // graph
                menu.Items.Add(CreateItem(owner, "Open graph"));
                menu.Items.Add(CreateItem(owner, "Default graph"));
                menu.Items.Add(CreateItem(owner, "Copy graph"));
                menu.Items.Add(CreateItem(owner, "Paste graph"));

                return menu;
            }

            private static MenuItem CreateItem(TimelineUC owner, string header)
            {
                var item = new MenuItem { Header = header };
                // The header string is the item's only label.
                item.Click += owner.ContextMenu_Click;
                return item;
            }

            private static MenuItem CreateShortcutItem(TimelineUC owner, string text, string shortcut)
            {
                var item = new MenuItem();
                // Here Header becomes a Grid, so the visible text lives in the TextBlock children
                // rather than in Header itself.
                item.Click += owner.ContextMenu_Click;

                var header = new Grid();
                // The star column takes all leftover width, pushing the shortcut to the right
                // edge.
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
                // The auto column sizes to the shortcut text.
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0d, GridUnitType.Auto) });

                header.Children.Add(new TextBlock { Text = text });

                var shortcutText = new TextBlock { Text = shortcut };
                // The label stays in the default column 0.
                Grid.SetColumn(shortcutText, 1);
                header.Children.Add(shortcutText);

                item.Header = header;
                return item;
            }
        }
    }
}
