/*
 * Shows an instruction's properties in two lists, one of plain non-blank properties and one of
 * those with an operator, and rebuilds both whenever the page's binding context is replaced.
 */
using System.Linq;
using VirtualTrackerShared.DataContracts.InstructionSetUp;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {
        public InstructionsDetail(Instruction item)
        {
            InitializeComponent();
            // Entries whose Value is empty or whitespace are skipped; Value must be non-null
            // because Trim is called on it.
            PropertyLayout.ItemsSource = item.Properties.Where(e => e != null && e.Operator == null && e.Value.Trim() != "");
            OperatorLayout.ItemsSource = item.Properties.Where(e => e != null && e.Operator != null);
            PropertySection.IsVisible = true;
            BindingContext = item;
            // Subscribing after the first assignment keeps that assignment from firing the
            // handler, since the lists were already filled above.
            BindingContextChanged += ContentPage_BindingContextChanged;
        }

        private void ContentPage_BindingContextChanged(object sender, System.EventArgs e)
        {
            // The cast requires any new binding context to be an Instruction.
            var instruction = (Instruction)BindingContext;
            PropertyLayout.ItemsSource = instruction.Properties.Where(p => p != null && p.Operator == null && p.Value.Trim() != "");
            OperatorLayout.ItemsSource = instruction.Properties.Where(p => p != null && p.Operator != null);
        }
    }
}
