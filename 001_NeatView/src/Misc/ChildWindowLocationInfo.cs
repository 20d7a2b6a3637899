/*
 * Plain settable record of a named child window's size and top-left position.
 */
namespace NeatView.Misc;

public class ChildWindowLocationInfo
{
    public string Name   { get; set; }
    public double Width  { get; set; }
    public double Height { get; set; }
    public double Top    { get; set; }
    public double Left   { get; set; }
}
