/*
 * A GridViewColumn carrying an untyped SortMember value.
 */
using System.Windows.Controls;

namespace NeatView.Controls;

public class CustomGridViewColumn : GridViewColumn
{
	public object SortMember { get; set; }
}
