namespace LSS.DevExamples.GUI.Examples
{
    using System;
    using Avalonia.Controls;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml;
    using Avalonia.Markup.Xaml.XamlIl.Runtime;

    public partial class ExampleUC
    {
        // The named controls of the view that InitializeComponent2 builds, read from its name scope.
        private TextBox exampleTextBox => this.FindControl<TextBox>("exampleTextBox")!;
        private NumericUpDown exampleNumericUpDown => this.FindControl<NumericUpDown>("exampleNumericUpDown")!;

        // The services the view's deferred item templates ask for: the view itself as the root
        // object (BuildView reads it), the rest from the runtime's root provider.
        private sealed class RootObjectServices : IServiceProvider, IRootObjectProvider
        {
            private readonly IServiceProvider inner;

            public RootObjectServices(object root, IServiceProvider inner)
            {
                RootObject = root;
                this.inner = inner;
            }

            public object RootObject { get; }

            public object IntermediateRootObject => RootObject;

            public object? GetService(Type serviceType) => serviceType == typeof(IRootObjectProvider) ? this : inner.GetService(serviceType);
        }

        private partial class ExampleItemTemplates
        {
            /// <summary>
            /// Builds one row of the group list: the group's name over the list of its objects, each
            /// shown by BuildView (the group template of ExampleUC.axaml).
            /// </summary>
            public static object BuildContent(IServiceProvider provider)
            {
                var nameLabel = new Label { Height = 24, FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
                nameLabel.Classes.Add("subItemLabel");
                nameLabel.Bind(ContentControl.ContentProperty, new Binding("Name"));
                var nameBorder = new Border { Child = nameLabel };
                nameBorder.Classes.Add("subItemBorder");

                var objectListBox = new ListBox { Name = "groupObjectListBox", SelectionMode = SelectionMode.Single };
                ScrollViewer.SetHorizontalScrollBarVisibility(objectListBox, Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled);
                objectListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("Objects"));
                objectListBox.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)BuildView(provider));
                var listBorder = new Border { Child = objectListBox };
                listBorder.Classes.Add("ListBoxPanel");
                Grid.SetRow(listBorder, 1);

                var content = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
                content.Children.Add(nameBorder);
                content.Children.Add(listBorder);
                Grid.SetColumn(content, 1);

                var row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"), Background = Avalonia.Media.Brushes.Transparent };
                row.Children.Add(content);
                var root = new Border { Child = row };
                root.Classes.Add("groupListBoxItem");
                return root;
            }
        }
    }
}
