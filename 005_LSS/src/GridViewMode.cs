/// <summary>
/// How a grid is drawn, in the order of AnnotationElement.ViewModeTitles ("Lines", "Dots"), which
/// ViewModeStr indexes by the value; saved as the integer value. The other names are those the
/// grid views set when their "lines" box is checked (Line, Honeycomb) or cleared (Circle, Points,
/// CartesianWithLe).
/// </summary>
public enum GridViewMode
{
    Lines = 0,
    Dots = 1,
    Line = Lines,
    Honeycomb = Lines,
    Circle = Dots,
    Points = Dots,
    CartesianWithLe = Dots,
}
