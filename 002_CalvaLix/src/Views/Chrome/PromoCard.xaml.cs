/*
 * Mirrors mouse hover over the promo card into its PromoCardVm's IsHovered flag: entering sets it
 * true, and leaving sets it false. When DataContext is anything other than a PromoCardVm, both
 * handlers do nothing.
 */
using System.Windows.Controls;
using System.Windows.Input;
using CalvaLix.ViewModels.Chrome;

namespace CalvaLix.Views.Chrome {
    public partial class PromoCard : UserControl {

        #region constructors and destructor

        public PromoCard() {
            this.InitializeComponent();
            this.MouseEnter += OnMouseEnter;
            this.MouseLeave += OnMouseLeave;
        }

        #endregion

        private void OnMouseEnter(object sender, MouseEventArgs e) {
            if (this.DataContext is PromoCardVm vm) {
                vm.IsHovered = true;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e) {
            if (this.DataContext is PromoCardVm vm) {
                vm.IsHovered = false;
            }
        }
    }
}
