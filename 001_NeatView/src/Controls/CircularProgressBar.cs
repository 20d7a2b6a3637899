/*
 * A ProgressBar subtype with no added members.
 */
using System.Windows.Controls;

namespace NeatView.Controls;

public class CircularProgressBar : ProgressBar
{
}
