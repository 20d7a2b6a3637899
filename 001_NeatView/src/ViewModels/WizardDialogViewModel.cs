/*
 * Dialog that, once loaded, shows the context's wizard in its sub-dialog overlay and closes itself
 * when that wizard finishes. Escape maps to the close command, and focus counts as keyboard focus
 * anywhere inside the dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NeatView.Misc;
using NeatView.Views;

namespace NeatView.ViewModels
{
    public class WizardDialogViewModel : DialogViewModel<WizardDialog>
    {
        private readonly WizardContext _context;

        public WizardDialogViewModel(WizardContext context)
        {
            _context = context;
        }

        protected override Task OnLoaded()
        {
            // Not awaited, so OnLoaded completes while the wizard is still open.
            ShowDialog();
            return base.OnLoaded();
        }

        private async Task ShowDialog()
        {

            await Dialog.SubDialogOverlay.ShowDialog(_context.WizardDialog);
            await CloseDialog(true);
        }

        protected override ICommand EscCommand => CloseCommand;

        protected override bool IsFocused()
        {
            return Dialog.IsKeyboardFocusWithin;
        }
    }
}
