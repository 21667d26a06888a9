// Stand-in for NP.Ava.UniDock's DockGroupHelper and DockGroupTreeUtils, written from the program's callers.
using Avalonia.Controls;

namespace NP.Ava.UniDock
{
    public static class DockGroupHelper
    {
        /// <summary>The share of its group's length that the child at index takes; 1* outside a stacked group.</summary>
        public static GridLength GetSizeCoeff(this IDockGroup group, int index) =>
            group is StackDockGroup stack ? stack.GetSizeCoeff(index) : new GridLength(1, GridUnitType.Star);

        public static void SetSizeCoeff(this IDockGroup group, int index, GridLength length)
        {
            if (group is StackDockGroup stack)
                stack.SetSizeCoeff(index, length);
        }
    }

    public static class DockGroupTreeUtils
    {
        /// <summary>The top of the dock tree the group sits in (the group itself when it has no parent).</summary>
        public static IDockGroup GetDockGroupRoot(this IDockGroup group)
        {
            while (group?.DockParent != null)
                group = group.DockParent;
            return group;
        }
    }
}
