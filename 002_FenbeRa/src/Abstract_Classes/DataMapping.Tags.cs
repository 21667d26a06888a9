namespace FenbeRa.Abstract_Classes
{
    public partial class DataMapping
    {
        // The XML element names of the map and its items.
        const string tagClassMapItem = "ClassMapItem";
        const string tagItemColor = "ItemColor";
        const string tagItemIndex = "ItemIndex";
        const string tagItemPos = "ItemPos";
        const string tagItemTitle = "ItemTitle";
        const string tagListColumnTitles = "ListColumnTitles";
        const string tagListMapItems = "ListMapItems";
        const string tagListMapTrash = "ListMapTrash";
        const string tagMaxSize = "MaxSize";
        const string tagMinSize = "MinSize";
        const string tagSize = "Size";
        const string tagUseTrash = "UseTrash";
    }
}
