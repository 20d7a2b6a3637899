/*
 * Ties dialog view models to the UserControl type that shows them: each generic subclass reports
 * typeof(T) as DialogControl and exposes the inherited Control cast to T. Accordion pages add
 * expansion and tooltip state, and wizard pages must supply a next page and their button list.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using NeatView.Misc;

namespace NeatView.ViewModels
{
    public abstract class WizardPageDialogViewModel<T> :
        WizardPageDialogViewModel where T : UserControl
    {
        /// <summary>
        /// The inherited Control is cast to T, so this throws if Control holds a control of another
        /// type.
        /// </summary>
        protected T Dialog => (T)Control;
        public override System.Type DialogControl => typeof(T);
    }

    public abstract class DialogViewModel<T> :
        DialogViewModel where T : UserControl
    {
        protected T Dialog => (T)Control;
        public override System.Type DialogControl => typeof(T);
    }

    public abstract class AccordionPageDialogViewModel<T> :
        AccordionPageDialogViewModel where T : UserControl
    {
        protected T Dialog => (T)Control;
        public override System.Type DialogControl => typeof(T);
    }

    public abstract class AccordionPageDialogViewModel : DialogViewModel
    {
        bool _isExpanded;
        string _tooltip;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Returning early on an equal value keeps RaisePropertyChanged from being called
                // when nothing changed.
                if (value == _isExpanded)
                    return;

                _isExpanded = value;
                RaisePropertyChanged();
            }
        }

        public string Tooltip
        {
            get => _tooltip;
            set
            {
                if (value == _tooltip)
                    return;

                _tooltip = value;
                RaisePropertyChanged();
            }
        }



        /// <summary>
        /// Pages count as valid unless a subclass overrides this.
        /// </summary>
        public virtual bool IsValid => true;
    }


    public abstract class WizardPageDialogViewModel :
        DialogViewModel, IWizardPage
    {
        public abstract IWizardPage NextPage { get; set; }

        public abstract List<NeatView.Misc.MenuItem> Buttons { get; }
    }
}
